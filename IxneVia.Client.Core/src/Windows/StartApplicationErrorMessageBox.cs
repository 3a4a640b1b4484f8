/*
 * Shows a modal, fixed-size Windows Forms dialog that reports a failed application start. Each
 * static Show overload builds the form, may replace its caption and message, shows it modally and
 * disposes it when it closes. InitializeComponent creates the message label, two link labels and
 * the OK button and wires their click handlers. Clicking a link passes a fixed address to
 * OpenLink, and the button closes the form.
 */
using System.Drawing;
using System.Windows.Forms;
using IxneVia.Client.CommonUtils;
using System;
using System.Configuration;

namespace IxneVia.Client.Core.Windows
{
    /// <summary>
    /// Modal startup-error dialog with a message, help links and a close button.
    /// </summary>
    public class StartApplicationErrorMessageBox : Form
    {
        /// <summary>
        /// Address constants: the first and third are the starting values of the two link fields
        /// below, the second is used for configuration errors in Show(Exception), and the fourth is
        /// opened by the second link.
        /// </summary>
        private const string kDefaultSupportArticle = "https://support.example/en/support/solutions/articles/9000177148-not-launching-crashing-on-launch#windows";
        private const string kConfigurationErrorArtical = "https://support.example/en/support/solutions/articles/9000177148-not-launching-crashing-on-launch#machine-config";
        private const string kConfigurationTroubleshooterArticle = "https://support.example/en/support/solutions/articles/9000222580-troubleshooter";
        private const string kIxneviaDiscord = "https://discord.com/invite/example";

        /// <summary>
        /// Nothing in this class assigns this field, so it stays null and Dispose(bool) skips it.
        /// </summary>
        private System.ComponentModel.IContainer components;

        private LinkLabel IxneviaSupportLink;
        private LinkLabel DiscordLink;
        private Button btnClose;
        /// <summary>
        /// Public, so code holding the form can read or replace the message text.
        /// </summary>
        public Label labelErrorMessage;
        private string _ixneviaSupportSite = kDefaultSupportArticle;
        private string _ixneviaSupportSiteTroubleshooter = kConfigurationTroubleshooterArticle;

        /// <summary>
        /// An empty link keeps the default support article.
        /// </summary>
        public static void Show(string title = null, string description = null)
        {
            using (var messageBox = new StartApplicationErrorMessageBox(title, description, ""))
            {
                // ShowDialog blocks until the form closes, and the using block then disposes it.
                messageBox.ShowDialog();
            }
        }

        /// <summary>
        /// Configuration errors get their own message and article; other exceptions show the
        /// default text. Any error while showing the dialog is swallowed, so reporting a startup
        /// failure never throws.
        /// </summary>
        public static void Show(Exception ex)
        {
            try
            {
                string supportLink = null;
                string errorDescription = null;
                
                if (ex is ConfigurationException cex)
                {
                    supportLink = kConfigurationErrorArtical;
                    // The newline splits the label text over two lines.
                    errorDescription = "A .NET configuration file seems to be corrupted.\nplease contact us for support";

                }
                using (var messageBox = new StartApplicationErrorMessageBox(null, errorDescription, supportLink))
                {
                    messageBox.ShowDialog();
                }
            }
            catch
            {

            }
        }

        public StartApplicationErrorMessageBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A null caption or message keeps the designer text; a null or empty link keeps the
        /// default article.
        /// </summary>
        public StartApplicationErrorMessageBox(string cpation, string message, string supportLink = "")
        {
            InitializeComponent();
            if(!string.IsNullOrEmpty(supportLink))
                _ixneviaSupportSite = supportLink;
            // InitializeComponent must run first, because a null argument falls back to the text
            // it sets.
            Text = cpation ?? Text;
            labelErrorMessage.Text = message ?? labelErrorMessage.Text;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();            
        }

        private void IxneviaSupportLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenLink(_ixneviaSupportSiteTroubleshooter);
        }

        private void DiscordLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            
            OpenLink(kIxneviaDiscord);
        }

        /// <summary>
        /// Opened through the shell's default handler; any failure is ignored.
        /// </summary>
        private void OpenLink(string url)
        {
            try
            {
                // Process.Start is given a plain address string, which asks the shell to open it.
                // Any exception, such as having no handler, is caught below.
                System.Diagnostics.Process.Start(url);
            }
            catch
            {

            }
        }
 
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a 323 by 115 fixed dialog centred on screen. SuspendLayout and ResumeLayout
        /// bracket the setup so that layout runs once, at the end.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(StartApplicationErrorMessageBox));
            labelErrorMessage = new System.Windows.Forms.Label();
            IxneviaSupportLink = new System.Windows.Forms.LinkLabel();
            DiscordLink = new System.Windows.Forms.LinkLabel();
            btnClose = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // labelErrorMessage
            // 
            labelErrorMessage.Font = new Font("Microsoft Sans Serif", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)0));
            labelErrorMessage.Location = new System.Drawing.Point(12, 19);
            labelErrorMessage.Name = "labelErrorMessage";
            labelErrorMessage.Size = new System.Drawing.Size(311, 52);
            labelErrorMessage.TabIndex = 0;
            labelErrorMessage.Text = "Failed to start application, please contact support.";
            // 
            // IxneviaSupportLink
            // 
            IxneviaSupportLink.AutoSize = true;
            IxneviaSupportLink.Location = new System.Drawing.Point(12, 71);
            IxneviaSupportLink.Name = "IxneviaSupportLink";
            IxneviaSupportLink.Size = new System.Drawing.Size(94, 13);
            IxneviaSupportLink.TabIndex = 1;
            IxneviaSupportLink.TabStop = true;
            IxneviaSupportLink.Text = "Try Ixnevia troubleshooter";
            IxneviaSupportLink.LinkClicked += IxneviaSupportLink_LinkClicked;
            // 
            // DiscordLink
            // 
            DiscordLink.AutoSize = true;
            DiscordLink.Location = new System.Drawing.Point(12, 93);
            DiscordLink.Name = "DiscordLink";
            DiscordLink.Size = new System.Drawing.Size(117, 13);
            DiscordLink.TabIndex = 2;
            DiscordLink.TabStop = true;
            DiscordLink.Text = "Open Ixnevia Discord";
            DiscordLink.LinkClicked += DiscordLink_LinkClicked;
            // 
            // btnClose
            // 
            btnClose.Location = new System.Drawing.Point(238, 88);
            btnClose.Name = "btnClose";
            btnClose.Size = new System.Drawing.Size(75, 23);
            btnClose.TabIndex = 3;
            btnClose.Text = "OK";
            btnClose.UseVisualStyleBackColor = true;
            btnClose.Click += btnClose_Click;
            // 
            // StartApplicationErrorMessageBox
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(323, 115);
            Controls.Add(btnClose);
            Controls.Add(DiscordLink);
            Controls.Add(IxneviaSupportLink);
            Controls.Add(labelErrorMessage);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "StartApplicationErrorMessageBox";
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Error";
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
