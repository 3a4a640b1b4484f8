/*
 * Observable state of a single browser download, bound by WPF views through PropertyChanged. Reset
 * clears it to New, Update moves it to Downloading and recomputes the percentage, and Finish marks
 * it Complete. ShellExecuteCurrentDownload then opens the finished file through the shell. Each
 * observable setter raises PropertyChanged only when the value actually changes, and the
 * notification is sent to the dispatcher thread of the handler's target when needed.
 */
#region Using Directives

using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;

using IxneVia.BL.Interfaces.Enums;
using IxneVia.Client.CommonUtils;
using IxneVia.Client.CommonUtils.Logging;

using Xilium.CefGlue;

#endregion

namespace IxneVia.Client.Core
{
	public class CefFileDownload : INotifyPropertyChanged
	{
		public CefDownloadItemCallback CallBack { get; set; }
		/// <summary>
		/// Runs FileName with shell execution from the folder of FullPathFileName, so both must
		/// describe the same file; any launch failure is logged and swallowed.
		/// </summary>
		public void ShellExecuteCurrentDownload()
		{
			var workingDirectory = Path.GetDirectoryName(this.FullPathFileName);
			s_Logger.LogVerbose($"File Download - Launching downloaded file: {this.FullPathFileName}");
			var startInfo = new ProcessStartInfo()
			{
				UseShellExecute = true,
				WorkingDirectory = workingDirectory,
				FileName  = this.FileName
			};
			try {
				ProcessHelper.Start(startInfo);
			} catch {
				s_Logger.LogVerbose(nameof(CefFileDownload), "File Download -  Unable to launch downloaded file");
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void onPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				// When the handler's target is a WPF object and this call is on another thread,
				// the event is queued on that object's dispatcher with BeginInvoke, so listeners
				// see it later rather than before this method returns.
				var dispatcherRelayCommand = PropertyChanged.Target as System.Windows.Threading.DispatcherObject;

				if (dispatcherRelayCommand != null && (!dispatcherRelayCommand.Dispatcher.CheckAccess()))
				{
					dispatcherRelayCommand.Dispatcher.BeginInvoke(PropertyChanged, this, e);
				}
				else
				{
					PropertyChanged(this, e);
				}
			}
		}

		private static readonly ILogger s_Logger = LogHelper.GetLogger();

		public eProgressState ProgressState
		{
			get { return this.m_ProgressState; }
			set
			{
				if (this.m_ProgressState != value)
				{
					this.m_ProgressState = value;
					onPropertyChanged(new PropertyChangedEventArgs("ProgressState"));
				}
			}
		}

		public string FileName
		{
			get { return this.m_FileName; }
			set
			{
				if (this.m_FileName != value)
				{
					this.m_FileName = value;
					onPropertyChanged(new PropertyChangedEventArgs("FileName"));
				}
			}
		}

		/// <summary>
		/// Plain auto-property: changes here raise no PropertyChanged.
		/// </summary>
		public string FullPathFileName
		{
			get;
			set;
		}

		public int Progress
		{
			get { return this.m_Progress; }
			set
			{
				if (this.m_Progress != value)
				{
					this.m_Progress = value;
					onPropertyChanged(new PropertyChangedEventArgs("Progress"));
				}
			}
		}

		public double BytesReceived
		{
			get { return this.m_BytesReceived; }
			set
			{
				if (this.m_BytesReceived != value)
				{
					this.m_BytesReceived = value;
					onPropertyChanged(new PropertyChangedEventArgs("BytesReceived"));
				}
			}
		}

		public double TotalBytes
		{
			get { return this.m_TotalBytes; }
			set
			{
				if (this.m_TotalBytes != value)
				{
					this.m_TotalBytes = value;
					onPropertyChanged(new PropertyChangedEventArgs("TotalBytes"));
				}
			}
		}

		private eProgressState m_ProgressState;
		private string m_FileName;
		private int m_Progress;
		private double m_BytesReceived;
		private double m_TotalBytes;

		internal void Reset()
		{
			ProgressState = eProgressState.New;
			TotalBytes = 0;
			BytesReceived = 0;
			Progress = 0;
			FileName = "";
			FullPathFileName = "";
		}

		internal void Update(long total_bytes, long received_bytes, long current_speed)
		{
			ProgressState = eProgressState.Downloading;
			TotalBytes = total_bytes;
			BytesReceived = received_bytes;
			// Integer percentage with truncation: 999 of 1000 bytes gives 99, not 100. A total of
			// zero gives 0 instead of dividing by zero.
			if (total_bytes != 0)
			{
				Progress = (int)((received_bytes * 100) / total_bytes);
			} else
			{
				Progress = 0;
			}
		}

		internal void Finish()
		{
			ProgressState = eProgressState.Complete;
		}
	}
}
