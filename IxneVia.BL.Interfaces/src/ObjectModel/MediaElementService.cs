/*
 * Interfaces for a shareable media file and for the progress of its uploads. A media element holds
 * file, game and size data plus a sharing status and an upload object for each social network.
 * Both interfaces raise property change notifications, so bound views can refresh as an upload
 * advances.
 */
using IxneVia.BL.Interfaces.Enums;
using System;
using System.Collections.Generic;
using IxneVia.BL.Interfaces.ObjectModel;
using System.Windows.Media;
using System.ComponentModel;
using IxneVia.BL.Interfaces.DataStructures;

namespace IxneVia.BL.Interfaces.ObjectModel
{
    public interface IOWWebRequest: INotifyPropertyChanged
    {
        double BytesSent { get; set; }
        TimeSpan EstimatedRemainingTime { get; set; }
        TimeSpan ElappsedTime { get; set; }
        double TransferRate { get; set; }
        /// <summary>
        /// Read-only, unlike the byte, rate and time members around it, so an implementer computes
        /// it rather than callers setting it.
        /// </summary>
        double TransferPercentage { get; }
        double TotalBytesToSend { get; set; }
    } 

    public interface IMediaElement: INotifyPropertyChanged, IUniqueObject
    {
        string FileUri { get; set; }
        string Name { get; set; }
        string GameName { get; set; }
        int? GameId { get; set; }
        string ShareText { get; set; }
        eFileType FileType { get; set; }
        ImageSource Thumbnail { get; set; }
        string ThumbnailUri { get; }
        int Width { get; set; }
        int Height { get; set; }
        Dictionary<eSocialNetwork, eSharingStatus> SocialNetworkSharingStatus { get; }

        /// <summary>
        /// The status dictionary has only a getter, so this method is the member meant for
        /// recording a network's new sharing status.
        /// </summary>
        void SetSocialNetworkStatus(eSocialNetwork i_SocialNetwork, eSharingStatus i_SharingStatus);

        bool IsNotUploadingInProgress { get; }
        bool IsSharingControlVisible { get; set; }
        Dictionary<eSocialNetwork, IOWWebRequest> SocialNetworkUploadWebRequest { get; }

        /// <summary>
        /// Separate upload objects for three networks, in addition to the per-network dictionary
        /// above.
        /// </summary>
        IOWWebRequest UploadStatusObjFacebook { get; set; }
        IOWWebRequest UploadStatusObjTwitter { get; set; }
        IOWWebRequest UploadStatusObjYouTube { get; set; }

        string PrettyFileName { get; }
        string PrettyPathName { get; }
        string PublicUrl { get; }
        byte[] GetByteArray();
    }
}
