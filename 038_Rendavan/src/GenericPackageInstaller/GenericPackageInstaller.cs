/*
 * Shared base for package installers: it holds the update being installed, a progress value and
 * the cmd/args pair that subclasses fill and run. It also provides the extract step and the
 * command-line splitter that subclasses call from their InstallUpdate.
 */
using System;
using Microsoft.Win32;
using System.IO;

using Rendavan.Beans;
using Rendavan.Engine;
using Evritra.VantageService.Utilities;

using Telrevex.Util;

namespace Rendavan.GenericPackageInstaller
{
    /// <summary>
    /// Summary description for GenericPackageInstaller.
    /// </summary>
    public abstract class GenericPackageInstaller : IUpdateInstaller
    {
        #region variables
        protected Update update;
        protected int progress;
        protected bool isAdiminstrator;
        protected bool FILE_NOT_FOUND;

        public abstract bool InstallUpdate(ref int iReturnCode);

        /// <summary>
        /// Set by GetCmdArgs in a subclass; args becomes null when the command line has no
        /// arguments after the program.
        /// </summary>
        protected string cmd = "";
        protected string args = "";
        #endregion

        #region constructor
        /// <summary>
        /// Rejects a null update with NullReferenceException; progress starts at 25 and the
        /// administrator flag is read once here.
        /// </summary>
        public GenericPackageInstaller(Update update)
        {
            this.progress = 25;
            if (update == null)
                throw new NullReferenceException("Null parameter passed to Generic Package Installer Constructor");
            this.update = update;
            LogUtil.Logger.Info(String.Format("Update Local Directory: {0}", update.LocalPath));
            this.isAdiminstrator = EnvironmentUtilities.IsAdministrator;
        }
        #endregion

        #region helper functions
        public int Progress
        {
            get { return this.progress; }
            set { this.progress = value; }
        }

        public static bool FileExist(string fileName)
        {
            return File.Exists(fileName);
        }

        /// <summary>
        /// Does nothing for a null or empty command. Otherwise the extractor must exist either as
        /// given or under the update's local folder, and it is run with that folder passed to
        /// ExecuteCommand. Any failure is logged and rethrown, so the caller sees it.
        /// </summary>
        protected void ExtractFiles(String extractCommand)
        {
            progress = 50;
            if (extractCommand == null || extractCommand.Length == 0)
            {
                LogUtil.Logger.Info(String.Format("Extract command {0} do not exist", extractCommand));
                return;
            }

            string cmd, args;
            cmd = args = "";
            try
            {
                GetCmdArgs(extractCommand, ref cmd, ref args);
                if (!FileExist(cmd) && !FileExist(Path.Combine(update.LocalPath, cmd)))
                {
                    LogUtil.Logger.Warn(String.Format("File {0} not found", cmd));
                    throw new FileNotFoundException("File not found");
                }

                WindowsServiceInstaller.ExecuteCommand(update.LocalPath, cmd, args);
               
                LogUtil.Logger.Info(String.Format("{0} Extract command was executed sucessfully in {1} update", extractCommand, update.Title));
            }
            catch (Exception)
            {
                LogUtil.Logger.Error(String.Format("An error ocurred extracting {0} command", extractCommand));
                throw;
            }
        }

        /// <summary>
        /// The extractor's file: the extract command up to and including its first ".exe", or the
        /// whole command when it has none.
        /// </summary>
        protected static string GetExtractorPath(string extractCommand)
        {
            int exeEnd = extractCommand.ToLower().IndexOf(".exe");
            return exeEnd >= 0 ? extractCommand.Substring(0, exeEnd + 4) : extractCommand;
        }

        /// <summary>
        /// retrieve command name and argument list from combined string
        /// </summary>
        /// <param name="cmdLine">The command line for seperating into cmd and args</param>
        /// <param name="cmd">filename</param>
        /// <param name="args">arguments</param>
        
        public static void GetCmdArgs(string cmdLine, ref string cmd, ref string args)
        {
            // Rebuilds the program name from space-separated pieces until it ends with a known
            // program or script extension, so paths containing spaces survive. Example:
            // "C:\Program Files\a\setup.exe /q" gives cmd "C:\Program Files\a\setup.exe" and args
            // " /q", keeping the leading space.
            char[] separator = { ' ' };
            String[] Cmds = cmdLine.Split(separator);
            String tempCmd = "";

            foreach (string part in Cmds)
            {
                tempCmd += part;
                if (tempCmd.ToLower().EndsWith(".exe") ||
                   tempCmd.ToLower().EndsWith(".cmd") ||
                   tempCmd.ToLower().EndsWith(".bat") ||
                   tempCmd.ToLower().EndsWith(".msi") ||
                   tempCmd.ToLower().EndsWith(".msu") ||
                   tempCmd.ToLower().EndsWith("msiexec") ||
                   tempCmd.ToLower().EndsWith("msiexec.exe"))
                {
                    break;
                }
                else
                    tempCmd += " ";
            }

            cmd = tempCmd;

            // When no piece ends with a listed extension, tempCmd holds the whole line plus a
            // trailing space, so args is null and cmd keeps that space; a line holding only the
            // program also gives null args.
            if (tempCmd.Length >= cmdLine.Length)
            {
                args = null;
            }
            else
            {
                args = cmdLine.Substring(tempCmd.Length);
            }
        }

        #endregion
    }
}
