// Small working replacement of the Twitter client library: models, parameters and events the
// code uses (Tweetinvi v5 names).
using System;
using System.Collections.Generic;

namespace Tweetinvi.Models
{
    public interface IReadOnlyTwitterCredentials
    {
        string ConsumerKey { get; }
        string ConsumerSecret { get; }
        string AccessToken { get; }
        string AccessTokenSecret { get; }
    }

    public interface ITwitterCredentials : IReadOnlyTwitterCredentials
    {
    }

    public class TwitterCredentials : ITwitterCredentials
    {
        public TwitterCredentials(string consumerKey, string consumerSecret, string accessToken, string accessTokenSecret)
        {
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
            AccessToken = accessToken;
            AccessTokenSecret = accessTokenSecret;
        }

        public string ConsumerKey { get; }
        public string ConsumerSecret { get; }
        public string AccessToken { get; }
        public string AccessTokenSecret { get; }
    }

    public interface IUser
    {
        long Id { get; }
        string ScreenName { get; }
        string Name { get; }
        string ProfileImageUrl { get; }
    }

    public interface IAuthenticatedUser : IUser
    {
        string Email { get; }
    }

    public interface ITweet
    {
        long Id { get; }
        IUser CreatedBy { get; }
        string Text { get; }
    }

    public interface IMedia
    {
        long? Id { get; }
        bool HasBeenUploaded { get; }
        string ProcessingState { get; }
    }

    public enum MediaCategory
    {
        Image,
        Video
    }

    internal class User : IAuthenticatedUser
    {
        public long Id { get; set; }
        public string ScreenName { get; set; }
        public string Name { get; set; }
        public string ProfileImageUrl { get; set; }
        public string Email { get; set; }
    }

    internal class Tweet : ITweet
    {
        public long Id { get; set; }
        public IUser CreatedBy { get; set; }
        public string Text { get; set; }
    }

    internal class Media : IMedia
    {
        public long? Id { get; set; }
        public bool HasBeenUploaded { get; set; }
        public string ProcessingState { get; set; }
        public int CheckAfterSecs { get; set; }
    }
}

namespace Tweetinvi.Parameters.Enum
{
    public enum UploadProgressState
    {
        Initialized,
        Working,
        Completed
    }
}

namespace Tweetinvi.Events
{
    using Tweetinvi.Parameters.Enum;

    public interface IMediaUploadProgressChangedEventArgs
    {
        UploadProgressState State { get; }
        int Percentage { get; }
    }

    internal class MediaUploadProgressChangedEventArgs : IMediaUploadProgressChangedEventArgs
    {
        public MediaUploadProgressChangedEventArgs(UploadProgressState state, long uploaded, long total)
        {
            State = state;
            NumberOfBytesUploaded = uploaded;
            TotalOfBytesToUpload = total;
        }

        public UploadProgressState State { get; }
        public long NumberOfBytesUploaded { get; }
        public long TotalOfBytesToUpload { get; }
        public int Percentage => TotalOfBytesToUpload == 0 ? 100 : (int)(NumberOfBytesUploaded * 100 / TotalOfBytesToUpload);
    }
}

namespace Tweetinvi.Parameters
{
    using Tweetinvi.Events;
    using Tweetinvi.Models;

    public class UploadMessageImageParameters
    {
        public UploadMessageImageParameters(byte[] binary)
        {
            Binary = binary;
        }

        public byte[] Binary { get; }
        public MediaCategory? MediaCategory { get; set; }
    }

    public class UploadMessageVideoParameters
    {
        public UploadMessageVideoParameters(byte[] binary)
        {
            Binary = binary;
        }

        public byte[] Binary { get; }
        public MediaCategory? MediaCategory { get; set; }
        public int MaxChunkSize { get; set; } = 5 * 1024 * 1024;
        public Action<IMediaUploadProgressChangedEventArgs> UploadStateChanged { get; set; }
    }

    public class PublishTweetParameters
    {
        public string Text { get; set; }
        public List<IMedia> Medias { get; set; } = new List<IMedia>();
    }
}
