/*
 * Wraps one of two inner error banners, for the file picker or for the work pane, behind one
 * interface. The constructor sets the banner captions and subscribes to its three requests;
 * refresh and close are logged and forwarded as this object's own events, while copy builds a
 * JSON-like text of error and client details and puts it on the clipboard. AddToControls and
 * RemoveFromControls place the inner banner's control into a host collection, and Dispose unhooks
 * and disposes the inner banner.
 */
using weldaVo.Common.Properties;
using weldaVo.IWInterfaces;
using System;
using System.Text;
using System.Windows.Forms;

namespace iwForms
{
	public class WFilePickerErrorBannerControl : IWFilePickerErrorBannerControl, IDisposable
	{
		private bool disposedValue;
		private IUserControlErrorBanner InnerBanner { get; set; }
		private bool IsPaneBanner { get; set; }

		public string Reason { get; set; }
		public string FilePickerUrl { get; set; }
		public string FilePickerClassName { get; set; }

		public event EventHandler RequestRefresh;
		public event EventHandler RequestClose;

		private WFilePickerErrorBannerControl(IUserControlErrorBanner banner, bool createdForPane)
		{
			// A null banner throws, so every other member can use InnerBanner until Dispose clears
			// it.
			InnerBanner = banner ?? throw new ArgumentNullException(nameof(banner));
			// Only changes the wording of log messages, "work pane" versus "file picker".
			IsPaneBanner = createdForPane;

			InnerBanner.RefreshButtonCaption = LocalizableResources.IDS_REFRESH;
			InnerBanner.CopyClipboardButtonCaption = LocalizableResources.IDS_CAPTION_COPY_DETAILS_TO_CLIPBOARD;
			InnerBanner.ErrorBannerMessage = LocalizableResources.IDS_ERROR_BANNER_MESSAGE;

			InnerBanner.RequestRefresh += InnerBanner_RequestRefresh;
			InnerBanner.RequestClose += InnerBanner_RequestClose;
			InnerBanner.RequestCopyToClipboard += InnerBanner_RequestCopyToClipboard;
		}

		/// <summary>
		/// Picker and pane factories differ only in the inner banner type and the IsPaneBanner
		/// flag.
		/// </summary>
		public static IWFilePickerErrorBannerControl CreatePickerInstance()
		{
			var banner = UserControlPickerErrorBanner.CreateInstance();

			return new WFilePickerErrorBannerControl(banner, false);
		}

		public static IWFilePickerErrorBannerControl CreatePaneInstance()
		{
			var banner = UserControlPaneErrorBanner.CreateInstance();

			return new WFilePickerErrorBannerControl(banner, true);
		}

		private void InnerBanner_RequestCopyToClipboard(object sender, EventArgs e)
		{
			try
			{
				// Gather error details to copy to the clipboard
				StringBuilder sb = new StringBuilder();

				sb.Append("{");

				// Values are inserted as they are; Reason and the other properties should be set
				// before the user can click copy.
				sb.AppendFormat("\"reason\": \"{0}\"", Reason);
				sb.AppendFormat(", \"timestamp\": \"{0}\"", DateTime.UtcNow);
				sb.AppendFormat(", \"file_picker\": \"{0}\"", FilePickerClassName);
				// If no server matches FilePickerUrl, the null-conditional yields null and the
				// field is written empty.
				sb.AppendFormat(", \"web_version\": \"{0}\"", weldaVo.iwObjects.WServerMgr.InstanceEx.GetServerByUrl(FilePickerUrl)?.CompatibilityChecker.WebAppVersion);

				var clientEnv = weldaVo.iwObjects.WGlobals.ClientEnvironment;

				sb.AppendFormat(", \"domain_name\": \"{0}\"", clientEnv.WindowsUserDomainName);
				sb.AppendFormat(", \"machine_name\": \"{0}\"", clientEnv.WindowsMachineName);

				sb.AppendFormat(", \"application\": \"{0}\"", clientEnv.ApplicationName);
				sb.AppendFormat(", \"application_version\": \"{0}\"", clientEnv.ApplicationVersion);
				sb.AppendFormat(", \"client_version\": \"{0}\"", clientEnv.ClientVersion);

				string cloudRoleInstance = weldaVo.Utilities.RegistryHandler.GetStringValue(@"Software\weldaVo\Work\10.0\Client\Logger", "CloudRoleInstance", "");
				// The field is added only when the registry value is present and non-empty.
				if (!string.IsNullOrEmpty(cloudRoleInstance))
				{
					sb.AppendFormat(", \"cloud_role_instance\": \"{0}\"", cloudRoleInstance);
				}

				sb.Append("}");

				weldaVo.Utilities.IWorkClipboard.SetText(sb.ToString());
				weldaVo.iwObjects.WProdCloudLog.Info(FilePickerUrl, $"user clicked copy_details_to_clipboard button in {(IsPaneBanner ? "work pane" : "file picker")} error banner");
			}
			catch (Exception ex)
			{
				// Any failure while gathering details or using the clipboard is logged, so the
				// click never throws.
				weldaVo.Utilities.Log.PublishException(weldaVo.Utilities.ExceptionType.eCatchAll, ex, "");
			}
		}

		private void InnerBanner_RequestClose(object sender, EventArgs e)
		{
			weldaVo.iwObjects.WProdCloudLog.Info(FilePickerUrl, $"user clicked close button in {(IsPaneBanner ? "work pane" : "file picker")} error banner");
			RequestClose?.Invoke(this, EventArgs.Empty);
		}

		private void InnerBanner_RequestRefresh(object sender, EventArgs e)
		{
			weldaVo.iwObjects.WProdCloudLog.Info(FilePickerUrl, $"user clicked refresh button in {(IsPaneBanner ? "work pane" : "file picker")} error banner");
			RequestRefresh?.Invoke(this, EventArgs.Empty);
		}

		public void AddToControls(Control.ControlCollection controls)
		{
			controls.Add(InnerBanner.AsControl());
		}

		public void RemoveFromControls(Control.ControlCollection controls)
		{
			controls.Remove(InnerBanner.AsControl());
		}

		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					// Handlers are removed first so the inner banner can no longer call back into
					// this object.
					if (InnerBanner != null)
					{
						InnerBanner.RequestRefresh -= InnerBanner_RequestRefresh;
						InnerBanner.RequestClose -= InnerBanner_RequestClose;
						InnerBanner.RequestCopyToClipboard -= InnerBanner_RequestCopyToClipboard;

						// Any exception from disposing the inner banner is swallowed so disposal
						// always completes.
						try
						{
							(InnerBanner as IDisposable).Dispose();
						}
						catch { }
					}

					InnerBanner = null;
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
