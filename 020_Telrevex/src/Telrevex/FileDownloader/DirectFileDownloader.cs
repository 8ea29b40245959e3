using System;
using System.Net;
using System.Text;
using System.Collections;
using System.IO;

using Evritra.VantageService.Utilities;
using Telrevex.ConnectionSettings;
using Telrevex.Util;

namespace Telrevex.FileDownloader
{
	/// <summary>
	/// This class implements the IFileDownloader interface, the purpouse is to do the file downloading
	/// using the classes provided by .net (System.Net.HttpWebRequest, System.Net.HttpWebResponse)
	/// </summary>
	public class DirectFileDownloader : DownloadReporter, IFileDownloader
	{
		//requests http methods
		private const string HEAD_METHOD = "HEAD"; 

		//request headers
		private const string ACCEPT = "Accept";
		private const string CONTENT_TYPE = "Content-Type";
		private const string CONTENT_LENGTH = "Content-Length";
		private const string USER_AGENT = "User-Agent";

		//tells if the downloader has to write the response stream
		//onto the file in case of a non exception response (probably an error stream)
		private bool writeErrorStream = true;

		private int blockSize = 4096; //initial block size
		
		private bool allowAutoRedirect = true;
		private	int responseStatus;
		private int maxRedirects = 6;
		private long totalBytes;
		private long downloadedBytes;
		
		private bool cancel;
		
		private ConnectionSettingsBean connectionBean;
		private FileToDownloadBean fileBean;
		private string request;
		private string method;
		
		private HttpWebRequest webRequest;
		private HttpWebResponse webResponse;
		
		private Hashtable requestHeaders;
		private string[] certificates;
		
		/// <summary>
		/// Default class constructor
		/// </summary>
		public DirectFileDownloader(){	}

		/// <summary>
		/// This method performs the file transfer.<br/>
		/// This is a blocking method, it returns when the download finishes or is canceled.
		/// </summary>
		/// <returns>void</returns>
		public void StartDownload()
		{
			FileStream fstream = null;
            try {
				// Both paths are checked before any network work, so a bean with a missing path
				// fails before a request is created. The message names the other path, or is blank
				// when the bean itself is null.
				if (fileBean == null || fileBean.ServerPath == null) {
					LogUtil.Logger.Info("The FileToDownloadBean instance is null or does not contains a Server Path");
					string serverPath = string.Empty;
					if(fileBean != null && fileBean.LocalPath != null){
						serverPath = fileBean.LocalPath;
					}
		   			throw new System.NullReferenceException("No server path specified for: "+serverPath);
				}

                if (fileBean.LocalPath == null)
                {
					LogUtil.Logger.Error("No directory set in the target(local) system.");
					string localPath = string.Empty;
					if(fileBean.ServerPath != null){
						localPath = fileBean.ServerPath;
					}
					throw new System.NullReferenceException("No local path specified for: "+localPath);
		   		}

				if(cancel){
					return;
				}

				LogUtil.Logger.Info("Uri to download-> "+fileBean.ServerPath);

				// TotalBytes comes from the bean's declared size, not from the response, so it
				// stays 0 when the bean carries no size.
				TotalBytes = fileBean.Size;

				// The security protocol is set before the request is created, so the HTTPS
				// handshake uses it.
				SecurityProtocolUtil.SetSecurityProtocol();

				// Each cancel check returns early without throwing; the finally block still closes
				// any open response and file.
				if(cancel){
					return;
				}
				
				webRequest = (HttpWebRequest)System.Net.WebRequest.Create(fileBean.ServerPath);

				//creates a proxy using the ConnectionSettingsBean provided
				WebProxy proxy = GetProxy(connectionBean);

				if(cancel){
					return;
				}				
				
				// With no proxy, an empty proxy is assigned so the system default proxy is not
				// used and the connection goes direct.
				if(proxy != null){
					webRequest.Proxy = proxy;
				}
				else
				{
					webRequest.Proxy = System.Net.GlobalProxySelection.GetEmptyWebProxy();
				}

				// Headers are applied before the body is written. If Request is set, a
				// Content-Length header from the table is overwritten by the body's byte count.
				SetRequestHeaders();
				
				if(cancel){
					return;
				}

				webRequest.AllowAutoRedirect  = AllowRedirect;

				if(method != null){
					webRequest.Method = Method;
				}
				
				// Request is sent as UTF-8. ContentLength must be the UTF-8 byte count, not the
				// character count, so a two-byte character such as "é" makes a 5-character body 6
				// bytes long.
				if(Request != null){
					//http/1.1 PUT, POST methods content setting
					try{
						char[] chars = Request.ToCharArray();
						int len = chars.Length;
						int bytescount = Encoding.UTF8.GetByteCount(chars, 0, len); 
						webRequest.ContentLength = bytescount;
						if(cancel){
							return;
						}
						Stream stWebStream = webRequest.GetRequestStream();
						try{
							if(stWebStream != null && stWebStream.CanWrite){
								byte[] byteData = Encoding.UTF8.GetBytes(Request);
								stWebStream.Write(byteData, 0, byteData.Length);
							}
							else
							{
								LogUtil.Logger.Error("Was not possible to write in the stream for the current request.");
								throw new DownloadException("Was not possible to write in the stream for the current request.");
							}
						}
						finally
						{
							if(stWebStream != null)
							{
								stWebStream.Close();
							}
						}
					}
					catch(IOException e)
					{
						LogUtil.Logger.Error("IO Exception seting the request: "+request+", e:"+e.Message);
						throw new DownloadException("An error happened while writing the POST content", e);
					}
					catch(NotSupportedException e)
					{
						LogUtil.Logger.Error("Not supported operation exception, e:"+e.Message);
						throw new DownloadException("Not supported operation exception", e);
					}
					catch(Exception e)
					{
						// A DownloadException or WebException raised inside this block is rethrown
						// as is, so it is not wrapped and a certificate failure reaches the
						// WebException handler below.
						if(e is DownloadException || e is WebException){
							throw e;
						}
						LogUtil.Logger.Error("Unexpected exception setting the request-> "+request+", e:"+e.Message);
						throw new DownloadException("Exception setting the request content");
					}
				}

				LogUtil.Logger.Info("The current download will start in "+DownloadedBytes+" bytes.");
				if(cancel){
					return;
				}
				//requests the content starting at the bytes already downloaded
				webRequest.AddRange(DownloadedBytes);

				//getting the response
				webResponse = (HttpWebResponse) webRequest.GetResponse();
				//a server that ignores the range sends the whole body again
				if(downloadedBytes > 0 && webResponse.StatusCode != HttpStatusCode.PartialContent){
					downloadedBytes = 0;
				}
				if(cancel){
					return;
				}

				//getting the response stream
                Stream rstream = webResponse.GetResponseStream();
				
				if(cancel){
					return;
				}
				//if it is not a HEAD request, writes the response onto the file
				if(webRequest.Method != HEAD_METHOD)
				{
					//prepares the output file					
					string localPath = fileBean.LocalPath.Replace("\\","/");
					LogUtil.Logger.Info("Local path set to: "+localPath);		
					FileInfo fileInfo = new FileInfo(localPath);
					LogUtil.Logger.Info("The folder structure for the current download is: "+fileInfo.Directory);

					if(!fileInfo.Directory.Exists)
					{
						LogUtil.Logger.Info("The directory structure: "+fileInfo.DirectoryName+", does not exist, it will be created");
						if(cancel){
							return;
						}
						Directory.CreateDirectory(fileInfo.DirectoryName);
						LogUtil.Logger.Info("The directory structure: "+fileInfo.DirectoryName+" created successfully");
					}

					// Create truncates, so a fresh download never keeps stale bytes. Resuming
					// opens the file in place and seeks to the byte count, so writes continue
					// after the data already received.
					if (DownloadedBytes == 0 || !File.Exists(localPath))
                    {
                        fstream = new FileStream(localPath, FileMode.Create);
					}
                    else
                    {
                        fstream = new FileStream(localPath, FileMode.OpenOrCreate);
                        fstream.Seek(downloadedBytes, SeekOrigin.Begin);
                    }
				}
				if(cancel){
					return;
				}
				// DownloadFile also adds to downloadedBytes, so a later StartDownload on the same
				// instance resumes from where this one stopped.
				DownloadFile(rstream, fstream);
				if(cancel){
					return;
				}
				//gets the response status code
				responseStatus = (int) webResponse.StatusCode;
				LogUtil.Logger.Info("Download for: "+fileBean.ServerPath+" finished with status code: "+responseStatus);
				if(fstream != null){
					fstream.Close();
				}
				rstream.Close();
				webResponse.Close();
			}
            catch (WebException e)
            {
                LogUtil.Logger.Error("Error for-> "+fileBean.ServerPath+"\n"+e.Message);
				// A TLS or certificate failure is reported as CertificateValidationException
				// rather than as the WebException.
				if(e.Status == WebExceptionStatus.TrustFailure)
				{
					throw new CertificateValidationException("Error at DirectFileDownloader when validating certificates, "+
													"or a secure channel cannot be established.");
				}
				else
				{
					// A response on a WebException means the server answered with an error status.
					// Its status is recorded even when the body is not saved.
					if(e.Response != null)
					{
						responseStatus = (int)((HttpWebResponse) e.Response).StatusCode;
						if(!writeErrorStream){
							e.Response.Close();
						}
					
						//if the connection was fine but the server returned an error code
						if(writeErrorStream){
							Stream rstream = null;
							FileStream fstreamError = null;
							try{
								rstream = e.Response.GetResponseStream();
								// The error body replaces the target file with FileMode.Create, so
								// any partly downloaded data at LocalPath is lost.
								fstreamError = new FileStream(fileBean.LocalPath, FileMode.Create);
								// Cancelling here returns from the catch block, so the
								// WebException is not rethrown and the caller sees a normal
								// return.
								if(cancel){
									return;
								}
								DownloadFile(rstream, fstreamError);
							}
							catch
							{
								// Failing to save the error body is only logged, so the original
								// WebException still propagates below.
								LogUtil.Logger.Info("Can't read/write the error response stream");
							}
							finally
							{
								if(rstream != null)
									rstream.Close();
								if(fstreamError != null)
									fstreamError.Close();
								if(e.Response != null)
									e.Response.Close();
							}
						}	
					}
				}
				// Apart from the cancel and TrustFailure cases, the caller always receives the
				// original WebException.
				throw e;
			}
			catch(ProtocolViolationException e)
			{
			    LogUtil.Logger.Error("Protocol Error: "+e.Message);
                throw e;
            }
			catch(UriFormatException e)
			{
			    LogUtil.Logger.Error("URI Format Error: "+e.Message);
                throw e;
            }
			catch(NotSupportedException e)
			{
                LogUtil.Logger.Error("Unknown Protocol: "+e.Message);
				throw e;
            }
			catch(IOException e)
			{
				LogUtil.Logger.Error("I/O Error: "+e.Message);
				throw e;
            }
            catch (ProxyAuthenticationCanceledException e)
            {
				LogUtil.Logger.Error("The user canceled when autenticating with the proxy.");
                throw e;                
            }
			finally
			{
				// This block runs on every exit, including cancel returns. Closing a stream that
				// is already closed is harmless here.
				if(webResponse != null)
					webResponse.Close();
				if(fstream != null)
                    fstream.Close();
            }                        
		}
		
		/// <summary>
		/// Stops the actual file transfer
		/// </summary>
		/// <returns>void</returns>
		public void CancelDownload()
		{
			// This only sets a flag. Work stops at the next cancel check or the next block read,
			// not immediately.
			cancel = true;
		}

		/// <summary>
		/// Add a new header to the request
		/// </summary>
		/// <param name="header">The header name.</param>
		/// <param name="val">The header value</param>
		/// <returns>void</returns>
		public void AddHeader(string header, string val){
			if(requestHeaders == null){
				requestHeaders = new Hashtable();
			}
			// Hashtable.Add throws ArgumentException if the same header name is added twice. Keys
			// are case-sensitive, so "accept" is not matched by the Accept case in
			// SetRequestHeaders.
			requestHeaders.Add(header, val);
		}

		/// <summary>
		/// Gets the value of the specified request header
		/// </summary>
		/// <param name="header">The header name.</param>
		/// <returns>string</returns>
		public string GetRequestHeader(string header){
			if(requestHeaders != null && header != null){
				return requestHeaders[header] as string;
			}
			return null;
		}

		/// <summary>
		/// Gets the value of the specified response header.
		/// </summary>
		/// <param name="header">The header name.</param>
		/// <returns>string</returns>
		public string GetHeader(string header){
			if(webResponse != null){
				return webResponse.Headers[header];
			}else{
				return null;
			}
		}

		/// <summary>
		/// This property tells if the request follows redirection responses automatically.
		/// </summary>
		public bool AllowRedirect{
			get{
				return allowAutoRedirect;
			}
			set{
				this.allowAutoRedirect = value;
			}
		}

		/// <summary>
		/// Gets the response Http status code from the request.
		/// </summary>
		public int ResponseStatus{
			get{
				return responseStatus;
			}
		}

		/// <summary>
		/// The connectionSettingsBean setter.
		/// </summary>
		public ConnectionSettingsBean connectionSettingsBean{
			set{
				connectionBean = value;
			}
		}

		/// <summary>
		/// The fileToDownloadBean setter.
		/// </summary>
		public FileToDownloadBean fileToDownloadBean{
			set{
				fileBean = value;
			}
		}

		/// <summary>
		/// Property that sets the request to be send to the server.
		/// </summary>
		/// <remarks>This is used with POST http requests</remarks>
		public string Request{
			get{
				return request;
			} 
			set{
				request = value;
			}
		}

		/// <summary>
		/// Method that sets the http method to be used in the request
		/// </summary>
		public string Method{
			get{
				return method;
			}
			set{
				method = value;
			}
		}
		/// <summary>
		/// Gets the total ammount of bytes that are to be downloaded from the server
		/// </summary>
		public long TotalBytes 
		{
			get{
				return totalBytes;
			}
			set{
				totalBytes = value;
			}
		}
		
		/// <summary>
		/// Gets the number of bytes already downloaded from the server
		/// </summary>
		public long DownloadedBytes
		{
			get{
				return downloadedBytes;
			}
		}

		/// <summary>
		/// Prop that holds the string array of certificates(files).
		/// </summary>
		public string[] Certificates{
			get{
				return certificates;
			}
			set{
				certificates = value;
			}
		}

		/// <summary>
		/// Prop that sets the number of redirects in a normal http session (ignored for the moment)
		/// </summary>
		public int MaxRedirects{
			get{
				return maxRedirects;
			}
			set{
				maxRedirects = value;
			}
		}

		/// <summary>
		/// Prop that defines the block size when writing/reading the file from the server
		/// </summary>
		public int BlockSize{
			get{
				return blockSize;
			}
			set{
				blockSize = value;
			}
		}

		/// <summary>
		/// Prop that defines if the response stream(if exists) will be
		/// written to the file system
		/// </summary>
		public bool WriteResponseErrorStream{
			set{
				writeErrorStream = value;
			}
		}

		private void DownloadFile(Stream stream, FileStream fstream)
		{
			try{
				// remainingBytes counts only the bytes of this call, while downloadedBytes keeps
				// the running total. When resuming at 1000, after one 4096-byte block the callback
				// gets 4096 and downloadedBytes is 5096.
				long remainingBytes = 0;
				byte[] buffer = new Byte[BlockSize];
				int bytesRead = stream.Read(buffer, 0, BlockSize);
				// A read of 0 marks the end of the stream. A cancel is seen only between blocks.
				while((bytesRead > 0)&&(!cancel))
				{
					downloadedBytes += bytesRead;
					fstream.Write(buffer, 0, bytesRead);
					remainingBytes += bytesRead;
					ReturnDownloadedSize(remainingBytes);
					bytesRead = stream.Read(buffer, 0, BlockSize);
				}
			} catch(Exception e){
				// The file is closed before rethrowing, so a partial file is left usable for a
				// later resume.
				if (fstream != null) {
						fstream.Close();
				}
				LogUtil.Logger.Error("Exception while reading from the response stream. e:"+e.Message);
				throw e;
			}
		}

		private WebProxy GetProxy(ConnectionSettingsBean connBean)
		{
			WebProxy proxy = null;
			NetworkCredential cred = null;

			// DIRECT returns null, which StartDownload turns into an empty proxy.
			if(connBean.ConnectionType == CONNECTION_TYPE.DIRECT){
				LogUtil.Logger.Info("Connection type set to DIRECT in ConnectionSettingsBean");
				return null; //direct connection, no proxy server.
			}
				
			// SOCK cannot be expressed with WebProxy, so it is rejected.
			if(connBean.ConnectionType == CONNECTION_TYPE.SOCK){ //if the user provides us a socks proxy config
				LogUtil.Logger.Error("Unexpected error, you shouldn't have a Socks proxy configuration when using a DirectFileDownloader instance.");
				throw new ConnectException("Can't use this implementation to connect with a Socks proxy");
			}

			if(connBean.HostAddress != null)
			{
				LogUtil.Logger.Info("The proxy server is-> "+connBean.HostAddress);

				//if there is a hostAddress value
				if(connBean.HostPort != 0){
					LogUtil.Logger.Info("The host port is-> "+connBean.HostPort);
					proxy = new WebProxy(connBean.HostAddress,connBean.HostPort);
				}
				else
				{
					proxy = new WebProxy(connBean.HostAddress);
				}

				if(connBean.NeedsAuthentication)//if the proxy needs authentication
				{
					LogUtil.Logger.Info("The proxy server requires authentication");
					if(connBean.User != null)
					{
						// A missing password is passed as null, so a proxy that requires a
						// password will reject the request.
						if(connBean.Password != null)
						{
							LogUtil.Logger.Info("Password set to connect to the proxy server");
							cred = connBean.NetworkCredential(connBean.User,connBean.Password);
						}
						else
						{
							LogUtil.Logger.Info("No password set to connect to the proxy server");
							cred = connBean.NetworkCredential(connBean.User,null);
						}
						proxy.Credentials = cred;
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
			return proxy;
		}

		private void SetRequestHeaders(){
			if(requestHeaders != null)
			{
				IDictionaryEnumerator enumerator = requestHeaders.GetEnumerator();
				while(enumerator.MoveNext())
				{
					string key = (string) enumerator.Entry.Key;
					string val = (string) enumerator.Entry.Value;

					try
					{
						// Accept, Content-Type, Content-Length and User-Agent are restricted
						// headers in HttpWebRequest. Adding them through Headers throws, so they
						// are set through their properties instead.
						switch(key)
						{
							case ACCEPT:
								webRequest.Accept = val;
								break;
							case CONTENT_TYPE:
								webRequest.ContentType = val;
								break;
							case CONTENT_LENGTH:
								// int.Parse throws on a non-numeric value. The catch below logs
								// that and skips the header.
								webRequest.ContentLength = int.Parse(val);
								break;
							case USER_AGENT:
								webRequest.UserAgent = val;
								break;
							default:
								webRequest.Headers.Add((string)enumerator.Entry.Key, (string)enumerator.Entry.Value);
								break;
						}
					}
					catch(Exception e)
					{
						LogUtil.Logger.Error("An error ocurred while setting the header: "+key+", e:"+e.Message);
					}
				}
			}
		}

		/// <summary>
		/// This method sets the delegate that is called back with the progress of the download,
		/// the number of bytes downloaded so far.
		/// </summary>
		public void SetDownloadDelegate(downloadingDelegate downDelegate){
			progressDel = downDelegate;
		}		
	} //DirectFileDownloader
	
} //namespace
