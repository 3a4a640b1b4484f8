/*
 * Defines a template-driven avatar control that has no logic of its own. It exposes an image, how
 * the image is stretched and a magnify flag as dependency properties for its template to bind to.
 * The static constructor overrides the default style key so the theme style keyed on ControlAvatar
 * is applied.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace IxneVia.Client.Core.Controls
{
    public class ControlAvatar :Control
    {
        private static readonly Type s_ThisType;

        public static readonly DependencyProperty AvatarImageProperty;
        public ImageSource AvatarImage
        {
            get { return (ImageSource)GetValue(AvatarImageProperty); }
            set { SetValue(AvatarImageProperty, value); }
        }
        
        public static readonly DependencyProperty ImageStretchProperty;
        public Stretch ImageStretch       
        {
            get { return (Stretch)GetValue(ImageStretchProperty); }
            set { SetValue(ImageStretchProperty, value); }
        }
        
        public static readonly DependencyProperty ShouldMagnifyProperty;
        public bool ShouldMagnify
        {
            get { return (bool)GetValue(ShouldMagnifyProperty); }
            set { SetValue(ShouldMagnifyProperty, value); }
        }
        static ControlAvatar()
        {
            s_ThisType = typeof(ControlAvatar);

            // Registered without metadata, so the defaults are null, Stretch.None (the enum's zero
            // value) and false; changing them only matters through template bindings.
            AvatarImageProperty = DependencyProperty.Register("AvatarImage", typeof(ImageSource), s_ThisType);
            ImageStretchProperty = DependencyProperty.Register("ImageStretch", typeof(Stretch), s_ThisType);
            ShouldMagnifyProperty = DependencyProperty.Register("ShouldMagnify", typeof(bool), s_ThisType);

            DefaultStyleKeyProperty.OverrideMetadata(typeof(ControlAvatar),
                            new FrameworkPropertyMetadata(typeof(ControlAvatar)));
        }
    }
}
