/*
 * Posts a payload over HTTP as one streamed request body made of PostHeaderBytes, then either an
 * in-memory byte array or the contents of UploadTargetFile, then BoundaryBytes, and reports
 * progress along the way. InitWebRequest must run first to build the request and open the payload
 * source; UploadAsync can do this itself before handing off to sendRequest on a background
 * delegate. sendRequest writes the body in 8 KB chunks and raises ProgressChanged per chunk, while
 * a one-second timer derives rate, elapsed and remaining time into properties that raise
 * PropertyChanged. Each send ends by raising UploadCompleted with the response text, empty on
 * failure, and closing the file stream.
 */
using IxneVia.BL.Interfaces.ObjectModel;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.BL.Interfaces.EventArgs;
using IxneVia.Client.BL.Managers;
using IxneVia.Client.CommonUtils.Logging;
using IxneVia.Client.CommonUtils.SharedFramework;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;

namespace IxneVia.Client.BL.Utils
{
    public class OWWebRequest : IOWWebRequest, INotifyPropertyChanged
    {
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
        private ExtendedTimer m_CalcKbpsTimer;
        private FileStream m_FileStream;
        /// <summary>
        /// Payload given as bytes; when set, sendRequest sends it instead of reading m_FileStream.
        /// </summary>
        private byte[] m_BytesData;
        private eWebRequestStatus m_WebRequestStatus;
        private HttpWebRequest m_HttpWebRequest;
        private double m_TransferRate;
        private TimeSpan m_ElappsedTime;
        private TimeSpan m_EstimatedRemainingTime;
        private double m_BytesSent;
        private double m_TotalBytesToSend;
        /// <summary>
        /// BytesSent at the previous timer tick; the difference to the current value is one tick's
        /// worth of sent bytes.
        /// </summary>
        private double previousBytesSentSoFar;
        private double percentage;
        public byte[] PostHeaderBytes { get; set; }
        public byte[] BoundaryBytes { get; set; }
        public eWebRequestStatus WebRequestStatus { get { return m_WebRequestStatus; } }
        internal HttpWebRequest HttpWebRequest { get { return m_HttpWebRequest; } }
        public string ServerUsername { get; set; }
        public string ServerPassword { get; set; }
        public string ContentType { get; set; }
        public string ResponseData { get; set; }
        public string RequestURL { get; set; }
        public FileInfo UploadTargetFile { get; set; }
        public TimingToken UploadStartingTime { get; set; }
        /// <summary>
        /// Kilobytes per second, set by calcUploadMetrics; like the other setters here it raises
        /// PropertyChanged only when the value actually changes.
        /// </summary>
        public double TransferRate { get { return m_TransferRate; } set { if(m_TransferRate != value)  { m_TransferRate = value; onPropertyChanged("TransferRate"); } } }
        public TimeSpan ElappsedTime { get { return m_ElappsedTime; } set { if (m_ElappsedTime != value) { m_ElappsedTime = value; onPropertyChanged("ElappsedTime"); } } }
        public TimeSpan EstimatedRemainingTime { get { return m_EstimatedRemainingTime; } set { if (m_EstimatedRemainingTime != value) { m_EstimatedRemainingTime = value; onPropertyChanged("EstimatedRemainingTime"); } } }
        /// <summary>
        /// Also raises a change for TransferPercentage, because that property has no field and is
        /// computed from BytesSent.
        /// </summary>
        public double BytesSent { get { return m_BytesSent; } set { if (m_BytesSent != value) { m_BytesSent = value; onPropertyChanged("BytesSent"); onPropertyChanged("TransferPercentage"); } } }
        public double TransferPercentage { get { return this.BytesSent / this.TotalBytesToSend * 100; } }
        public double TotalBytesToSend
        { 
            get 
            {
                // A zero total with an open file stream is filled from the file length, so the
                // total is known even if nothing set it.
                if (m_TotalBytesToSend == 0 && m_FileStream != null)
                {
                    m_TotalBytesToSend = m_FileStream.Length; 
                }
                return m_TotalBytesToSend;
            } 
            set 
            { 
                if(m_TotalBytesToSend != value)
                {
                    m_TotalBytesToSend = value;
                    onPropertyChanged("TotalBytesToSend");
                }
            }
        }

        public event EventHandler<FileTransferProgressChangedEventArgs> ProgressChanged;
        private void onProgressChanged(FileTransferProgressChangedEventArgs i_Args)
        {
            if (ProgressChanged != null)
            {
                ProgressChanged(this, i_Args);
            }
        }

        public event EventHandler<UploadCompletedEventArgs> UploadCompleted;
        private void onUploadCompleted(UploadCompletedEventArgs i_Args)
        {
            if (UploadCompleted != null)
            {
                UploadCompleted(this, i_Args);
            }
        }
        /// <summary>
        /// Ring buffer of the last seven per-tick rate samples in KB; i is the slot the next sample
        /// goes into, cycling 0 to 6.
        /// </summary>
        double[] previousTransferRates = new double[7];
        int i;
        /// <summary>
        /// Starting at -18 means the first timer tick always logs, since any percentage of 0 or
        /// more is more than 15 above it.
        /// </summary>
        double lastReportedProgress = -18.0;
        public OWWebRequest()
        {
        }

        internal void InitWebRequest()
        {
            // No byte array, so the payload comes from UploadTargetFile, and no extra headers.
            InitWebRequest(null, null);
        }

        internal void InitWebRequest(byte[] i_ByteData, Dictionary<string, string> i_HeaderList)
        {
            m_HttpWebRequest = (HttpWebRequest)WebRequest.Create(RequestURL);
            m_HttpWebRequest.UserAgent = "Ixnevia/1.0";
            m_HttpWebRequest.Accept = "*/*";
            m_HttpWebRequest.Headers.Add("Accept-Language", "en-us\r\n");
            m_HttpWebRequest.Headers.Add("Cache-Control", "no-cache\r\n");
            // The body is streamed rather than buffered, which is why ContentLength must be set
            // below before the request stream is opened.
            m_HttpWebRequest.AllowWriteStreamBuffering = false;
            if (i_HeaderList != null)
            {
                foreach (string key in i_HeaderList.Keys)
                {
                    m_HttpWebRequest.Headers.Add(key, i_HeaderList[key]);
                }
            }
            m_HttpWebRequest.KeepAlive = true;
            // A byte array wins over the file; only without one is UploadTargetFile opened, and
            // that stream stays open until disposeWebRequest.
            if (i_ByteData != null)
            {
                m_BytesData = i_ByteData;
                TotalBytesToSend = i_ByteData.Length;
            }
            else
            {
                this.m_FileStream = new FileStream(this.UploadTargetFile.FullName, FileMode.Open, FileAccess.Read);
                TotalBytesToSend = this.m_FileStream.Length;
            }

            m_HttpWebRequest.Method = "POST";
            m_HttpWebRequest.ContentType = ContentType;
            // The declared length must match exactly what sendRequest writes: header bytes,
            // payload, then boundary bytes.
            m_HttpWebRequest.ContentLength = PostHeaderBytes.Length + (int)TotalBytesToSend + BoundaryBytes.Length;
  
            // Allows 240 KB per minute with integer division: a 125,829,120-byte body gives
            // 122,880 KB / 240 = 512 minutes, while anything under 491,520 bytes yields at most
            // one minute, which is not over 60 seconds and so gets the five-minute default.
            TimeSpan postSpan = TimeSpan.FromMinutes(m_HttpWebRequest.ContentLength / 1024 / 240);
            if (postSpan.TotalSeconds > 60)
            {
                m_HttpWebRequest.Timeout = (int)postSpan.TotalMilliseconds;
            }
            else
            {
                m_HttpWebRequest.Timeout = 5 * 60 * 1000;
            }
        }

        private void disposeWebRequest()
        {
            // Only the file stream is released; the byte array and the HttpWebRequest stay
            // referenced.
            if (m_FileStream != null)
            {
                m_FileStream.Close();
                m_FileStream.Dispose();
                m_FileStream = null;
            }
        }

        internal void UploadAsync(UploadCallback i_CallBack, byte[] i_ByteData, object i_State, eSocialNetwork i_SocialNetwork, Dictionary<string, string> i_HeaderList)
        {
            Action upload = () =>
            {
                // Setup is skipped when a request already exists, so a request prepared earlier
                // with InitWebRequest is sent as is and i_ByteData and i_HeaderList are then
                // ignored.
                if (HttpWebRequest == null)
                {
                    try
                    {
                        InitWebRequest(i_ByteData, i_HeaderList);
                    }
                    catch (Exception ex)
                    {
                        // A setup failure still completes the upload for listeners:
                        // UploadCompleted and the callback both see an empty ResponseData.
                        m_WebRequestStatus = eWebRequestStatus.Faild;
                        s_Logger.HandleCatch(ex, "Unable to init web request");
                        disposeWebRequest();
                        ResponseData = string.Empty;
                        onUploadCompleted(new UploadCompletedEventArgs() { ResponseData = ResponseData });
                        if (i_CallBack != null)
                        {
                            i_CallBack(ResponseData, i_State, i_SocialNetwork);
                        }
                        return;
                    }
                }

                // sendRequest raises UploadCompleted itself in its finally, so on this path that
                // event fires before the callback runs.
                ResponseData = sendRequest();
                if (i_CallBack != null)
                {
                    i_CallBack(ResponseData, i_State, i_SocialNetwork);
                }
            };

            upload.BeginInvoke(null, null);
        }

        internal void UploadAsync(UploadCallback i_CallBack, object i_State, eSocialNetwork i_SocialNetwork)
        {
            // Uploads the file, with the same handling of a failed request setup.
            UploadAsync(i_CallBack, null, i_State, i_SocialNetwork, null);
        }

        /// <summary>
        /// Sends without setting up the request, so InitWebRequest must already have been called;
        /// the response text is not stored in ResponseData and reaches callers only through
        /// UploadCompleted.
        /// </summary>
        public void UploadAsync()
        {
            Action upload = () =>
            {
                sendRequest();
            };

            upload.BeginInvoke(null, null);
        }

        private string sendRequest()
        {
            string responseStr = string.Empty;
            try
            {
                // Start time used by each timer tick to compute ElappsedTime.
                UploadStartingTime = LoginSession.Instance.TimingManager.CurrentTime;
                using (Stream stream = m_HttpWebRequest.GetRequestStream())
                {
                    m_WebRequestStatus = eWebRequestStatus.Uploading;
                    stream.Write(PostHeaderBytes, 0, PostHeaderBytes.Length);

                    int bytesSent = 0;
                    BytesSent = 0;
                    FileTransferProgressChangedEventArgs arg = new FileTransferProgressChangedEventArgs();
                    arg.TotalBytesToSend = TotalBytesToSend;

                    m_CalcKbpsTimer = new ExtendedTimer();
                    m_CalcKbpsTimer.AllowReentrant = false;
                    m_CalcKbpsTimer.OnTimer = (sender, e) => calcUploadMetrics();
                    // The divisor of 1 in calcUploadMetrics matches this one-second interval when
                    // turning a byte delta into KB per second.
                    m_CalcKbpsTimer.IntervalMilli = 1000;
                    m_CalcKbpsTimer.StartIn(-1);

                    int bufferSize = 8 * 1024;
                    if (m_BytesData != null)
                    {
                        // BytesSent and the event report partStart, the offset where the chunk
                        // starts, so for a 20,000-byte array the reported values are 0, 8,192 and
                        // 16,384; the same args object is reused for every event.
                        for (int partStart = 0; partStart < m_BytesData.Length; )
                        {
                            BytesSent = partStart;
                            stream.Write(m_BytesData, partStart, Math.Min(bufferSize, m_BytesData.Length - partStart));
                            arg.BytesSent = partStart;
                            arg.TotalBytesToSend = TotalBytesToSend;
                            onProgressChanged(arg);
                            partStart += bufferSize;
                        }
                        stream.Flush();
                    }
                    else
                    {
                        byte[] buffer = new byte[bufferSize];
                        // Counts the bytes actually read each pass, so the last partial buffer is
                        // written and reported at its real size.
                        while ((bytesSent = m_FileStream.Read(buffer, 0, buffer.Length)) != 0)
                        {
                            BytesSent += bytesSent;
                            stream.Write(buffer, 0, bytesSent);
                            stream.Flush();
                            arg.BytesSent = BytesSent;
                            arg.TotalBytesToSend = TotalBytesToSend;
                            onProgressChanged(arg);
                        }
                    }

                    // Stopped before the boundary and the response wait, so no samples are taken
                    // while the server answers; the call in finally then finds no timer.
                    stopCalcKbpsTimer();

                    stream.Write(BoundaryBytes, 0, BoundaryBytes.Length);
                    stream.Flush();
                    stream.Close();


                    /// Retrieve Response Data
                    using (HttpWebResponse response = (HttpWebResponse)m_HttpWebRequest.GetResponse())
                    {
                        using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                        {
                            responseStr = sr.ReadToEnd();
                        }
                    }

                    // Success is set only after the whole response has been read.
                    m_WebRequestStatus = eWebRequestStatus.Success;
                }
            }
            catch (Exception ex)
            {
                m_WebRequestStatus = eWebRequestStatus.Faild;

                // Out-of-memory inner exceptions get a size note: the array length when the
                // payload was a byte array, otherwise a fixed message.
                if (ex.InnerException != null && ex.InnerException is System.OutOfMemoryException)
                {
                    if (m_BytesData != null)
                    {
                        LoginSession.Instance.AuditException(ex, eLogCategories.Overlay, "OWWebRequest - out of memory exception, file size: " + m_BytesData.Length + "b");
                    }
                    else
                    { 
                        LoginSession.Instance.AuditException(ex, eLogCategories.Overlay, "OWWebRequest - out of memory exception, file is null");
                    }
                }
                else
                {
                    LoginSession.Instance.AuditException(ex, eLogCategories.Overlay, "OWWebRequest - Send request failed");
                }

                s_Logger.HandleCatch(ex, "Unable to send web request");
            }
            finally
            {
                // Covers the case where an exception skipped the earlier stop.
                stopCalcKbpsTimer();

                /// Trigger data is uploaded event
                UploadCompletedEventArgs args = new UploadCompletedEventArgs()
                {
                    ResponseData = responseStr
                };
                onUploadCompleted(args);
            }
            // Runs after the finally, so on both success and failure the file is closed after
            // UploadCompleted has been raised.
            disposeWebRequest();
            return responseStr;
        }

        /// <summary>Stops and drops the upload-rate timer when one runs: once the payload is written, or in the finally when the send failed first.</summary>
        private void stopCalcKbpsTimer()
        {
            if (m_CalcKbpsTimer != null)
            {
                m_CalcKbpsTimer.Stop();
                // Detaching the handler drops the timer's reference to this instance's
                // calcUploadMetrics.
                m_CalcKbpsTimer.OnTimer = null;
                m_CalcKbpsTimer.Dispose();
                m_CalcKbpsTimer = null;
            }
        }

        private void calcUploadMetrics()
        {
            // Sample is the KB sent since the previous tick; going from 204,800 to 307,200 bytes
            // stores 100.
            this.previousTransferRates[this.i] = (this.BytesSent - this.previousBytesSentSoFar) / 1024 / 1;
            this.previousBytesSentSoFar = this.BytesSent;
            // Until slot 6 holds a nonzero sample the latest sample alone is used; after that, the
            // average of all seven, which smooths the rate over the last seven ticks.
            this.TransferRate = this.previousTransferRates[6] != 0 ?
                this.previousTransferRates.Average() :
                this.previousTransferRates[this.i];
            this.i = this.i >= 6 ? 0 : this.i + 1;
            this.ElappsedTime = LoginSession.Instance.TimingManager.CurrentTime - this.UploadStartingTime;
            if (TransferRate != 0)
            {
                // Skipped at a zero rate, which would divide by zero; 1,126,400 total, 102,400
                // sent and 100 KB/s gives 1,000 KB / 100 = 10 seconds.
                this.EstimatedRemainingTime = TimeSpan.FromSeconds((this.TotalBytesToSend - this.BytesSent) / 1024 / TransferRate);
            }

            this.percentage = this.BytesSent * 100 / this.TotalBytesToSend;
            // Logs only when progress has moved more than 15 points since the last log, so at the
            // first tick and then at the first tick past each such step.
            if (this.percentage - this.lastReportedProgress > 15)
            {
                this.lastReportedProgress = this.percentage;
                s_Logger.LogInfo("Kbps: " + TransferRate + " ElappsedTime: " + ElappsedTime + " EstimatedRemainingTime: " + EstimatedRemainingTime + "s");
                s_Logger.LogInfo("sending file data {0:0.000}%", this.percentage);
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Called from the upload delegate and the timer callback, so handlers may run on a thread
        /// other than the one that created this object.
        /// </summary>
        private void onPropertyChanged(string i_PropName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(i_PropName));
            }
        }
    }
}
