/*
 * Contract for showing dock intros; firstTime defaults to false, and the undocked form takes a
 * location and a callback.
 */
using System;
using System.Windows;

namespace IxneVia.Client.Core.Windows.Dock
{
    public interface IIntroducibleDock
    {
        void ShowRegularIntro(bool firstTime = false);
        void ShowUndockedIntro(Point i_Location, Action i_Callback);
    }
}
