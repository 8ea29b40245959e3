/*
 * Copies the properties of a shell link into plain public fields in one pass. The constructor is
 * handed an IShellLink for the link at path and reads the arguments, description, icon location,
 * target, working directory and show command, each string through a 1024-character buffer. Only
 * the values are kept, not the link object, so the fields do not follow later changes to the link.
 */
using AppSelWindow.Model;
using System.IO;
using System.Runtime.InteropServices.ComTypes;
using System.Text;

namespace AppSelWindow.Utils
{
    /// <summary>
    /// The numbers are the Win32 show-command values that GetShowCmd returns, so the constructor
    /// can cast them directly.
    /// </summary>
    public enum ShortcutWindowState
    {
        Normal = 1,
        Maximized = 3
    }

    public class ShortcutInfo
    {
        internal ShortcutInfo(string path, IShellLink native)
        {
            Path = path;

            /* ARGUMENTS */

            StringBuilder argumentsBuilder = new StringBuilder(1024);
            // Passing the builder's capacity as the buffer size caps each value at 1024
            // characters; longer values come back cut short.
            native.GetArguments(argumentsBuilder, argumentsBuilder.Capacity);

            Arguments = argumentsBuilder.ToString();

            /* DESCRIPTION */

            StringBuilder descriptionBuilder = new StringBuilder(1024);
            native.GetDescription(descriptionBuilder, descriptionBuilder.Capacity);

            Description = descriptionBuilder.ToString();

            /* ICONPATH */

            StringBuilder iconPathBuilder = new StringBuilder(1024);
            // IconIndex is filled through the out parameter in the same call that fills the icon
            // path.
            native.GetIconLocation(iconPathBuilder, iconPathBuilder.Capacity, out IconIndex);

            IconPath = iconPathBuilder.ToString();

            /* TARSGETPATH */

            StringBuilder targetPathBuilder = new StringBuilder(1024);
            // The null find-data pointer and zero flags ask only for the target path string.
            native.GetPath(targetPathBuilder, targetPathBuilder.Capacity, System.IntPtr.Zero, 0);

            TargetPath = targetPathBuilder.ToString();

            /* WORKINGDIRECTORY */

            StringBuilder workingDirectoryBuilder = new StringBuilder(1024);
            native.GetWorkingDirectory(workingDirectoryBuilder, workingDirectoryBuilder.Capacity);

            WorkingDirectory = workingDirectoryBuilder.ToString();

            /* WINDOWSTATE */

            uint windowStyle = 0;
            native.GetShowCmd(out windowStyle);

            // The raw value is cast without a check, so a show command other than 1 or 3 (for
            // example 7) becomes an unnamed ShortcutWindowState value.
            WindowState = (ShortcutWindowState)(int)windowStyle;
        }
        //
        // Public Fields
        //
        public string Path;

        public string Arguments;

        public string Description;

        public string TargetPath;

        public string WorkingDirectory;

        public string IconPath;

        public int IconIndex;

        public ShortcutWindowState WindowState;
    }

}
