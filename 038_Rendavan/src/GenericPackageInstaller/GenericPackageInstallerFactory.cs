/*
 * Chooses the installer subclass for an update from its package's install type: CMD, Shell or Inf;
 * any other type throws an Exception naming that type.
 */
using System;
using Rendavan.Beans;

namespace Rendavan.GenericPackageInstaller
{
	/// <summary>
	/// Summary description for GenericPackageInstallerFactory.
	/// </summary>
	public class GenericPackageInstallerFactory
	{
		public static GenericPackageInstaller GetInstaller(Update update)
		{
			// A null Package or Install on the update throws before the switch is reached.
			switch (update.Package.Install.Type)
			{
				case Telrevex.XmlPackageProcessor.InstallType.CMD:
					return new CmdInstaller(update);
				case Telrevex.XmlPackageProcessor.InstallType.Shell:
					return new ShellInstaller(update);
				case Telrevex.XmlPackageProcessor.InstallType.Inf:
					return new InfInstaller(update);
				default:
					throw new Exception(String.Format("Intallation {0} type is not supported", update.Package.Install.Type));
			}
		}
	}
}
