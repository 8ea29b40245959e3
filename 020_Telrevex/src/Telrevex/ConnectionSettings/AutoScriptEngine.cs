/*
 * Runs a proxy auto-configuration script through a native function reached via DllImportWrapper
 * and turns its semicolon-separated answer into an ArrayList of ConnectionType entries.
 * RunAutoScript first screens the raw answer with IsThereAnyErrorAutoScript, then passes each
 * segment to InsertToConnectionList. InsertToConnectionList appends to the same static
 * connectionList, which is replaced at the start of every call.
 */
using System;
using System.Collections;
using Telrevex.Util;
using Evritra.VantageService.Utilities;
using Common.telrevex_util;

namespace Telrevex.ConnectionSettings
{
	/// <summary>
	///Class Description:
	/// It allows the evaluation of a script file, returning a string with the available 
	/// connections separated with the ';' char.
	/// The string returned is built in the following way:
	/// Case 1: "DIRECT;PROXY host:port"
	/// Case 2: "PROXY host:port"
	/// Case 3: "DIRECT;"
	/// Case 4: "SOCKS host:port"
	///
	///Class responsibilities:
	///This class allow to execute an auto configuration file which may be defined by the network administrator.
	/// </summary>
	public class AutoScriptEngine
	{
		/// <summary>
		/// Recreated by each RunAutoScript call, so a list returned earlier is not changed by later
		/// calls.
		/// </summary>
		private static ArrayList connectionList;

		/// <summary>
		/// These are whole-string answers from the native call that mark a failure rather than a
		/// connection list.
		/// </summary>
		private const string JSPROXY_LIBRARY_LOAD_ERROR = "JSPROXY_LIBRARY_LOAD_ERROR";
		private const string INITIALIZE_AUTO_PROXY_DLL_ERROR = "INITIALIZE_AUTO_PROXY_DLL_ERROR";
		private const string DEINITIALIZE_AUTO_PROXY_DLL_ERROR = "DEINITIALIZE_AUTO_PROXY_DLL_ERROR";
		private const string INTERNET_PROXY_INFO_ERROR = "INTERNET_PROXY_INFO_ERROR";

		public static ArrayList RunAutoScript(string serverUrl, string serverHost, string pacFile)
		{
			connectionList = new ArrayList();
			string autoScriptReturnValue = null;
            char[] separator = ";".ToCharArray();

		    // If the native function pointer is null, the buffer stays empty and the answer is an
		    // empty string, which parses to an empty list rather than a direct connection.
		    try {
		        System.Text.StringBuilder buffer = new System.Text.StringBuilder(256);
		        if (DllImportWrapper.GetURLProxyFunc != null) {
		            DllImportWrapper.GetURLProxyFunc(serverUrl, serverHost, pacFile, buffer);
		        }
		        autoScriptReturnValue = buffer.ToString();
		    } catch (Exception e) {
		        LogUtil.Logger.Error("An error ocurred while executing the autoconfiguration script, e:"+e.Message);
		    }

		    // The answer is null only when an exception was caught above; then a single direct
		    // connection is returned as the fallback.
		    if (autoScriptReturnValue == null)
			{
				connectionList.Add(ConnectionType.DirectConnection());
				LogUtil.Logger.Info("Autoconfiguration script returned a NULL");
			}
			else if(!AutoScriptEngine.IsThereAnyErrorAutoScript(autoScriptReturnValue))
			{
				LogUtil.Logger.Info("Autoconfiguration script returned: "+autoScriptReturnValue);
				// Example: "DIRECT;PROXY host:8080" splits into "DIRECT" and "PROXY host:8080"; a
				// trailing ';' yields an empty segment that InsertToConnectionList ignores.
				string []values = autoScriptReturnValue.Split(separator);

				foreach(string auxValue in values)		
				{
					AutoScriptEngine.InsertToConnectionList(auxValue);
				}
			}
			else
			{
				// A recognised error code aborts with AutoScriptEvaluationException instead of
				// returning a list.
				throw new AutoScriptEvaluationException("Error executing autoconfiguration script file");
			}
			return connectionList;
		}

		private static bool IsThereAnyErrorAutoScript(string configurationString)
		{
			// The match is exact and case-sensitive on the whole answer; an answer that merely
			// contains a code falls to default and is treated as a connection list.
			switch (configurationString)
			{
				case AutoScriptEngine.JSPROXY_LIBRARY_LOAD_ERROR:
				{
					LogUtil.Logger.Error("Auto-Script-Engine returned: JSPROXY_LIBRARY_LOAD_ERROR");
					return true;
				}
				case AutoScriptEngine.INITIALIZE_AUTO_PROXY_DLL_ERROR:
				{
					LogUtil.Logger.Error("Auto-Script-Engine returned: INITIALIZE_AUTO_PROXY_DLL_ERROR");
					return true;
				}
				case AutoScriptEngine.DEINITIALIZE_AUTO_PROXY_DLL_ERROR:
				{
					LogUtil.Logger.Error("Auto-Script-Engine returned: DEINITIALIZE_AUTO_PROXY_DLL_ERROR");
					return true;
				}
				case AutoScriptEngine.INTERNET_PROXY_INFO_ERROR:
				{
					LogUtil.Logger.Error("Auto-Script-Engine returned: INTERNET_PROXY_INFO_ERROR");
					return true;
				}
				default:
				{
					return false;
				}
			}
		}

		/// <summary>
		/// Segments are tested in the order DIRECT, PROXY, SOCKS, so a segment containing DIRECT is
		/// always a direct connection, and a segment matching none adds nothing.
		/// </summary>
		private static void InsertToConnectionList(string connection)
		{
			connection = connection.Trim();
			if(connection.IndexOf("DIRECT")>=0)
			{
				connectionList.Add( ConnectionType.DirectConnection() );
			}
			else
				if(connection.IndexOf("PROXY")>=0)
				{
					// Passes everything from the first space on, so "PROXY host:8080" hands "
					// host:8080", with its leading space, to ProxyConnection.
					connectionList.Add(ConnectionType.ProxyConnection(connection.Substring(connection.IndexOf(" "))));
				}
				else
					if(connection.IndexOf("SOCKS")>=0)
					{
						connectionList.Add(ConnectionType.SocksConnection(connection.Substring(connection.IndexOf(" "))));
					}
		}
	}
}
