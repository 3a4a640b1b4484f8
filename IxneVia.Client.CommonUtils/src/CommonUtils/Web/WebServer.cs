/*
 * Serves HTTP requests for a single URL prefix through HttpListener, which the constructor starts
 * at once. Run queues one thread-pool loop that accepts requests one at a time and hands each to
 * its own pool work item; that item runs the responder delegate and then finishes the response.
 * Close stops the listener, which ends that loop through its outer catch; Dispose also drops the
 * delegate.
 */
using System;
using System.Net;
using System.Threading;

namespace IxneVia.Client.CommonUtils.Web
{
    public class WebServer : IDisposable
    {
        public delegate string HandlerDelegate<in T>(T i_First);

        private HttpListener m_Listener;
        private HandlerDelegate<HttpListenerContext> m_ResponderMethod;

        /// <summary>
        /// Throws when HttpListener is unsupported or an argument is missing; Start can also throw
        /// HttpListenerException, for example when the prefix is taken, and
        /// IxneviaWebServerBase.Init turns that into an error message.
        /// </summary>
        internal WebServer(HandlerDelegate<HttpListenerContext> i_Method, string i_Prefix)
        {
            if (!HttpListener.IsSupported)
            {
                throw new PlatformNotSupportedException("The Windows HTTP Server API (http.sys) is unavailable on this machine - the Windows 'HTTP' service may be disabled.");
            }

            if (string.IsNullOrEmpty(i_Prefix))
            {
                throw new ArgumentException("prefixes");
            }

            if (i_Method == null)
            {
                throw new ArgumentException("method");
            }

            m_Listener = new HttpListener();
            m_Listener.Prefixes.Add(i_Prefix);
            m_ResponderMethod = i_Method;
            m_Listener.Start();
        }

        public void Run()
        {
            ThreadPool.QueueUserWorkItem((object i_O) =>
            {
                try
                {
                    while (m_Listener.IsListening)
                    {
                        // GetContext blocks on the loop thread and is evaluated before queueing,
                        // so requests are accepted one by one while handling runs in parallel.
                        ThreadPool.QueueUserWorkItem((object i_C) =>
                        {
                            var context = i_C as HttpListenerContext;
                            if (context == null)
                                return;

                            // OWC done through HttpListeners can actually result with an HttpListenerException trying to get the OutputStream
                            try
                            {
                                var rstr = m_ResponderMethod(context);
                                // The responder's return value becomes the Content-Type header;
                                // nothing is written to the body here, so any body must come from
                                // the responder itself.
                                context.Response.AddHeader("Content-Type", rstr);
                                context.Response.AddHeader("Access-Control-Allow-Origin", "*");
                                context.Response.StatusCode = 200;
                                context.Response.StatusDescription = "OK";
                                // Closing sends the response; every request handled without an
                                // exception gets status 200.
                                context.Response.Close();
                            }
                            catch (HttpListenerException) { }
                            catch (WebException e)
                            {
                                var webResponse = e.Response as HttpWebResponse;
                                // Uses the status of the response carried by the WebException, or
                                // 500 when there is none.
                                var code = webResponse != null ? (int)webResponse.StatusCode : (int)HttpStatusCode.InternalServerError;
                                context.Response.StatusCode = code;
                                context.Response.Close();
                            }
                            catch (Exception) { }
                        }, m_Listener.GetContext());
                    }
                }
                catch { }
            });
        }

        public void Close()
        {
            if (m_Listener == null)
            {
                return;
            }

            try
            {
                m_Listener.Stop();
            }
            catch { }

            try
            {
                m_Listener.Close();
            }
            catch { }

            // Nulled so that a second Close returns at once.
            m_Listener = null;
        }

        public void Dispose()
        {
            Close();
            m_ResponderMethod = null;
        }
    }
}
