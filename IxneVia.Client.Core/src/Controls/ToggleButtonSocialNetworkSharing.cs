/*
 * A ToggleButton that adds one bool dependency property, UploadingInProgress, and a default style
 * key of its own. The class does not read the property; any effect it has comes from a style or
 * binding that uses it.
 */
namespace IxneVia.Client.Core.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Controls.Primitives;

    public class ToggleButtonSocialNetworkSharing : ToggleButton
    {
        private static readonly Type s_thisType;

        public ToggleButtonSocialNetworkSharing()
        {
        }

        static ToggleButtonSocialNetworkSharing()
        {
            s_thisType = typeof(ToggleButtonSocialNetworkSharing);
            
            // Registered without metadata, so it defaults to false and no callback runs when it
            // changes.
            UploadingInProgressProperty = DependencyProperty.Register(nameof(UploadingInProgress),
                                                                      typeof(bool),
                                                                      s_thisType);

            // Makes WPF apply the style keyed by this type instead of the ToggleButton default.
            DefaultStyleKeyProperty.OverrideMetadata(
                typeof(ToggleButtonSocialNetworkSharing),
                new FrameworkPropertyMetadata(typeof(ToggleButtonSocialNetworkSharing)));
        }

        public bool UploadingInProgress
        {
            get
            {
                return (bool)GetValue(UploadingInProgressProperty);
            }

            set
            {
                SetValue(UploadingInProgressProperty, value);
            }
        }

        public static readonly DependencyProperty UploadingInProgressProperty;        
    }
}
