using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.BL.Interfaces.DataStructures
{
    /// <summary>
    /// Settings for a message box window. Most members are nullable, so "not set" can be told apart
    /// from an explicit false or zero.
    /// </summary>
    public class MessageBoxWindowProperties
    {
        #region Constructor

        /// <summary>
        /// Only ResetInputTextBox gets a value here. The other nullable members start as null and
        /// LostFocusCancelsMessagebox starts as false.
        /// </summary>
        public MessageBoxWindowProperties()
        {
            // Init properties
            ResetInputTextBox = true;

        }

        #endregion // Constructor
        #region Properties

        public bool? ShowButtonLeft { get; set; }
        public bool? ShowButtonRight { get; set; }
        public string ButtonLeftText { get; set; }
        public string ButtonRightText { get; set; }
        /// <summary>
        /// Null means no default-button mode was chosen.
        /// </summary>
        public eButtonsIsDefaultMode? IsButtonDefault { get; set; }
        
        public bool? ShowCheckBox { get; set; }
        public string CheckBoxText { get; set; }
        public bool? IsCheckBoxChecked { get; set; }

        /// <summary>
        /// Size limits are in the window's own units. Null leaves a limit unset.
        /// </summary>
        public double? MessageMinWidth { get; set; }
        public double? MessageMaxWidth { get; set; }
        public double? MessageMinHeight { get; set; }      
        public eMessageBoxMessageContainerType? MessageContainerType { get; set; }

        /// <summary>
        /// The kind of icon that will be shown next to the text 
        /// </summary>
        public eMessegeBoxIcon? MessageIconType { get; set; }
              
        /// <summary>
        /// The game logo to display in the message-box
        /// </summary>
        public eMessegeBoxLogoIcon? MessageLogoIconType { get; set; }

        public bool? ShowMessageTitle { get; set; }
        /// <summary>
        /// This property is used only if the content type is eMessageBoxMessageContainerType.DefaultBorder.
        /// </summary>
        public bool? HideMessageBorder { get; set; }

        /// <summary>
        /// This property is used only when ShowMessageTitle is set to TRUE
        /// </summary>
        public string MessageTitleText { get; set; }

        public bool? ShowMessageBodyText { get; set; }

        /// <summary>
        /// This property is used only when ShowMessageBodyText is set to TRUE
        /// </summary>
        public string MessageBodyText { get; set; }

        public bool? ShowMessageBodyContent { get; set; }

        /// <summary>
        /// The content of the message as string or as a full XML element
        /// </summary>
        public object MessageBodyContent { get; set; }
        
        /// <summary>
        /// The Key of the Resource added in the WindowLocalResources that will be used to style the MessagebodyTextBlock.
        /// This property is used only if MessageBodyContent is specified as string.
        /// </summary>
        public string MessageBodyContentTemplateKey { get; set; }

        public bool? ShowInputTextBox { get; set; }
        /// <summary>
        /// This property is used only when ShowInputTextBox is set to TRUE (and ignored otherwise)
        /// </summary>
        public bool? ResetInputTextBox { get; set; }
        /// <summary>
        /// Initial text for the input box. It relates to ShowInputTextBox and ResetInputTextBox
        /// above.
        /// </summary>
        public string InputTextBoxDefaultText { get; set; }

        public string AuxilaryImagePath { get; set; }

        /// <summary>
        /// Sets the Text that appears on the Window Title Bar
        /// </summary>
        public string WindowTitle { get; set; }

        /// <summary>
        /// Sets the position of the window on the screen when it opens
        /// </summary>
        public eMessegeBoxWindowStartupLocation? WindowStartupLocation { get; set; }

        /// <summary>
        /// Set whether to show the little window selection X Button. 
        /// Set to TRUE to show it, FALSE is default.
        /// </summary>
        public bool? ShowTitlebarCloseButton { get; set; }

        /// <summary>
        /// Takes in an eWindowStyle value and returns the type of window-chrome the window will use
        /// </summary>
        public eMessegeBoxWindowStyle? WindowStyle { get; set; }

        /// <summary>
        /// Customize the start and end animations used for the message-box window by defining the MessageBoxStyle (scale styles will mix well with timer events)
        /// </summary>
        public eMessageBoxStyle? MessageBoxStyle { get; set; }

        /// <summary>
        /// An autonomous attirbute to cancel the message box if losing focus. 
        /// Only works with a timer event or the DefaultBorder kind of MessageBox
        /// </summary>
        public bool LostFocusCancelsMessagebox { get; set; }

        /// <summary>
        /// Nullable, so "not set" differs from false for each button.
        /// </summary>
        public bool? CloseWindowOnLeftButtonClicked { get; set; }
        public bool? CloseWindowOnRightButtonClicked { get; set; }
        
        /// <summary>
        /// Any of these callbacks may be left null.
        /// </summary>
        public MessageBoxDelegate CallbackCloseButtonClicked { get; set; }

        public MessageBoxDelegate CallbackLeftButtonClicked { get; set; }

        public MessageBoxDelegate CallbackRightButtonClicked { get; set; }

        /// <summary>
        /// Opaque caller data carried with the settings. MessageBoxResults has its own State
        /// member.
        /// </summary>
        public Object State { get; set; }

        #endregion // Properties
    }

    /// <summary>
    /// A message container that can be put inside MessageBoxes and includes a clickable link. 
    /// </summary>
    public class MessageBoxContent_MessageWithLink
    {
        /// <summary>
        /// The text that comes before the link
        /// </summary>
        public string TextBeforeLink { get; set; }

        /// <summary>
        /// Text shown after the link. It pairs with TextBeforeLink around LinkText.
        /// </summary>
        public string TextAfterLink { get; set; }

        public string LinkText { get; set; }

        /// <summary>
        /// The link to open when a user clicks the "Message-able with link" content type
        /// </summary>
        public string LinkURL { get; set; }

        /// <summary>
        /// Decide whether to open a link in a web-browser window (default) or the OS's default web browser
        /// </summary>
        public bool OpenLinkInDefaultOSBrowser { get; set; }
    }

    /// <summary>
    /// Values read back from a closed message box. Here IsCheckBoxChecked is a plain bool, unlike
    /// the nullable setting.
    /// </summary>
    public class MessageBoxResults
    {
        public bool IsCheckBoxChecked { get; set; }
        public string InputTextBoxText { get; set; }
        public DataReceivedDelegate DataReceivedCallBack { get; set; }
        public Object State { get; set; }
    }

    /// <summary>
    /// Adds the email text box to the standard results.
    /// </summary>
    public class MessageBoxBugReportResults : MessageBoxResults
    {
        public string EmailTextBoxText { get; set; }
    }
    
}
