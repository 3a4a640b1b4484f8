/*
 * Reads an extension's channel by ID, or sets it to the default.
 */
using System;

namespace IxneVia.BL.Interfaces
{    
    public interface INewSettingManager
    {
        string GetExtensionChannel(String extensionID);
        void SetDefaultExtensionChannel(String extensionID);
    }
}
