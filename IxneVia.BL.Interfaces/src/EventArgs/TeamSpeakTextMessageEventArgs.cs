/*
 * Describes a text message with an optional account, the channel and server it relates to, the
 * message text and a target mode. TeamSpeakChannel and TeamSpeakServer are ID and name pairs set
 * by their constructors, and their setters stay public.
 */
using System;
using IxneVia.BL.Interfaces.ObjectModel;

namespace IxneVia.BL.Interfaces.EventArgs
{
    public class TeamSpeakTextMessageEventArgs : System.EventArgs
    {        
        /// <summary>
        /// Gets or sets associated 3rd party account (optional)
        /// </summary>
        public ICSAccount Account { get; set; }

        public TeamSpeakChannel Channel { get; set; }
        public TeamSpeakServer Server { get; set; }
        public string Message { get; set; }
        public TeamSpeakTextMessageTargetMode TargetMode { get; set; }
    }

    public class TeamSpeakChannel
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public TeamSpeakChannel(int i_ChannelID, string i_ChannelName)
        {
            ID = i_ChannelID;
            Name = i_ChannelName;
        }

    }

    public class TeamSpeakServer
    {
        public int ID { get; set; }
        public string Name { get; set; }

        public TeamSpeakServer(int i_ServerID, string i_ServerName)
        {
            ID = i_ServerID;
            Name = i_ServerName;
        }
    }
}
