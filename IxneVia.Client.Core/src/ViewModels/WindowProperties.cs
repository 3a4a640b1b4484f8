using System;
using System.Windows;
using IxneVia.BL.Interfaces.Settings;

namespace IxneVia.Client.Core.ViewModels
{
    /// <summary>
    /// Position, size, opacity and visibility of a window as its view model holds them; the
    /// window binds to them (WindowBase). A window can be anchored to a corner of the work area,
    /// kept within size limits, maximised, and given a default rectangle.
    /// </summary>
    public class WindowProperties : DependencyObject
    {
        private static readonly Type s_ThisType = typeof(WindowProperties);

        public static readonly DependencyProperty LeftProperty = DependencyProperty.Register("Left", typeof(double), s_ThisType, new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty TopProperty = DependencyProperty.Register("Top", typeof(double), s_ThisType, new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty WidthProperty = DependencyProperty.Register("Width", typeof(double), s_ThisType, new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty HeightProperty = DependencyProperty.Register("Height", typeof(double), s_ThisType, new PropertyMetadata(double.NaN));
        public static readonly DependencyProperty MinWidthProperty = DependencyProperty.Register("MinWidth", typeof(double), s_ThisType, new PropertyMetadata(0d));
        public static readonly DependencyProperty MinHeightProperty = DependencyProperty.Register("MinHeight", typeof(double), s_ThisType, new PropertyMetadata(0d));
        public static readonly DependencyProperty MaxWidthProperty = DependencyProperty.Register("MaxWidth", typeof(double), s_ThisType, new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty MaxHeightProperty = DependencyProperty.Register("MaxHeight", typeof(double), s_ThisType, new PropertyMetadata(double.PositiveInfinity));
        public static readonly DependencyProperty OpacityProperty = DependencyProperty.Register("Opacity", typeof(double), s_ThisType, new PropertyMetadata(1d));
        public static readonly DependencyProperty VisibilityProperty = DependencyProperty.Register("Visibility", typeof(Visibility), s_ThisType, new PropertyMetadata(Visibility.Visible));
        public static readonly DependencyProperty IsResizableProperty = DependencyProperty.Register("IsResizable", typeof(bool), s_ThisType, new PropertyMetadata(true));
        public static readonly DependencyProperty ShowMaximizeProperty = DependencyProperty.Register("ShowMaximize", typeof(bool), s_ThisType, new PropertyMetadata(false));
        public static readonly DependencyProperty IsMaximizedProperty = DependencyProperty.Register("IsMaximized", typeof(bool), s_ThisType, new PropertyMetadata(false));

        private Rect m_RectBeforeMaximize = Rect.Empty;

        public double Left { get { return (double)GetValue(LeftProperty); } set { SetValue(LeftProperty, value); } }
        public double Top { get { return (double)GetValue(TopProperty); } set { SetValue(TopProperty, value); } }
        public double Width { get { return (double)GetValue(WidthProperty); } set { SetValue(WidthProperty, value); } }
        public double Height { get { return (double)GetValue(HeightProperty); } set { SetValue(HeightProperty, value); } }
        public double MinWidth { get { return (double)GetValue(MinWidthProperty); } set { SetValue(MinWidthProperty, value); } }
        public double MinHeight { get { return (double)GetValue(MinHeightProperty); } set { SetValue(MinHeightProperty, value); } }
        public double MaxWidth { get { return (double)GetValue(MaxWidthProperty); } set { SetValue(MaxWidthProperty, value); } }
        public double MaxHeight { get { return (double)GetValue(MaxHeightProperty); } set { SetValue(MaxHeightProperty, value); } }
        public double Opacity { get { return (double)GetValue(OpacityProperty); } set { SetValue(OpacityProperty, value); } }
        public Visibility Visibility { get { return (Visibility)GetValue(VisibilityProperty); } set { SetValue(VisibilityProperty, value); } }
        public bool IsResizable { get { return (bool)GetValue(IsResizableProperty); } set { SetValue(IsResizableProperty, value); } }
        public bool ShowMaximize { get { return (bool)GetValue(ShowMaximizeProperty); } set { SetValue(ShowMaximizeProperty, value); } }
        public bool IsMaximized { get { return (bool)GetValue(IsMaximizedProperty); } private set { SetValue(IsMaximizedProperty, value); } }

        /// <summary>
        /// The user's choice that the window stays on the desktop and is never shown in a game.
        /// </summary>
        public bool IsAlwaysDesktopOnly { get; set; }

        /// <summary>
        /// The link to the window itself, set while a window is connected.
        /// </summary>
        public WindowRectConnection WindowRectConnection { get; } = new WindowRectConnection();

        /// <summary>
        /// The window's stored settings (its app's UID among them); null for a window that keeps
        /// none.
        /// </summary>
        public WindowsPropertiesSettings SettingProperties { get; set; }

        /// <summary>
        /// The window is shown only in games, never on the desktop.
        /// </summary>
        public bool InGameOnly { get; set; }

        /// <summary>
        /// The window opens at its default rectangle, not where it was left.
        /// </summary>
        public bool UseDefaultSizeAndLocation { get; set; }

        /// <summary>
        /// The window keeps its place when the screen resolution changes.
        /// </summary>
        public bool KeepWindowLocationOnResultionChanged { get; set; }

        /// <summary>
        /// The hotkey that releases a game the window took over; null for none.
        /// </summary>
        public string TakeOverReleaseHotkey { get; set; }

        /// <summary>
        /// The corner of the work area the window keeps to; null for none.
        /// </summary>
        public SpecialAnchoring SpecialAnchoring { get; set; }

        /// <summary>
        /// The rectangle the window takes when nothing else placed it.
        /// </summary>
        public Rect DefaultWindowRect { get; private set; } = Rect.Empty;

        public void SetSpecialAnchoring(eAnchorPosition i_Position, double i_XDelta, double i_YDelta)
        {
            SpecialAnchoring = new SpecialAnchoring { Position = i_Position, XDelta = i_XDelta, YDelta = i_YDelta };
            ReapplyAnchroing();
        }

        /// <summary>
        /// Places the window at its anchor corner again, for its current size; e.g. BottomRight
        /// with deltas 0 puts its bottom-right corner on the work area's.
        /// </summary>
        public void ReapplyAnchroing()
        {
            if (SpecialAnchoring == null)
            {
                return;
            }

            Rect workArea = SystemParameters.WorkArea;
            Rect current = currentRect();
            double width = double.IsNaN(current.Width) ? 0 : current.Width;
            double height = double.IsNaN(current.Height) ? 0 : current.Height;
            double left;
            double top;
            switch (SpecialAnchoring.Position)
            {
                case eAnchorPosition.TopRight:
                    left = workArea.Right - width;
                    top = workArea.Top;
                    break;
                case eAnchorPosition.BottomLeft:
                    left = workArea.Left;
                    top = workArea.Bottom - height;
                    break;
                case eAnchorPosition.BottomRight:
                    left = workArea.Right - width;
                    top = workArea.Bottom - height;
                    break;
                case eAnchorPosition.TopCenter:
                    left = workArea.Left + (workArea.Width - width) / 2;
                    top = workArea.Top;
                    break;
                default:
                    left = workArea.Left;
                    top = workArea.Top;
                    break;
            }

            Move(left + SpecialAnchoring.XDelta, top + SpecialAnchoring.YDelta);
        }

        public void SetDefaultWindowRect(Rect i_Rect)
        {
            DefaultWindowRect = i_Rect;
            if (double.IsNaN(Left) || double.IsNaN(Top))
            {
                Move(i_Rect.Left, i_Rect.Top);
                ChangeSize(i_Rect.Width, i_Rect.Height);
            }
        }

        /// <summary>
        /// Sets the size limits (a 0 maximum means no limit) and whether the window can be resized
        /// and maximised; the current size is brought within the limits.
        /// </summary>
        public void SetSizeConstraintsProperties(double i_MinWidth, double i_MaxWidth, double i_MinHeight, double i_MaxHeight, bool i_IsResizable, bool i_ShowMaximize)
        {
            MinWidth = i_MinWidth;
            MinHeight = i_MinHeight;
            MaxWidth = i_MaxWidth > 0 ? i_MaxWidth : double.PositiveInfinity;
            MaxHeight = i_MaxHeight > 0 ? i_MaxHeight : double.PositiveInfinity;
            IsResizable = i_IsResizable;
            ShowMaximize = i_ShowMaximize;
            if (!double.IsNaN(Width) && !double.IsNaN(Height))
            {
                ChangeSize(Width, Height);
            }
        }

        public void Move(double i_Left, double i_Top)
        {
            Left = i_Left;
            Top = i_Top;
            applyToWindow();
        }

        /// <summary>
        /// Resizes within the size limits.
        /// </summary>
        public void ChangeSize(double i_Width, double i_Height)
        {
            Width = Math.Max(MinWidth, Math.Min(MaxWidth, i_Width));
            Height = Math.Max(MinHeight, Math.Min(MaxHeight, i_Height));
            applyToWindow();
        }

        /// <summary>
        /// Fills the work area, remembering the rectangle to return to.
        /// </summary>
        public void Maximize()
        {
            if (IsMaximized)
            {
                return;
            }

            m_RectBeforeMaximize = currentRect();
            Rect workArea = SystemParameters.WorkArea;
            IsMaximized = true;
            Left = workArea.Left;
            Top = workArea.Top;
            Width = workArea.Width;
            Height = workArea.Height;
            applyToWindow();
        }

        public void Unmaximize()
        {
            if (!IsMaximized)
            {
                return;
            }

            IsMaximized = false;
            Move(m_RectBeforeMaximize.Left, m_RectBeforeMaximize.Top);
            ChangeSize(m_RectBeforeMaximize.Width, m_RectBeforeMaximize.Height);
        }

        /// <summary>
        /// Takes the connected window's rectangle, so what is saved is where the user left it.
        /// </summary>
        public virtual void SaveToSettings()
        {
            if (!WindowRectConnection.ValidForUse || IsMaximized)
            {
                return;
            }

            Rect rect = WindowRectConnection.GetWindowRect();
            Left = rect.Left;
            Top = rect.Top;
            Width = rect.Width;
            Height = rect.Height;
        }

        private Rect currentRect()
        {
            if (WindowRectConnection.ValidForUse)
            {
                return WindowRectConnection.GetWindowRect();
            }

            return new Rect(Left, Top, Width, Height);
        }

        private void applyToWindow()
        {
            if (WindowRectConnection.ValidForUse && !double.IsNaN(Left) && !double.IsNaN(Top) && !double.IsNaN(Width) && !double.IsNaN(Height))
            {
                WindowRectConnection.SetWindowRect(new Rect(Left, Top, Width, Height));
            }
        }
    }
}
