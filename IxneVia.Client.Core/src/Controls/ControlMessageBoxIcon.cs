/*
 * Declares a template-driven control with one dependency property, IconType, that stores which
 * message box icon to show. It has no metadata, so it defaults to the enum's zero value.
 */
using IxneVia.BL.Interfaces;
using IxneVia.BL.Interfaces.Enums;
using System;
using System.Windows;
using System.Windows.Controls;

namespace IxneVia.Client.Core.Controls
{
    public class ControlMessageBoxIcon : Control
    {
        #region Static

        static private readonly Type s_ThisType = typeof(ControlMessageBoxIcon);

        public static readonly DependencyProperty IconTypeProperty = DependencyProperty.Register("IconType", typeof(eMessegeBoxIcon), s_ThisType);

        public eMessegeBoxIcon IconType
        {
            get { return (eMessegeBoxIcon)GetValue(IconTypeProperty); }
            set { SetValue(IconTypeProperty, value); }
        }

        #endregion
    }
}
