/*
 * Describes a request to show the store, with an origin, section and category.
 */
using IxneVia.BL.Interfaces.Enums;
using System;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class ShowStoreEventArgs: System.EventArgs
    {
        public ShowStoreEventArgs()
        {
            // The parameterless form defaults InGame to true and leaves the strings null. Success
            // starts false in both constructors.
            InGame = true;
        }

        public ShowStoreEventArgs(bool i_InGame, string i_Origin, string i_SectionName, string i_CategoryName)
        {
            InGame = i_InGame;
            Origin = i_Origin;
            SectionName = i_SectionName;
            CategoryName = i_CategoryName;
        }

        public bool InGame { get; set; }
        public string Origin { get; set; }
        public string CategoryName { get; set; }
        public string SectionName { get; set; }
        public bool Success { get; set; }
    }
}
