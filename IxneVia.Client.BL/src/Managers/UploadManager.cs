using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.Client.BL.ObjectModel;
using IxneVia.Client.BL.Utils;
using IxneVia.Client.CommonUtils;
using System.Text;

namespace IxneVia.Client.BL.Managers
{
    //// <summary>
    //// Handles various types of uploads (videos, pictures) to various social networks
    //// </summary>
    public class UploadManager
    {
        private IList<OWWebRequest> m_WebRequests = new List<OWWebRequest>();

        /// <summary>
        /// Builds every form field part, then the header of the file part. It ends with the blank
        /// line after Content-Type, so the file bytes must be written right after these bytes.
        /// </summary>
        private static byte[] generatePictureUploadRequestHeader(IMediaElement i_MediaElement, string i_Boundry, string i_ContentName, Dictionary<string, string> i_Vars)
		{
			const string PREFIX = "--";
			const string NEWLINE = "\r\n";
            string filename = new FileInfo(i_MediaElement.FileUri).Name;
            // The file part is always declared as JPEG, whatever the file's extension.
            string contentType = "image/jpeg";

			StringBuilder sb = new StringBuilder();

			// With no variables, the body holds only the file part.
			if ( i_Vars != null )
			{
				foreach (var i_Var in i_Vars )
				{
					sb.Append( PREFIX ).Append( i_Boundry ).Append( NEWLINE );
					sb.Append( "Content-Disposition: form-data; name=\"" ).Append( i_Var.Key ).Append( "\"" );
					sb.Append( NEWLINE );
					sb.Append( NEWLINE );
					sb.Append( i_Var.Value );
					sb.Append( NEWLINE );
				}
			}

			sb.Append( PREFIX ).Append( i_Boundry ).Append( NEWLINE );
			sb.Append( "Content-Disposition: form-data; name=\"" ).Append( i_ContentName )
				.Append( "\"; filename=\"" ).Append( filename.Trim() ).Append( "\"" ).Append( NEWLINE );
			sb.Append( "Content-Type: " ).Append( contentType ).Append( NEWLINE ).Append( NEWLINE );

			var dataBytes = Encoding.UTF8.GetBytes( sb.ToString() );
			return dataBytes;
		}

        //// <summary>
        //// Remove the request from the list when it has completed
        //// </summary>
        private void owWebRequest_UploadCompleted( object sender, UploadCompletedEventArgs e )
        {
            // Completion may be reported on a different thread from the one that added the
            // request, so every access to the list takes this lock.
            lock (m_WebRequests)
            {
                m_WebRequests.Remove((OWWebRequest)sender);
            }
        }
        
        //// <summary>
        //// Create an OWWebRequest and upload an image file that is associated with media element in an async method. (Using fire and forget)
        //// </summary>
        public void UploadImageAsync( IMediaElement i_MediaElement, string i_RequestUrl, Dictionary<string, string> i_ParameterList, UploadCallback i_CallBack, eSocialNetwork i_SocialNetwork, string i_ImageHeaderTitle , string i_Username,
                                    string i_Password, Dictionary<string, string> i_HeaderList)
        {
            // The boundary is the current tick count in hex, so two uploads started within one
            // tick share a boundary. The same string must be used in the part headers, the closing
            // bytes and the Content-Type value.
            string boundary = DateTime.Now.Ticks.ToString("x", CultureInfo.InvariantCulture);

            byte[] postHeaderBytes = generatePictureUploadRequestHeader(i_MediaElement, boundary, i_ImageHeaderTitle, i_ParameterList);
			// These bytes start with CRLF because they go straight after the raw file data, ending
			// the file part with the closing delimiter.
			byte[] boundaryBytes = Encoding.UTF8.GetBytes("\r\n" + "--" + boundary + "--" + "\r\n");

            string contentType = "multipart/form-data; boundary=" + boundary;

            OWWebRequest webRequest = new OWWebRequest
            {
                RequestURL = i_RequestUrl,
                PostHeaderBytes = postHeaderBytes,
                BoundaryBytes = boundaryBytes,
                ContentType = contentType,
                ServerUsername = i_Username,
                ServerPassword = i_Password,
                UploadTargetFile = new FileInfo(i_MediaElement.FileUri)
            };

            UploadAsync(webRequest, i_MediaElement, i_CallBack, i_SocialNetwork, i_HeaderList);
        }

        //// <summary>
        //// Create an OWWebRequest and upload a file that is associated with media element in an async method. (Using fire and forget)
        //// </summary>
        //// <param name="i_ContentType">Content type of the upload</param>
        public void UploadAsync( IMediaElement i_MediaElement, string i_RequestUrl, string i_ContentType, byte[] i_PostHeaderBytes,
                                 byte[] i_BoundaryBytes, UploadCallback i_CallBack, eSocialNetwork i_SocialNetwork, Dictionary<string, string> i_HeaderList )
        {
            OWWebRequest webRequest = new OWWebRequest
            {
                RequestURL = i_RequestUrl,
                PostHeaderBytes = i_PostHeaderBytes,
                BoundaryBytes = i_BoundaryBytes, 
                ContentType = i_ContentType,
                UploadTargetFile = new FileInfo(i_MediaElement.FileUri)
            };

            UploadAsync(webRequest, i_MediaElement, i_CallBack, i_SocialNetwork, i_HeaderList);
        }

        //// <summary>
        //// Upload OWWebRequest and upload a file that is associated with media element in an async method. (Using fire and forget)
        //// </summary>
        public void UploadAsync(OWWebRequest i_WebRequest, IMediaElement i_MediaElement, UploadCallback i_CallBack, eSocialNetwork i_SocialNetwork, Dictionary<string, string> i_HeaderList)
        {
            // The request is tracked before the upload starts, so the completion handler always
            // finds something to remove.
            lock (m_WebRequests)
            {
                m_WebRequests.Add(i_WebRequest);
            }

            (i_MediaElement as MediaElementAdapterBase).SetOWWebRequest(i_WebRequest, i_SocialNetwork);
            // Subscribe before starting the upload so a completion raised early still removes the
            // request from the tracked list.
            i_WebRequest.UploadCompleted += owWebRequest_UploadCompleted;
            if (i_MediaElement is SCapture)
            {
                var imagelement = i_MediaElement as SCapture;
                // A capture uploads its in-memory JPEG bytes and the extra headers, not the file
                // on disk. Other media upload from their file and do not get the extra headers.
                i_WebRequest.UploadAsync((x, y, z) =>
                {
                    (i_MediaElement as MediaElementAdapterBase).RemoveOWWebRequest(i_WebRequest, i_SocialNetwork);
                    i_CallBack(x, y, z);
                }, imagelement.JpegRawData, i_MediaElement, i_SocialNetwork, i_HeaderList);
            }
            else
            {
                i_WebRequest.UploadAsync((x, y, z) =>
                {
                    (i_MediaElement as MediaElementAdapterBase).RemoveOWWebRequest(i_WebRequest, i_SocialNetwork);
                    i_CallBack(x, y, z);
                }, i_MediaElement, i_SocialNetwork);
            }
        }

        //// <summary>
        //// Create new OWWebRequest
        //// </summary>
        //// <returns>OW WebRequest</returns>
        public static OWWebRequest CreateOWWebRequest(string i_RequestUrl, string i_ContentType, byte[] i_PostHeaderBytes,
            byte[] i_BoundaryBytes, string i_FileUri)
        {
            // This factory initializes the request but does not add it to any manager's tracked
            // list or hook its completion.
            OWWebRequest webRequest = new OWWebRequest
            {
                RequestURL = i_RequestUrl,
                PostHeaderBytes = i_PostHeaderBytes,
                BoundaryBytes = i_BoundaryBytes,
                ContentType = i_ContentType,
                UploadTargetFile = new FileInfo(i_FileUri)
            };

            webRequest.InitWebRequest();

            return webRequest;
        }
    }
}
