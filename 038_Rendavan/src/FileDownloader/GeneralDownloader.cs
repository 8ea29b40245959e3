/*
 * Chooses and runs a downloader for one FileToDownloadBean at a time. HTTP and HTTPS URLs go to
 * BITS or HTTPS, depending on run mode, BITS state and the connection settings for the URL; any
 * other path goes to LocalDownload with the UNC authenticator. Download wraps the bean in a
 * FileDownloadInfo and publishes the active downloader under a lock so Stop can cancel it from
 * another thread. It falls back from BITS to HTTPS when BITS failed and is no longer available,
 * then copies the DNS flag and error message from the last downloader. Exceptions are either
 * rethrown as connection or proxy errors or turned into a false return.
 */
using Common.telrevex_filedownloader;
using System;
using System.IO;
using Rendavan.ConnectionSettings;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Rendavan.UNC_Authenticator;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.UNC_Authenticator;
using Telrevex.Util;
using Telrevex.Util.Enum;
using Evritra.VantageService.Utilities;

namespace Rendavan.FileDownloader
{
	public class GeneralDownloader : IGeneralDownloader
	{
		/// <summary>
		/// Static, so all instances share one connection settings object.
		/// </summary>
		private static ConnectionSettings.ConnectionSettings consettings = new ConnectionSettings.ConnectionSettings();

		/// <summary>
		/// Set when a downloader reports response status -1; apart from the constructor, nothing in
		/// this class sets it back to false.
		/// </summary>
		private bool dnsResolveErrorFlag;

		private IUncAuthenticator unc = new RendavanUNCAuthenticator();

		private string _exceptionMessage = string.Empty;

		/// <summary>
		/// The downloader now running, or null; read and written under lock(this) so Stop can reach
		/// it from another thread.
		/// </summary>
		private IFileDownloadBase curFileDownloader;

		public bool DnsResolveErrorFlag => dnsResolveErrorFlag;

		public IUncAuthenticator UncHandler
		{
			get
			{
				return unc;
			}
			set
			{
				unc = value;
			}
		}

		public ConnectionSettings.ConnectionSettings ConnectHandler => consettings;

		public string ExceptionMessage
		{
			get
			{
				return _exceptionMessage;
			}
		}

		public GeneralDownloader()
		{
			dnsResolveErrorFlag = false;
		}

		public bool Initialize(IConnectionSettings isetting, string[] pkgDomains, string httpsBlockSize, string httpsRetryLimit, string httpsRetryWaitTime, string httpsAgent, string localBlockSize, IUncAuthenticator iunc)
		{
			return true;
		}

		/// <summary>
		/// Takes the reference under the lock but calls Cancel outside it; when no download is
		/// running, nothing happens.
		/// </summary>
		public void Stop()
		{
			IFileDownloadBase downloader;
			lock (this)
			{
				downloader = curFileDownloader;
			}
			if (downloader != null)
			{
				downloader.Cancel();
			}
		}

		/// <summary>
		/// A string that does not parse as an absolute URI, or that has another scheme, counts as
		/// non-network. A UNC path such as \\server\share\a.bin parses with the file scheme and so
		/// goes to LocalDownload.
		/// </summary>
		private bool IsHttpsOrHttpProtocol(string url)
		{
			try
			{
				Uri uri = new Uri(url);
				if (!StringUtilities.Compare(uri.Scheme, Uri.UriSchemeHttps, true) && !StringUtilities.Compare(uri.Scheme, Uri.UriSchemeHttp, true))
				{
					return false;
				}
			}
			catch
			{
				return false;
			}
			return true;
		}

		public bool Download(FileToDownloadBean bean)
		{
			return Download(bean, null);
		}

		public bool Download(FileToDownloadBean bean, downloadingDelegate downDelegate)
		{
			// Both paths are required. A missing one is reported as a NullReferenceException that
			// names the other path when it is known.
			if (bean == null || bean.ServerPath == null)
			{
				LogUtil.Logger.Info("The FileToDownloadBean instance is null or does not contains a Server Path");
				string localPath = string.Empty;
				if (bean != null && bean.LocalPath != null)
				{
					localPath = bean.LocalPath;
				}
				throw new NullReferenceException("No server path specified for: " + localPath);
			}
			if (bean.LocalPath == null)
			{
				LogUtil.Logger.Info("No directory set in the target(local) system.");
				string serverPath = string.Empty;
				if (bean.ServerPath != null)
				{
					serverPath = bean.ServerPath;
				}
				throw new NullReferenceException("No local path specified for: " + serverPath);
			}
			FileDownloadInfo fileDownloadInfo = new FileDownloadInfo(bean);
			try
			{
				IFileDownloadBase downloader = GetDownloader(fileDownloadInfo);
				lock (this)
				{
					curFileDownloader = downloader;
				}
				curFileDownloader.StartDownload(fileDownloadInfo, downDelegate);
				// Retries once when BITS failed and BITS is now reported unavailable.
				// GetDownloader can then no longer pick BITS, so direct or proxy settings give
				// HttpsDownload.
				if (fileDownloadInfo.DlStatus == FileDownloadStatus.Failed && downloader is BitsDownload && !BitsStateManager.IsBitsAvailable)
				{
					downloader = GetDownloader(fileDownloadInfo);
					lock (this)
					{
						curFileDownloader = downloader;
					}
					LogUtil.Logger.Info("Switch from BITS to Https download due to bits is not available.");
					downloader.StartDownload(fileDownloadInfo, downDelegate);
				}
				// Checks the downloader that ran last, so after a switch from BITS the DNS flag
				// and the message come from the HTTPS object.
				if (downloader is NetWorkDownloadBase)
				{
					NetWorkDownloadBase networkDownloadBase = downloader as NetWorkDownloadBase;
					if (networkDownloadBase.ResponseStatus == -1)
					{
						dnsResolveErrorFlag = true;
					}
					_exceptionMessage = networkDownloadBase.ExceptionMessage;
				}
				// True only means the downloader returned without throwing; the file's outcome is
				// in fileDownloadInfo.DlStatus.
				return true;
			}
			catch (Exception ex)
			{
				// Connection, auto-script, connection-failure and certificate errors collapse into
				// one ConnectException. Proxy and SOCKS errors propagate unchanged, as does a
				// missing SocksSSLConnector.dll. Every other error is logged and returns false.
				if (ex is ConnectException || ex is AutoScriptEvaluationException || ex is ConnectionFailureException || ex is CertificateValidationException)
				{
					throw new ConnectException("Failed to connect to SUPPORTCENTER Repository.");
				}
				if (ex is ProxyAuthenticationException || ex is ProxyAuthenticationCanceledException || ex is SocksConnectionException || ex is ProxyConnectionException)
				{
					throw ex;
				}
				LogUtil.Logger.Info("Exception while reading from the response stream, e:" + ex.Message);
				if (ex is FileNotFoundException && ex.Message != null && ex.Message.Contains("SocksSSLConnector.dll"))
				{
					throw ex;
				}
				return false;
			}
			finally
			{
				// Cleared on every exit so a later Stop cannot cancel a finished downloader.
				lock (this)
				{
					curFileDownloader = null;
				}
			}
		}

		/// <summary>
		/// BITS is picked only in plugin mode with BITS both enabled and available. Otherwise
		/// direct and proxy settings get HttpsDownload, any other connection type throws, and
		/// non-HTTP paths get LocalDownload.
		/// </summary>
		private IFileDownloadBase GetDownloader(FileDownloadInfo info)
		{
			if (IsHttpsOrHttpProtocol(info.Bean.ServerPath))
			{
				ConnectionSettingsBean connectionSettingsBean = ConnectHandler.GetConnectionForURL(info.Bean.ServerPath);
				if (EnvironmentUtilities.ExecuteType == ExecuteType.PLUGIN && BitsStateManager.IsBitsDownloadEnable && BitsStateManager.IsBitsAvailable)
				{
					return new BitsDownload(connectionSettingsBean);
				}
				switch (connectionSettingsBean.ConnectionType)
				{
				case CONNECTION_TYPE.DIRECT:
				case CONNECTION_TYPE.PROXY:
					return new HttpsDownload(connectionSettingsBean);
				default:
					throw new NullReferenceException("Connection type is error!");
				}
			}
			return new LocalDownload(UncHandler);
		}
	}
}
