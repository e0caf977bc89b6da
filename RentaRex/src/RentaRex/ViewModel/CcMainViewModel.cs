/*
 * A view model that backs a connection screen and acts as its own ICommand. It keeps the login
 * fields in static App state and restores the REST API URL from a JSON cache file in local
 * application data when it is built. "ApplyCmd" checks the client version with the service,
 * switches between the download and login views, and saves the URL back to the cache.
 * "DownloadCmd" asks for a save path and downloads an MSI package in the background. Progress and
 * the result come back through bound properties and Messenger notifications.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows.Input;
using RentaRex;
using SydaFen.ViewModel.Dto;
using SydaFen.Service;
using DorneNia;
using DorneNia.Container;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace RentaRex.ViewModel
{
	[Service(typeof(CcMainViewModel))]
	public class CcMainViewModel : ViewModelBase, ICommand
	{
		private static readonly ILog Logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private bool downloadVisible;
		private bool messageWindowVisible;
		private string message;
		private string msiPackageFileName;
		private string progressValue;
		private bool buttonsEnabled;
		private bool progressVisible;
		private int progress;
		/// <summary>
		/// One client is shared by every download, so its IsBusy flag is what stops two downloads
		/// from overlapping.
		/// </summary>
		private MsiPackageWebClient packageClient = new MsiPackageWebClient();

		public CcMainViewModel()
		{
			LoginInformationRequired = true;
			ButtonsEnabled = true;
			// A missing, unreadable or malformed cache is logged and ignored, so App.RestApiUrl
			// keeps its earlier value.
			try
			{
				var filePath = GetFilePath(GetDirectory());
				if (File.Exists(filePath))
				{
					App.RestApiUrl = JsonConvert.DeserializeObject<Cache>(File.ReadAllText(filePath, Encoding.UTF8))
						.RestApiUrl;
				}
			}
			catch (Exception e)
			{
				Logger.Error("Error handling cache", e);
			}
		}

		private static string GetFilePath(string directory)
		{
			return Path.Combine(directory, "cache.json");
		}

		/// <summary>
		/// Creates the folder if it is missing, so the cache read in the constructor and the write
		/// in "ApplyCmd" can both assume it exists.
		/// </summary>
		private static string GetDirectory()
		{
			var directory = Path.Combine(
				Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
				@"Calvevel\SydaFen\Cache");
			if (!Directory.Exists(directory))
			{
				Directory.CreateDirectory(directory);
			}

			return directory;
		}

		/// <summary>
		/// The login properties read and write static App fields, so their values outlive this
		/// instance; each setter raises PropertyChanged with a name taken from the lambda.
		/// </summary>
		public bool LoginInformationRequired
		{
			get { return App.LoginInformationRequired; }
			set
			{
				App.LoginInformationRequired = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.LoginInformationRequired));
			}
		}

		public bool DownloadVisible
		{
			get { return downloadVisible; }
			set
			{
				downloadVisible = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.DownloadVisible));
			}
		}

		public int Progress
		{
			get { return progress; }
			set
			{
				progress = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.Progress));
			}
		}

		public bool ProgressVisible
		{
			get { return progressVisible; }
			set
			{
				progressVisible = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.ProgressVisible));
			}
		}

		public bool ButtonsEnabled
		{
			get { return buttonsEnabled; }
			set
			{
				buttonsEnabled = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.ButtonsEnabled));
			}
		}

		public string Password
		{
			get { return App.Password; }
			set
			{
				App.Password = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.Password));
			}
		}

		public string Username
		{
			get { return App.Username; }
			set
			{
				App.Username = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.Username));
			}
		}

		public string RestApiUrl
		{
			get { return App.RestApiUrl; }
			set
			{
				App.RestApiUrl = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.RestApiUrl));
			}
		}

		public string ApiKey
		{
			get { return App.ApiKey; }
			set
			{
				App.ApiKey = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.ApiKey));
			}
		}

		public string ProgressValue
		{
			get { return progressValue; }
			set
			{
				progressValue = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.ProgressValue));
			}
		}

		public string Message
		{
			get { return message; }
			set
			{
				message = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.Message));
			}
		}

		public bool MessageWindowVisible
		{
			get { return messageWindowVisible; }
			set
			{
				messageWindowVisible = value;
				RaisePropertyChanged(Reflect.Path<CcMainViewModel>(m => m.MessageWindowVisible));
			}
		}

		#region ICommand Members

		/// <summary>
		/// Always reports executable; the buttons are enabled and disabled through ButtonsEnabled
		/// instead.
		/// </summary>
		public bool CanExecute(object parameter)
		{
			return true;
		}

		public void Execute(object parameter)
		{
			try
			{
				var accessAddInRestApiClient = new AccessAddInRestApiClient();
				var comand = parameter as string;

				// The parameter is the command name. A non-string or unknown value matches no case
				// and does nothing.
				switch (comand)
				{
					case "ApplyCmd":
						// A failed version check shows the download option; a passing one also
						// hides the login section. If CheckVersion throws, the outer catch runs
						// and the cache is not written.
						if (!accessAddInRestApiClient.CheckVersion())
						{
							DownloadVisible = true;
						}
						else
						{
							DownloadVisible = false;
							LoginInformationRequired = false;
						}

						try
						{
							// Only the URL is cached; the username, password and API key are not
							// persisted here.
							File.WriteAllText(GetFilePath(GetDirectory()), JsonConvert.SerializeObject(new Cache
							{
								RestApiUrl = App.RestApiUrl
							}), Encoding.UTF8);
						}
						catch (Exception e)
						{
							Logger.Error("Error handling cache", e);
						}

						break;
					case "DownloadCmd":
						// While a download is running, further download requests are ignored.
						if (packageClient.IsBusy)
						{
							break;
						}

						var saveFileDialog = new SaveFileDialog();
						saveFileDialog.Filter = "msi files (*.msi)|*.msi|All files (*.*)|*.*";
						// Index 2 preselects the second filter, "All files".
						saveFileDialog.FilterIndex = 2;
						saveFileDialog.RestoreDirectory = true;
						saveFileDialog.FileName = "SydaFen.msi";

						if (saveFileDialog.ShowDialog() == true)
						{
							msiPackageFileName = saveFileDialog.FileName;
							try
							{
								ButtonsEnabled = false;
								ProgressVisible = true;

								// Joins the trimmed base URL and the endpoint with exactly one
								// slash, e.g. "base" or "base/" both become
								// "base/admin/customerconfigmsi".
								var url = App.RestApiUrl.Trim() +
										  (App.RestApiUrl.Trim().EndsWith("/") ? "" : "/") +
										  @"admin/customerconfigmsi";

								packageClient.Credentials = new NetworkCredential(App.Username, App.Password);
								packageClient.Headers.Add("ApiKey", App.ApiKey);

								packageClient.DownloadFileAsync(new Uri(url), msiPackageFileName);
								packageClient.DownloadProgressChanged += MsiDownloadProgress;
								packageClient.DownloadFileCompleted += MsiDownloadPackageCompleted;
							}
							catch (Exception ex)
							{
								// The wrapped exception reaches the outer catch, which logs it and
								// sends a notification.
								throw new Exception("Failed to download msi package", ex);
							}
						}

						break;
				}
			}
			catch (Exception e)
			{
				// Any command failure puts the view back into needing login details.
				Logger.Error("Failed to connect with information specified", e);
				App.Messenger.Send(
					new NotificationMessage($"Call to IxnebexService failed: {e.Message}"));
				LoginInformationRequired = true;
			}
		}

		private void MsiDownloadProgress(object sender, DownloadProgressChangedEventArgs e)
		{
			Progress = e.ProgressPercentage;
			// Recomputes the percentage from byte counts to show two decimals, e.g. 512 of 2048
			// bytes gives "Download in progress 25.00%".
			var bytesIn = double.Parse(e.BytesReceived.ToString());
			var totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
			var percentage = bytesIn / totalBytes * 100;
			ProgressValue = $"Download in progress {percentage:0.00}%";
		}

		private void MsiDownloadPackageCompleted(object sender, AsyncCompletedEventArgs e)
		{
			// The UI is restored before the outcome is checked, so the buttons come back on
			// success, error or cancel.
			ButtonsEnabled = true;
			ProgressVisible = false;
			if (e.Error != null || e.Cancelled)
			{
				// After a cancel, e.Error may be null, which is why the message uses the
				// null-conditional operator.
				Logger.Error("Failed to download msi package", e.Error);
				App.Messenger.Send(new NotificationMessage($"Failed to download msi package: {e.Error?.Message}"));
				return;
			}

			App.Messenger.Send(new NotificationMessage($"Please close the application and install the new version: {msiPackageFileName}"));
		}

		public event EventHandler CanExecuteChanged;

		#endregion
	}
}
