using System;
using System.IO;
using System.Net;


namespace IxneVia.Client.CommonUtils.SharedFramework
{
    public static class WebHelper
    {
        
        public static byte[] DownloadData(string i_Url)
        {
            // This empty array is what the caller gets whenever the request, response or read
            // throws, so failure is never reported as null or an exception.
            byte[] returnValue = new byte[0];
            try
            {
                WebRequest request = WebRequest.Create(i_Url);
                var webRequest = request as HttpWebRequest;
                
                using (var response = request.GetResponse())
                {
                    using (var stream = response.GetResponseStream())
                    {
                        
                        //read from the stream
                        byte[] buffer = new byte[1024];
                        using (MemoryStream memoryStream = new MemoryStream())
                        {
                            int read;
                            // Read returns 0 only at end of stream; only the `read` bytes are
                            // appended because the last chunk is usually shorter than 1024.
                            while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                            {
                                memoryStream.Write(buffer, 0, read);
                            }
                            returnValue = memoryStream.ToArray();
                            stream.Close();
                            memoryStream.Close();
                        }
                    }
                }
            }
            catch (Exception) { }

            return returnValue;
        }

        public static bool Compare2Uri(Uri i_Uri1, Uri i_Uri2)
        {
            if (i_Uri1 == null && i_Uri2 == null)
                return true;
            
            if (i_Uri1 == null || i_Uri2 == null)
                return false;

            string host1 = i_Uri1.Host;
            string host2 = i_Uri2.Host;
            // The prefix test is case-insensitive, but the hosts left after stripping are then
            // compared with exact, case-sensitive Equals.
            if (host1.ToLower().StartsWith("www."))
                host1 = host1.Substring(4);
            if (host2.ToLower().StartsWith("www."))
                host2 = host2.Substring(4);

            return host1.Equals(host2) &&
                   i_Uri1.PathAndQuery.Equals(i_Uri2.PathAndQuery) &&
                   i_Uri1.Fragment.Equals(i_Uri2.Fragment);
        }
    }
}
