namespace NormeVik.Core.Modules.Util
{
	/// <summary>
	/// Launch settings passed to a module run. Being a struct, it is copied on assignment, so
	/// changing a copy leaves the original unchanged.
	/// </summary>
	public struct Arguments
	{
		/// <summary>
		/// Will SignalSample be collected by NexT Engine - "true" if SignalSample should be collected.
		/// </summary>
		public string DataCollection { get; set; }

		/// <summary>
		/// Application Name passed by Superior e.g. NormeVik
		/// </summary>
		public string AppName { get; set; }

		/// <summary>
		/// Application Version 
		/// </summary>
		public string AppVersion { get; set; }

		/// <summary>
		/// Application Key.
		/// </summary>
		public string AppKey { get; set; }

		/// <summary>
		/// The Module Name.
		/// </summary>
		public string ModuleName { get; set; }

		/// <summary>
		/// Data Directory that will contain the NexT Engine xml data files concerning the ContractName.
		/// </summary>
		public string Resource { get; set; }

		/// <summary>
		/// Diagnostic ID
		/// </summary>
		public string DiagnosticId { get; set; }

		/// <summary>
		/// Spectrum short name 
		/// </summary>
		public string ShortName { get; set; }
	}
}
