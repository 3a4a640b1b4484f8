/*
 * Hosts a local HTTP endpoint on localhost through WebServer, with subclasses supplying the
 * request handler (SendResponse) and an optional path prefix. Init(out) picks random high ports
 * and passes each to Init(int, out) until one starts. Init(int, out) sets Port first because
 * ServerPath reads it when building the listener prefix, and it resets Port to 0 on any failure.
 * Close stops listening but keeps the WebServer object, while Dispose also releases and drops it.
 */
using System;
using System.Net;
using IxneVia.Client.CommonUtils.Logging;

namespace IxneVia.Client.CommonUtils.Web
{
    public abstract class IxneviaWebServerBase : IDisposable
    {
        protected static readonly ILogger s_Logger = LogHelper.GetLogger();

        private WebServer m_WebServer;

        protected abstract string SendResponse(HttpListenerContext i_Request);

        /// <summary>
        /// Subclasses override this to put the server under a sub-path; the empty default serves
        /// from the root.
        /// </summary>
        public virtual string Prefix
        {
            get { return string.Empty; }
        }

        public int Port { get; set; }

        public string ServerPath
        {
            get { return string.Format("http://localhost:{0}/{1}", this.Port, this.Prefix == string.Empty ? "" : Prefix + "/"); }
        }

        public bool Init(out int o_Port)
        {
            o_Port = -1;
            var rand = new Random(Guid.NewGuid().GetHashCode());
            for (var i = 0; i < 10; i++)
            {
                try
                {
                    // The upper bound is exclusive, so candidates run from 50000 to 65533.
                    var port = rand.Next(50000, 65534);
                    string error;
                    // A failed start moves on to the next candidate; at most 10 ports are tried,
                    // and the first one that starts ends the loop.
                    if (!Init(port, out error))
                        continue;

                    o_Port = port;
                }
                catch (Exception exception)
                {
                    // Only an exception on the last of the 10 attempts is logged, and it ends the
                    // method with false.
                    if (i != 9)
                        continue;

                    s_Logger?.LogError("Could not create web server after 10 attempts: " + exception, Array.Empty<object>());
                    return false;
                }

                break;
            }
            return o_Port != -1;
        }

        public bool Init(int i_Port, out string o_Error)
        {
            if (i_Port <= 0)
            {
                o_Error = "Port must be positive.";
                return false;
            }

            o_Error = String.Empty;

            try
            {
                Port = i_Port;
                m_WebServer = new WebServer(SendResponse, ServerPath);
                m_WebServer.Run();
            }
            catch (HttpListenerException exception)
            {
                // Codes other than the two handled below keep the listener's own message.
                o_Error = exception.Message;

                switch (exception.NativeErrorCode)
                {
                    // Specified port not reserved for this user (for admin use)
                    case 5:
                        {
                            o_Error = string.Format("Cannot use port {0}, please try another.", i_Port);

                            break;
                        }

                    // Specified port already in use. 
                    case 183:
                        {
                            o_Error = string.Format("Port {0} is already in use.", i_Port);

                            break;
                        }
                }

                // Reset so that ServerPath does not describe a port nothing is listening on.
                Port = 0;
                return false;
            }
            catch (Exception e)
            {
                Port = 0;
                o_Error = e.Message;
                s_Logger?.LogWarningEx(string.Format("Failed to start web server on port {0}", i_Port), e);
                return false;
            }

            return true;
        }

        public void Dispose()
        {
            try
            {
                m_WebServer?.Close();
                m_WebServer?.Dispose();
                m_WebServer = null;
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Dispose webserver error", ex);
            }
        }

        public void Close()
        {
            try
            {
                m_WebServer?.Close();
            }
            catch (Exception ex)
            {
                s_Logger.LogErrorEx("Close webserver error", ex);
            }
        }
    }
}
