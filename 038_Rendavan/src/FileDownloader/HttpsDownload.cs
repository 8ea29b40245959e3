/*
 * Downloads one file over HTTP or HTTPS into the temp file kept by FileDownloadInfo, resuming from
 * its saved byte count with a Range request. StartDownload runs a retry loop in which each attempt
 * calls doDownloadByHttps. That method calls Init, and through it FileDownloadInfo.Begin, to pick
 * the resume offset and build a new HttpWebRequest with proxy and headers, then streams the body
 * through writeToFile. Each attempt leaves its result in fileInfo.DlStatus, and StartDownload
 * finishes with fileInfo.End, which turns that status into the bean's status. Cancel only raises
 * the inherited cancel flag, which each stage checks through IsCancel.
 */
using Common.telrevex_filedownloader;
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security;
using System.Threading;
using Rendavan.ConnectionSettings;
using Rendavan.Engine.Process;
using Rendavan.Environment;
using Telrevex.ConnectionSettings;
using Telrevex.FileDownloader;
using Telrevex.Util;
using Telrevex.Util.Enum;
using Evritra.VantageService.Utilities;

namespace Rendavan.FileDownloader
{
	public class HttpsDownload : NetWorkDownloadBase, IFileDownloadBase
	{
		/// <summary>
		/// Rebuilt by Init on each attempt; the response is closed when each attempt ends.
		/// </summary>
		private HttpWebRequest webRequest;

		private HttpWebResponse webResponse;

		/// <summary>
		/// Cancel takes effect only while this is DOWNLOADING, which StartDownload sets for the
		/// length of its run.
		/// </summary>
		private DOWNLOADING_STATES downloadingstates = DOWNLOADING_STATES.IDLE;

		public HttpsDownload(ConnectionSettingsBean hConectBean)
		{
			base.connectionBean = hConectBean;
		}

		/// <summary>
		/// Accept, Content-Type, Content-Length and User-Agent are restricted on HttpWebRequest and
		/// must be set through properties because Headers.Add rejects them; all other headers are
		/// added as given. A header that fails, such as a non-numeric Content-Length, is logged and
		/// skipped.
		/// </summary>
		private void setRequestHeaders()
		{
			if (requestHeaders == null)
			{
				return;
			}
			IDictionaryEnumerator enumerator = requestHeaders.GetEnumerator();
			while (enumerator.MoveNext())
			{
				string headerName = (string)enumerator.Entry.Key;
				string attributeValue = (string)enumerator.Entry.Value;
				try
				{
					switch (headerName)
					{
					case ACCEPT:
						webRequest.Accept = attributeValue;
						break;
					case CONTENT_TYPE:
						webRequest.ContentType = attributeValue;
						break;
					case CONTENT_LENGTH:
						webRequest.ContentLength = int.Parse(attributeValue);
						break;
					case USER_AGENT:
						webRequest.UserAgent = attributeValue;
						break;
					default:
						webRequest.Headers.Add((string)enumerator.Entry.Key, (string)enumerator.Entry.Value);
						break;
					}
				}
				catch (Exception ex)
				{
					LogUtil.Logger.Info("An error ocurred while setting the header: " + headerName + ", e:" + ex.Message);
				}
			}
		}

		/// <summary>
		/// DIRECT gives null, which Init turns into an empty proxy so no system default proxy is
		/// used. A SOCKS type is refused. Any other type needs a host address, where port 0 means
		/// the address is passed alone. When authentication is needed, the user is mandatory and
		/// the password may be null.
		/// </summary>
		private WebProxy GetProxy(ConnectionSettingsBean connBean)
		{
			WebProxy webProxy = null;
			NetworkCredential networkCredential = null;
			switch (connBean.ConnectionType)
			{
			case CONNECTION_TYPE.DIRECT:
				LogUtil.Logger.Info("Connection type set to DIRECT in ConnectionSettingsBean");
				webProxy = null;
				break;
			case CONNECTION_TYPE.NET_SOCKS:
				LogUtil.Logger.Info("Unexpected error, you shouldn't have a Socks proxy configuration when using a DirectFileDownloader instance.");
				throw new ConnectException("Can't use this implementation to connect with a Socks proxy");
			default:
				if (connBean.HostAddress != null)
				{
					LogUtil.Logger.Info("The proxy server is-> " + connBean.HostAddress);
					if (connBean.HostPort != 0)
					{
						LogUtil.Logger.Info("The host port is-> " + connBean.HostPort);
						webProxy = new WebProxy(connBean.HostAddress, connBean.HostPort);
					}
					else
					{
						webProxy = new WebProxy(connBean.HostAddress);
					}
					if (connBean.NeedsAuthentication)
					{
						LogUtil.Logger.Info("The proxy server requires authentication");
						if (connBean.User != null)
						{
							if (connBean.Password != null)
							{
								LogUtil.Logger.Info("Password set to connect to the proxy server");
								networkCredential = connBean.NetworkCredential(connBean.User, connBean.Password);
							}
							else
							{
								LogUtil.Logger.Info("No password set to connect to the proxy server");
								networkCredential = connBean.NetworkCredential(connBean.User, (SecureString)null);
							}
							webProxy.Credentials = networkCredential;
						}
						else
						{
							LogUtil.Logger.Info("Authentication required but not User was provided");
							throw new ConnectException("Authentication required but not User was provided");
						}
					}
				}
				else
				{
					LogUtil.Logger.Info("The connection type was to a proxy server but not HostAddress was provided");
					throw new ConnectException("The connection type was to a proxy server but not HostAddress was provided");
				}
				break;
			}
			return webProxy;
		}

		/// <summary>
		/// A call while idle is dropped, and StartDownload clears the flag when it starts, so a
		/// cancel sent before a download begins has no effect.
		/// </summary>
		public void Cancel()
		{
			if (downloadingstates == DOWNLOADING_STATES.DOWNLOADING)
			{
				base.cancel = true;
			}
		}

		/// <summary>
		/// Runs at the start of each attempt. Unless the file is already downloaded, fileInfo.Begin
		/// re-reads the disk state to set the resume offset, and a new request is built with proxy,
		/// headers, redirect setting and method.
		/// </summary>
		public void Init(FileDownloadInfo fileInfo)
		{
			try
			{
				if (!IsAlreadyDownload(fileInfo))
				{
					fileInfo.Begin();
					if (!IsCancel(fileInfo))
					{
						if (!IsCancel(fileInfo))
						{
							webRequest = (HttpWebRequest)WebRequest.Create(fileInfo.Bean.ServerPath);
							WebProxy proxy = GetProxy(connectionBean);
							if (proxy != null)
							{
								webRequest.Proxy = proxy;
							}
							else
							{
								webRequest.Proxy = GlobalProxySelection.GetEmptyWebProxy();
							}
							if (userAgent != null && userAgent != string.Empty)
							{
								AddRequestHeader(USER_AGENT, userAgent);
							}
							setRequestHeaders();
							if (!IsCancel(fileInfo))
							{
								webRequest.AllowAutoRedirect = AllowRedirect;
								webRequest.Method = Method;
								LogUtil.Logger.Error("Init method:" + method);
								// HEAD requests do not keep the connection open for reuse.
								if (Method.ToUpper() == HEAD_METHOD)
								{
									webRequest.KeepAlive = false;
									LogUtil.Logger.Error("Init method here i set keepalive to false:" + fileInfo.Bean.ServerPath);
								}
								// Fixed retry policy for StartDownload: two retries five seconds
								// apart. The block size comes from the settings only when it is
								// positive.
								base.retryLimit = 2;
								base.retryWaitTime = 5;
								int httpsPackageBlockSize = NetWorkDownloadBase.em.HTTPSPackageBlockSize;
								if (httpsPackageBlockSize > 0)
								{
									base.BlockSize = httpsPackageBlockSize;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Returns at once, without calling End, when the inherited Request is already set.
		/// </summary>
		public void StartDownload(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			if (Request != null)
			{
				return;
			}
			base.cancel = false;
			downloadingstates = DOWNLOADING_STATES.DOWNLOADING;
			try
			{
				int attempt = 0;
				do
				{
					if (IsCancel(fileInfo))
					{
						return;
					}
					doDownloadByHttps(fileInfo, downDelegate);
					if (IsCancel(fileInfo))
					{
						return;
					}
					// Only NeedRetryAgain leads to another attempt; any other status ends the
					// loop.
					if (fileInfo.DlStatus != FileDownloadStatus.NeedRetryAgain)
					{
						break;
					}
					// With retryLimit 2, the first two failures each wait retryWaitTime times
					// SECOND and try again. The third failure makes attempt 3, which exceeds the
					// limit and marks the download Failed, so at most three tries run.
					attempt++;
					if (attempt <= retryLimit)
					{
						LogUtil.Logger.Info("Failed request in attempt #" + (attempt - 1) + ", wait for " + retryWaitTime + " seconds.");
						Thread.Sleep(retryWaitTime * SECOND);
					}
					else
					{
						fileInfo.DlStatus = FileDownloadStatus.Failed;
					}
				}
				while (attempt <= retryLimit && !IsCancel(fileInfo));
			}
			catch (Exception ex)
			{
				// Status is set to Failed before rethrowing so End, which runs in finally, marks
				// the bean as an error.
				fileInfo.DlStatus = FileDownloadStatus.Failed;
				LogUtil.Logger.Info("An exception ocurred while downloading " + fileInfo.Bean.ServerPath + "\n\tStatus set to FAILED, e:" + ex.Message);
				throw ex;
			}
			finally
			{
				// End runs on every exit, including cancellation, so the helper files are either
				// removed or kept with saved progress.
				fileInfo?.End();
				downloadingstates = DOWNLOADING_STATES.IDLE;
			}
		}

		/// <summary>
		/// Runs one attempt. A WebException leaves its result in responseStatus and, through
		/// checkHttpsStatus, in the file status, then returns normally so the retry loop can
		/// inspect it. All other exceptions are logged and rethrown.
		/// </summary>
		private void doDownloadByHttps(FileDownloadInfo fileInfo, downloadingDelegate downDelegate)
		{
			Stream stream = null;
			bool clear = false;
			try
			{
				Init(fileInfo);
				if (IsAlreadyDownload(fileInfo))
				{
					// An already-downloaded file reports its full size to the delegate once
					// instead of being transferred.
					if (downDelegate != null)
					{
						downDelegate(fileInfo.DownloadSize);
					}
				}
				else
				{
					if (IsCancel(fileInfo))
					{
						return;
					}
					// Requests bytes from the resume offset onward, e.g. "bytes=4096-" after 4096
					// saved bytes.
					webRequest.AddRange(fileInfo.DownloadSize);
					webResponse = (HttpWebResponse)webRequest.GetResponse();
					if ((int)fileInfo.DownloadSize != 0)
					{
						FileDownloaderProcess.LastDownloadedBytes = fileInfo.DownloadSize;
						// A 200 instead of 206 Partial Content means the server ignored the range
						// and is sending the whole file. The offset drops to zero, the delegate
						// receives -999, and writeToFile is told to empty the temp file first.
						if (webResponse.StatusCode == HttpStatusCode.OK)
						{
							fileInfo.DownloadSize = 0L;
							if (downDelegate != null)
							{
								downDelegate(-999L);
							}
							clear = true;
						}
					}
					if (IsCancel(fileInfo))
					{
						return;
					}
					stream = webResponse.GetResponseStream();
					if (!IsCancel(fileInfo))
					{
						if (!IsCancel(fileInfo))
						{
							writeToFile(fileInfo, stream, downDelegate, clear);
							IsCancel(fileInfo);
						}
					}
				}
			}
			catch (WebException ex)
			{
				_exceptionMessage = ex.Message;
				if (ex.InnerException != null)
				{
					LogUtil.Logger.Error("doDownloadByHttps InterExcpetion content string:" + ex.InnerException.ToString() + " uri:" + fileInfo.Bean.ServerPath);
					if (ex.InnerException is WebException)
					{
						WebException ex2 = ex.InnerException as WebException;
						if (ex2.Response != null)
						{
							int statusCode = (int)((HttpWebResponse)ex2.Response).StatusCode;
							LogUtil.Logger.Error("doDownloadByHttps InterExcpetion is WebExcpetion, StatusCode is:" + statusCode);
						}
						else
						{
							LogUtil.Logger.Error("doDownloadByHttps InterExcpetion is WebExcpetion, response is null");
						}
					}
					else
					{
						if (ex.InnerException.StackTrace != null)
						{
							LogUtil.Logger.Error("doDownloadByHttps InterExcpetion is not WebExcpetion StackTrace: " + ex.InnerException.StackTrace);
						}
						else
						{
							LogUtil.Logger.Error("doDownloadByHttps InterExcpetion is not WebExcpetion, stack trace is null");
						}
						if (ex.InnerException.Message != null)
						{
							LogUtil.Logger.Error("doDownloadByHttps InterExcpetion is not WebExcpetion message: " + ex.InnerException.Message);
						}
						else
						{
							LogUtil.Logger.Error("doDownloadByHttps InterExcpetion is not WebExcpetion, Message is null");
						}
						if (ex.InnerException.Source != null)
						{
							LogUtil.Logger.Error("doDownloadByHttps InterExcpetion is not WebExcpetion Source: " + ex.InnerException.Source);
						}
						else
						{
							LogUtil.Logger.Error("InterExcpetion is not WebExcpetion, source is null");
						}
					}
				}
				else
				{
					LogUtil.Logger.Error("doDownloadByHttps InterException is null, uri:" + fileInfo.Bean.ServerPath);
				}
				LogUtil.Logger.Error("Debug Log doDownloadByHttps webException message:" + ex.Message);
				// A certificate or secure-channel failure becomes a
				// CertificateValidationException, which GeneralDownloader turns into a
				// ConnectException. A name resolution failure sets responseStatus to -1, which
				// GeneralDownloader records as a DNS error.
				switch (ex.Status)
				{
				case WebExceptionStatus.TrustFailure:
					throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, or a secure channel cannot be established.");
				case WebExceptionStatus.NameResolutionFailure:
					responseStatus = -1;
					break;
				}
				// An HTTP error response replaces responseStatus with its status code before
				// checkHttpsStatus is applied to fileInfo.
				if (ex.Response != null)
				{
					responseStatus = (int)((HttpWebResponse)ex.Response).StatusCode;
					LogUtil.Logger.Error("Debug Log server path: " + fileInfo.Bean.ServerPath + " responseStatus:" + responseStatus);
					checkHttpsStatus(fileInfo);
					ex.Response.Close();
				}
				if (ex.StackTrace != null)
				{
					LogUtil.Logger.Error("Debug Log server path: " + fileInfo.Bean.ServerPath + " webException.StackTrace:" + ex.StackTrace);
				}
				return;
			}
			catch (ProtocolViolationException ex3)
			{
				LogUtil.Logger.Info("Protocol Error: " + ex3.Message);
				throw ex3;
			}
			catch (UriFormatException ex4)
			{
				LogUtil.Logger.Info("URI Format Error: " + ex4.Message);
				throw ex4;
			}
			catch (NotSupportedException ex5)
			{
				LogUtil.Logger.Info("NotSupported Error: " + ex5.Message);
				throw ex5;
			}
			catch (IOException ex6)
			{
				LogUtil.Logger.Info("I/O Error: " + ex6.Message);
				throw ex6;
			}
			catch (Exception ex7)
			{
				LogUtil.Logger.Info("Unexpected Error: " + ex7.Message);
				throw ex7;
			}
			finally
			{
				webResponse?.Close();
				if (stream != null)
				{
					stream.Close();
				}
			}
		}

		/// <summary>
		/// Appends the response body to the temp file starting at DownloadSize.
		/// </summary>
		private void writeToFile(FileDownloadInfo fileInfo, Stream stream, downloadingDelegate downDelegate, bool Clear)
		{
			FileStream fileStream = null;
			// Windows accepts forward slashes, so this still names the same temp file.
			string path = fileInfo.TempFilePath.Replace("\\", "/");
			try
			{
				// Removes the saved progress file and empties the temp file so writing restarts
				// from byte 0; failures in this step are ignored.
				if (Clear)
				{
					try
					{
						File.Delete(path.Replace(".$tmp", ".$tmp.cfg"));
						new StreamWriter(path, false).Close();
					}
					catch
					{
					}
				}
				fileStream = new FileStream(path, FileMode.OpenOrCreate);
				// Writing starts at the saved offset, e.g. 4096 after a resume, so the bytes
				// already on disk are kept.
				fileStream.Seek(fileInfo.DownloadSize, SeekOrigin.Begin);
				if (IsCancel(fileInfo))
				{
					return;
				}
				byte[] buffer = new byte[BlockSize];
				int bytesRead = stream.Read(buffer, 0, BlockSize);
				if (IsCancel(fileInfo))
				{
					return;
				}
				while (bytesRead > 0)
				{
					if (IsCancel(fileInfo))
					{
						return;
					}
					fileStream.Write(buffer, 0, bytesRead);
					// DownloadSize grows only after a chunk is written, so on cancellation it
					// matches the bytes in the file and End saves a valid resume point. The
					// delegate receives each chunk's byte count.
					fileInfo.DownloadSize += bytesRead;
					if (downDelegate != null)
					{
						downDelegate(bytesRead);
					}
					if (IsCancel(fileInfo))
					{
						return;
					}
					bytesRead = stream.Read(buffer, 0, BlockSize);
					if (IsCancel(fileInfo))
					{
						return;
					}
				}
				// Reached only when the body ended without a cancel; the final status code then
				// goes through checkHttpsStatus.
				responseStatus = (int)webResponse.StatusCode;
				checkHttpsStatus(fileInfo);
			}
			catch (Exception ex)
			{
				LogUtil.Logger.Info("Exception while reading from the response stream, e:" + ex.Message);
				throw ex;
			}
			finally
			{
				if (fileStream != null)
				{
					fileStream.Close();
				}
			}
		}
	}
}
