using System;

namespace Telrevex.ConnectionSettings
{
	/// <summary>
	///Class Description:
	/// It allows the creation of a connection object which will hold the connection type,
	/// and the host's ip and port.
	///</summary>
	public class Connection
	{
		public Connection()
		{
		}

		public CONNECTION_TYPE ConnectionType
		{
			get
			{
				return this.connectionType;
			}
			set
			{
				connectionType = value;
			}
		}

		public String HostIP
		{
			get
			{
				return this.hostIP;
			}
			set
			{
				hostIP = value;
			}
		}

		public int HostPort
		{
			get
			{
				return this.hostPort;
			}
			set
			{
				hostPort = value;
			}
		}

		#region Attributes

		private CONNECTION_TYPE connectionType;

		private String hostIP;

		private int hostPort;

		#endregion

	}
}
