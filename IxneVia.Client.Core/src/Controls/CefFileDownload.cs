/*
 * Holds the observable state of one browser file download: progress state, file name and path,
 * byte counts and a percentage. It raises PropertyChanged for each value that actually changes,
 * and moves the event to the UI dispatcher when needed. The internal Reset, Update and Finish
 * methods take it from Preparing through OnProgress to Completed, and ShellExecuteCurrentDownload
 * opens the file through the shell.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils.Logging;
using Xilium.CefGlue;
using System.Diagnostics;

namespace IxneVia.Client.Core.Controls
{
    public class CefFileDownload : INotifyPropertyChanged
    {
        private eProgressState m_ProgressState;

        public eProgressState ProgressState 
        {
            get { return m_ProgressState; }

            set
            {
                // Every notifying setter in this class compares with the stored value first, so
                // assigning the same value raises no event.
                if (m_ProgressState != value)
                {
                    m_ProgressState = value;
                    onPropertyChanged(new PropertyChangedEventArgs("ProgressState"));
                }
            }

        }

        private string m_FileName;

        public string FileName 
        {
            get { return m_FileName; }

            set
            {
                if (m_FileName != value)
                {
                    m_FileName = value;
                    onPropertyChanged(new PropertyChangedEventArgs("FileName"));
                }
            }        
        }

        /// <summary>
        /// Unlike the other properties, this one raises no change notification.
        /// </summary>
        public string FullPathFileName { get; set; }

        private int m_Progress = 0;

        public int Progress 
        {
            get { return m_Progress; }

            set
            {
                if (m_Progress != value)
                {
                    m_Progress = value;
                    onPropertyChanged(new PropertyChangedEventArgs("Progress"));
                }
            }                
        }

        private double m_BytesReceived = 0;

        public double BytesReceived 
        {
            get { return m_BytesReceived; }

            set
            {
                if (m_BytesReceived != value)
                {
                    m_BytesReceived = value;
                    onPropertyChanged(new PropertyChangedEventArgs("BytesReceived"));
                }
            }                
        }

        private double m_TotalBytes = 0;

        public double TotalBytes 
        {
            get { return m_TotalBytes; }

            set
            {
                if (m_TotalBytes != value)
                {
                    m_TotalBytes = value;
                    onPropertyChanged(new PropertyChangedEventArgs("TotalBytes"));
                }
            }
        }
                     
        public CefDownloadItemCallback CallBack { get; set; }

        /// <summary>
        /// Starts FileName through the shell, with the directory of FullPathFileName as the working
        /// directory. Any exception from Process.Start is logged and swallowed, so callers never
        /// see a launch failure.
        /// </summary>
        public void ShellExecuteCurrentDownload()
        {
            string targetLocation = System.IO.Path.GetDirectoryName(FullPathFileName);
            s_Logger.LogVerbose("File Download - Launching downloaded file: " + FullPathFileName);

            ProcessStartInfo pro = new ProcessStartInfo();
            pro.UseShellExecute = true;
            pro.WorkingDirectory = targetLocation;
            pro.FileName = FileName;
            try
            {
                Process.Start(pro);
            }
            catch
            {
                s_Logger.LogVerbose("CefFileDownload", "File Download -  Unable to launch downloaded file");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        public virtual void onPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                // Target is taken from the last delegate in the invocation list. If it is a
                // DispatcherObject owned by another thread, the whole event is queued with
                // BeginInvoke and this method returns before any handler runs. Otherwise the
                // handlers run at once on the calling thread.
                DispatcherObject d = PropertyChanged.Target as DispatcherObject;
                if (d != null && !d.Dispatcher.CheckAccess())
                {                   
                    d.Dispatcher.BeginInvoke(PropertyChanged, this, e);
                }
                else
                {
                    PropertyChanged(this, e);
                }               
            }
        }

        //----------------internal API------------------
        internal void Reset()
        {
            // Goes through the setters, so only values that differ from these raise notifications.
            ProgressState = eProgressState.Preparing;
            TotalBytes = 0;
            BytesReceived = 0;
            Progress = 0;
            FileName = "";
            FullPathFileName = "";
        }

        internal void Update(long total_bytes, long received_bytes, long current_speed)
        {
            ProgressState = eProgressState.OnProgress;
            TotalBytes = total_bytes;
            BytesReceived = received_bytes;

            // The percentage is computed in long before the cast, so received_bytes * 100 does not
            // overflow int on large files. For example, 512 of 2048 bytes gives 51200 / 2048 = 25.
            // A total of 0 yields 0 instead of a division by zero.
            Progress = total_bytes == 0 ? 0 : (int)((received_bytes * 100) / total_bytes);           
        }

        internal void Finish()
        {
            // Only the state changes; the byte counts and Progress keep the last values set by
            // Update.
            ProgressState = eProgressState.Completed;
        }
        
        //------------ private members ---------------
        private static readonly ILogger s_Logger = LogHelper.GetLogger(false);
    }
}
