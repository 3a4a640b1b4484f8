/*
 * Opens a web-app window whose constructor loads its XAML and then sets the base class's
 * BrowserHomePage to a fixed home-page address.
 */
using System;
using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.Client.Core.Windows
{
    public partial class WindowGameCrush : WindowWebAppBase
    {
        static Type s_thisType = typeof(WindowGameCrush);
        private const string k_GameCrushHomePage = "http://www.gamecrush.com/#page=home";

        public WindowGameCrush()
        {
            InitializeComponent();
            BrowserHomePage = k_GameCrushHomePage;
        }

        /// <summary>
        /// Adds nothing beyond the base template handling.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
    }
}
