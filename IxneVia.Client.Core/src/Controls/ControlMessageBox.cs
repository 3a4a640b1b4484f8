/// <summary>
/// This control is used for the message boxes presentated by the Client UI
/// </summary>
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace IxneVia.Client.Core.Controls
{
    /// <summary>
    /// Lookless WPF control for a message box: it reads its template parts in OnApplyTemplate, and
    /// the template binds to the dependency properties below. Its one piece of runtime logic is the
    /// compact-mode switch, driven by the container's size changes. DisconnectUI undoes the event
    /// subscription and drops the part references.
    /// </summary>
    public class ControlMessageBox : Control, IUIDisconnectable
    {
        /// <summary>
        /// Owner type for every registration below. Static field initializers run in textual order,
        /// so this field must stay above the DependencyProperty fields. If it were moved below
        /// them, Register would receive a null owner type and the type initializer would throw.
        /// </summary>
        static private readonly Type s_ThisType = typeof(ControlMessageBox);

        /// <summary>
        /// Template parts resolved by name with "as", so each stays null if the template lacks the
        /// part or it has another type. Every use checks for null first.
        /// </summary>
        private Rectangle m_PART_CompactModeTrigger;
        private Grid m_PART_ControlsContainer;
        private TextBoxWithExtendedProperties m_PART_InputTextBox;

        /// <summary>
        /// Container width at which compact mode was entered; the control leaves compact mode once
        /// the container is at least this wide again. The large starting value means that if
        /// IsCompactMode is set to true from outside before any entry was recorded, the width would
        /// have to reach 1000000 to end it.
        /// </summary>
        private double m_WidthToEndCompactMode = 1000000;

        public ControlMessageBox()
        {
        }

        /// <summary>
        /// Runs when the template is applied. The size handler is attached only when both the
        /// trigger rectangle and the container are found, because the compact-mode logic needs
        /// both.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            m_PART_CompactModeTrigger = Template.FindName("PART_CompactModeTrigger", this) as Rectangle;
            m_PART_ControlsContainer = Template.FindName("PART_ControlsContainer", this) as Grid;
            m_PART_InputTextBox = Template.FindName("PART_InputTextBox", this) as TextBoxWithExtendedProperties;

            if (m_PART_CompactModeTrigger != null && m_PART_ControlsContainer != null)
            {
                m_PART_ControlsContainer.SizeChanged += PART_ControlsContainer_SizeChanged;
            }
        }

        /// <summary>
        /// Implements compact mode with hysteresis and looks only at width changes; height-only
        /// changes are ignored. Example: the container shrinks to 600 and the trigger rectangle's
        /// width falls to 0, so 600 is recorded and compact mode starts. Shrinking further to 550
        /// keeps compact mode. Growing back to 600 or more ends it.
        /// </summary>
        private void PART_ControlsContainer_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (e.WidthChanged && m_PART_CompactModeTrigger != null && m_PART_ControlsContainer != null)
            {
                // the width changes when the compact mode occures. If it is reduced the control goes in compact mode
                if (!IsCompactMode && m_PART_CompactModeTrigger.ActualWidth <= 0)
                {
                    // Store the width before flipping the flag, so the exit check has a threshold
                    // that belongs to this entry.
                    m_WidthToEndCompactMode = m_PART_ControlsContainer.ActualWidth;
                    IsCompactMode = true;
                    // Return is needed: without it the exit check below would compare the
                    // container width with the value just stored, find it equal, and switch
                    // compact mode off again in the same event.
                    return;
                }

                // we have compact mode, if the width gets bigger the compact mode for the control ends
                if (IsCompactMode && m_PART_ControlsContainer.ActualWidth >= m_WidthToEndCompactMode)
                {
                    // After leaving, a later entry overwrites the stored width, so each compact
                    // period uses its own threshold.
                    IsCompactMode = false;
                }
            }

        }

        /// <summary>
        /// Properties registered without metadata start at their type's default: false for bool,
        /// null for Style, string, Brush and object, the zero value for enums, 0.0 for double and
        /// an all-zero Thickness. IsCompactMode is written by the size handler and is read by the
        /// template.
        /// </summary>
        public static readonly DependencyProperty IsCompactModeProperty = DependencyProperty.Register("IsCompactMode", typeof(bool), s_ThisType);
        /// <summary>
        /// These use explicit metadata so the two buttons are visible by default (true) rather than
        /// hidden.
        /// </summary>
        public static readonly DependencyProperty ShowButtonLeftProperty = DependencyProperty.Register("ShowButtonLeft", typeof(bool), s_ThisType, new PropertyMetadata(true));
        public static readonly DependencyProperty ShowButtonRightProperty = DependencyProperty.Register("ShowButtonRight", typeof(bool), s_ThisType, new PropertyMetadata(true));
        public static readonly DependencyProperty ButtonLeftStyleProperty = DependencyProperty.Register("ButtonLeftStyle", typeof(Style), s_ThisType);
        public static readonly DependencyProperty ButtonRightStyleProperty = DependencyProperty.Register("ButtonRightStyle", typeof(Style), s_ThisType);
        public static readonly DependencyProperty ButtonLeftTextProperty = DependencyProperty.Register("ButtonLeftText", typeof(string), s_ThisType);
        public static readonly DependencyProperty ButtonRightTextProperty = DependencyProperty.Register("ButtonRightText", typeof(string), s_ThisType);
        public static readonly DependencyProperty IsButtonDefaultProperty = DependencyProperty.Register("IsButtonDefault", typeof(eButtonsIsDefaultMode), s_ThisType);
        public static readonly DependencyProperty IsButtonLeftHightlightedProperty = DependencyProperty.Register("IsButtonLeftHightlighted", typeof(bool), s_ThisType, new PropertyMetadata(false));
        public static readonly DependencyProperty ShowCheckBoxProperty = DependencyProperty.Register("ShowCheckBox", typeof(bool), s_ThisType, new PropertyMetadata(false));
        public static readonly DependencyProperty CheckBoxStyleProperty = DependencyProperty.Register("CheckBoxStyle", typeof(Style), s_ThisType);
        public static readonly DependencyProperty CheckBoxTextProperty = DependencyProperty.Register("CheckBoxText", typeof(string), s_ThisType);
        /// <summary>
        /// Defaults to true even though ShowCheckBox defaults to false, so a check box that is
        /// shown starts checked unless this is set.
        /// </summary>
        public static readonly DependencyProperty IsCheckBoxCheckedProperty = DependencyProperty.Register("IsCheckBoxChecked", typeof(bool), s_ThisType, new PropertyMetadata(true));
        public static readonly DependencyProperty MessageIconStyleProperty = DependencyProperty.Register("MessageIconStyle", typeof(Style), s_ThisType);
        public static readonly DependencyProperty MessageIconTypeProperty = DependencyProperty.Register("MessageIconType", typeof(eMessegeBoxIcon), s_ThisType);
        public static readonly DependencyProperty MessageLogoIconTypeProperty = DependencyProperty.Register("MessageLogoIconType", typeof(eMessegeBoxLogoIcon), s_ThisType);
        public static readonly DependencyProperty MessageBackgroundProperty = DependencyProperty.Register("MessageBackground", typeof(Brush), s_ThisType);
        public static readonly DependencyProperty MessageBorderBrushProperty = DependencyProperty.Register("MessageBorderBrush", typeof(Brush), s_ThisType);
        public static readonly DependencyProperty ShowMessageTitleProperty = DependencyProperty.Register("ShowMessageTitle", typeof(bool), s_ThisType);
        public static readonly DependencyProperty HideMessageBorderProperty = DependencyProperty.Register("HideMessageBorder", typeof(bool), s_ThisType);
        public static readonly DependencyProperty MessageTitleTextProperty = DependencyProperty.Register("MessageTitleText", typeof(string), s_ThisType);
        public static readonly DependencyProperty MessageTitleForegroundProperty = DependencyProperty.Register("MessageTitleForeground", typeof(Brush), s_ThisType);
        public static readonly DependencyProperty ShowMessageBodyTextProperty = DependencyProperty.Register("ShowMessageBodyText", typeof(bool), s_ThisType, new PropertyMetadata(true));
        public static readonly DependencyProperty MessageBodyTextProperty = DependencyProperty.Register("MessageBodyText", typeof(string), s_ThisType);
        public static readonly DependencyProperty ShowMessageBodyContentProperty = DependencyProperty.Register("ShowMessageBodyContent", typeof(bool), s_ThisType, new PropertyMetadata(false));
        public static readonly DependencyProperty MessageBodyContentProperty = DependencyProperty.Register("MessageBodyContent", typeof(object), s_ThisType);
        public static readonly DependencyProperty MessageBodyContentTemplateKeyProperty = DependencyProperty.Register("MessageBodyContentTemplateKey", typeof(string), s_ThisType);
        public static readonly DependencyProperty ShowInputTextBoxProperty = DependencyProperty.Register("ShowInputTextBox", typeof(bool), s_ThisType);
        public static readonly DependencyProperty InputTextBoxTextProperty = DependencyProperty.Register("InputTextBoxText", typeof(string), s_ThisType);
        public static readonly DependencyProperty InputTextBoxDefaultTextProperty = DependencyProperty.Register("InputTextBoxDefaultText", typeof(string), s_ThisType);
        public static readonly DependencyProperty InputTextBoxDefaultTextFontStyleProperty = DependencyProperty.Register("InputTextBoxDefaultTextFontStyle", typeof(FontStyle), s_ThisType);
        public static readonly DependencyProperty InputTextBoxDefaultTextBrushProperty = DependencyProperty.Register("InputTextBoxDefaultTextBrush", typeof(Brush), s_ThisType);
        public static readonly DependencyProperty MessageContainerTypeProperty = DependencyProperty.Register("MessageContainerType", typeof(eMessageBoxMessageContainerType), s_ThisType);
        public static readonly DependencyProperty BackgroundOpacityProperty = DependencyProperty.Register("BackgroundOpacity", typeof(double), s_ThisType);
        public static readonly DependencyProperty ControlsMarginProperty = DependencyProperty.Register("ControlsMargin", typeof(Thickness), s_ThisType);
        public static readonly DependencyProperty WindowStyleProperty = DependencyProperty.Register("WindowStyle", typeof(eMessegeBoxWindowStyle), s_ThisType);
        public static readonly DependencyProperty MessageBoxStyleProperty = DependencyProperty.Register("MessageBoxStyle", typeof(eMessageBoxStyle), s_ThisType);
        public static readonly DependencyProperty AuxilaryImagePathProperty = DependencyProperty.Register("AuxilaryImagePath", typeof(string), s_ThisType, new PropertyMetadata(new PropertyChangedCallback(AuxilaryImagePath_Changed)));
        /// <summary>
        /// The callback only fires when the effective value changes. Setting true twice in a row
        /// therefore resets only once; the value must go back to false before another true can
        /// trigger a reset.
        /// </summary>
        public static readonly DependencyProperty ResetInputTextBoxProperty = DependencyProperty.Register("ResetInputTextBox", typeof(bool), s_ThisType, new PropertyMetadata(ResetInputTextBox_Changed));

        /// <summary>
        /// CLR wrapper over the dependency property. Bindings and styles write the property
        /// directly and do not pass through these setters.
        /// </summary>
        public bool IsCompactMode
        {
            get { return (bool)GetValue(IsCompactModeProperty); }
            set { SetValue(IsCompactModeProperty, value); }
        }

        public bool ShowButtonLeft
        {
            get { return (bool)GetValue(ShowButtonLeftProperty); }
            set { SetValue(ShowButtonLeftProperty, value); }
        }

        public bool ShowButtonRight
        {
            get { return (bool)GetValue(ShowButtonRightProperty); }
            set { SetValue(ShowButtonRightProperty, value); }
        }

        public Style ButtonLeftStyle
        {
            get { return (Style)GetValue(ButtonLeftStyleProperty); }
            set { SetValue(ButtonLeftStyleProperty, value); }
        }

        public Style ButtonRightStyle
        {
            get { return (Style)GetValue(ButtonRightStyleProperty); }
            set { SetValue(ButtonRightStyleProperty, value); }
        }

        public string ButtonLeftText
        {
            get { return (string)GetValue(ButtonLeftTextProperty); }
            set { SetValue(ButtonLeftTextProperty, value); }
        }

        public string ButtonRightText
        {
            get { return (string)GetValue(ButtonRightTextProperty); }
            set { SetValue(ButtonRightTextProperty, value); }
        }

        public eButtonsIsDefaultMode IsButtonDefault
        {
            get { return (eButtonsIsDefaultMode)GetValue(IsButtonDefaultProperty); }
            set { SetValue(IsButtonDefaultProperty, value); }
        }

        public bool IsButtonLeftHightlighted
        {
            get { return (bool)GetValue(IsButtonLeftHightlightedProperty); }
            set { SetValue(IsButtonLeftHightlightedProperty, value); }
        }

        public bool ShowCheckBox
        {
            get { return (bool)GetValue(ShowCheckBoxProperty); }
            set { SetValue(ShowCheckBoxProperty, value); }
        }

        public Style CheckBoxStyle
        {
            get { return (Style)GetValue(CheckBoxStyleProperty); }
            set { SetValue(CheckBoxStyleProperty, value); }
        }

        public string CheckBoxText
        {
            get { return (string)GetValue(CheckBoxTextProperty); }
            set { SetValue(CheckBoxTextProperty, value); }
        }

        public bool IsCheckBoxChecked
        {
            get { return (bool)GetValue(IsCheckBoxCheckedProperty); }
            set { SetValue(IsCheckBoxCheckedProperty, value); }
        }

        public Style MessageIconStyle
        {
            get { return (Style)GetValue(MessageIconStyleProperty); }
            set { SetValue(MessageIconStyleProperty, value); }
        }

        public eMessegeBoxIcon MessageIconType
        {
            get { return (eMessegeBoxIcon)GetValue(MessageIconTypeProperty); }
            set { SetValue(MessageIconTypeProperty, value); }
        }

        public eMessegeBoxLogoIcon MessageLogoIconType
        {
            get { return (eMessegeBoxLogoIcon)GetValue(MessageLogoIconTypeProperty); }
            set { SetValue(MessageLogoIconTypeProperty, value); }
        }

        public Brush MessageBackground
        {
            get { return (Brush)GetValue(MessageBackgroundProperty); }
            set { SetValue(MessageBackgroundProperty, value); }
        }

        public Brush MessageBorderBrush
        {
            get { return (Brush)GetValue(MessageBorderBrushProperty); }
            set { SetValue(MessageBorderBrushProperty, value); }
        }

        public bool ShowMessageTitle
        {
            get { return (bool)GetValue(ShowMessageTitleProperty); }
            set { SetValue(ShowMessageTitleProperty, value); }
        }

        public bool HideMessageBorder
        {
            get { return (bool)GetValue(HideMessageBorderProperty); }
            set { SetValue(HideMessageBorderProperty, value); }
        }

        public string MessageTitleText
        {
            get { return (string)GetValue(MessageTitleTextProperty); }
            set { SetValue(MessageTitleTextProperty, value); }
        }

        public Brush MessageTitleForeground
        {
            get { return (Brush)GetValue(MessageTitleForegroundProperty); }
            set { SetValue(MessageTitleForegroundProperty, value); }
        }

        public bool ShowMessageBodyText
        {
            get { return (bool)GetValue(ShowMessageBodyTextProperty); }
            set { SetValue(ShowMessageBodyTextProperty, value); }
        }

        public string MessageBodyText
        {
            get { return (string)GetValue(MessageBodyTextProperty); }
            set { SetValue(MessageBodyTextProperty, value); }
        }

        public bool ShowMessageBodyContent
        {
            get { return (bool)GetValue(ShowMessageBodyContentProperty); }
            set { SetValue(ShowMessageBodyContentProperty, value); }
        }

        /// <summary>
        /// No cast, because the property is typed as object and accepts any content.
        /// </summary>
        public object MessageBodyContent
        {
            get { return GetValue(MessageBodyContentProperty); }
            set { SetValue(MessageBodyContentProperty, value); }
        }

        public string MessageBodyContentTemplateKey
        {
            get { return (string)GetValue(MessageBodyContentTemplateKeyProperty); }
            set { SetValue(MessageBodyContentTemplateKeyProperty, value); }
        }

        public bool ShowInputTextBox
        {
            get { return (bool)GetValue(ShowInputTextBoxProperty); }
            set { SetValue(ShowInputTextBoxProperty, value); }
        }

        public string InputTextBoxText
        {
            get { return (string)GetValue(InputTextBoxTextProperty); }
            set { SetValue(InputTextBoxTextProperty, value); }
        }

        public string InputTextBoxDefaultText
        {
            get { return (string)GetValue(InputTextBoxDefaultTextProperty); }
            set { SetValue(InputTextBoxDefaultTextProperty, value); }
        }

        /// <summary>
        /// With no metadata, the default is the FontStyle struct's default value.
        /// </summary>
        public FontStyle InputTextBoxDefaultTextFontStyle
        {
            get { return (FontStyle)GetValue(InputTextBoxDefaultTextFontStyleProperty); }
            set { SetValue(InputTextBoxDefaultTextFontStyleProperty, value); }
        }

        public Brush InputTextBoxDefaultTextBrush
        {
            get { return (Brush)GetValue(InputTextBoxDefaultTextBrushProperty); }
            set { SetValue(InputTextBoxDefaultTextBrushProperty, value); }
        }

        public eMessageBoxMessageContainerType MessageContainerType
        {
            get { return (eMessageBoxMessageContainerType)GetValue(MessageContainerTypeProperty); }
            set { SetValue(MessageContainerTypeProperty, value); }
        }

        /// <summary>
        /// The default here is 0.0, not 1.0, because no metadata gives another default.
        /// </summary>
        public double BackgroundOpacity
        {
            get { return (double)GetValue(BackgroundOpacityProperty); }
            set { SetValue(BackgroundOpacityProperty, value); }
        }

        /// <summary>
        /// Defaults to a Thickness of 0 on all four sides.
        /// </summary>
        public Thickness ControlsMargin
        {
            get { return (Thickness)GetValue(ControlsMarginProperty); }
            set { SetValue(ControlsMarginProperty, value); }
        }

        public eMessegeBoxWindowStyle WindowStyle
        {
            get { return (eMessegeBoxWindowStyle)GetValue(WindowStyleProperty); }
            set { SetValue(WindowStyleProperty, value); }
        }

        public eMessageBoxStyle MessageBoxStyle
        {
            get { return (eMessageBoxStyle)GetValue(MessageBoxStyleProperty); }
            set { SetValue(MessageBoxStyleProperty, value); }
        }

        public string AuxilaryImagePath
        {
            get { return (string)GetValue(AuxilaryImagePathProperty); }
            set { SetValue(AuxilaryImagePathProperty, value); }
        }

        private static void AuxilaryImagePath_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool ResetInputTextBox
        {
            get { return (bool)GetValue(ResetInputTextBoxProperty); }
            set { SetValue(ResetInputTextBoxProperty, value); }
        }

        /// <summary>
        /// Acts only when the new value is true and the input text box part was found; setting
        /// false does nothing. If the property becomes true before the template is applied, the
        /// part is still null, so the reset is skipped and not repeated later.
        /// </summary>
        private static void ResetInputTextBox_Changed(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The property is registered on this type, so d is this control or a subclass of it.
            ControlMessageBox control = d as ControlMessageBox;
            if (control.ResetInputTextBox && control.m_PART_InputTextBox != null)
            {
                control.m_PART_InputTextBox.ResetInputText();
            }
        }

        #region IUIDisconnectable Members

        /// <summary>
        /// Reports no child visuals to the interface's caller.
        /// </summary>
        public Visual[] GetInternalChildren()
        {
            return new Visual[0];
        }

        /// <summary>
        /// Detaches the control from its template parts. Calling OnApplyTemplate again would look
        /// the parts up and subscribe again.
        /// </summary>
        public void DisconnectUI()
        {
            if (m_PART_ControlsContainer != null)
            {
                // Unsubscribe before clearing the field, since the reference is needed for
                // removal. Otherwise the container would keep calling back into this control.
                m_PART_ControlsContainer.SizeChanged -= PART_ControlsContainer_SizeChanged;
                m_PART_ControlsContainer = null;
            }
            m_PART_CompactModeTrigger = null;
            // With this reference cleared, the ResetInputTextBox callback skips the reset.
            m_PART_InputTextBox = null;
        }

        #endregion
    }
}
