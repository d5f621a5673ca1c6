namespace UltraCompareVSExtension.Utilities
{
    using System.IO;
    using Microsoft.VisualStudio;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// Generic Utilities
    /// </summary>
    internal class GenericUtils
    {
        /// <summary>
        /// Gets the value indicating whether a solution is Git-controlled.
        /// </summary>
        /// <returns>True if the solution is Git-controlled; otherwise, false.</returns>
        public static bool IsSolutionGitControlled()
        {
            ThreadHelper.ThrowIfNotOnUIThread("IsSolutionGitControlled");

            // This is null when there is no Visual Studio shell providing services.
            var solution = ServiceProvider.GlobalProvider.GetService(typeof(SVsSolution)) as IVsSolution;

            if (solution == null)
            {
                // In a command line, not running within Visual Studio devenv.exe process
                return false;
            }

            // Only the solution directory is used; the solution file and options file outputs are
            // discarded.
            var error = solution.GetSolutionInfo(out string solutionDirectory, out string _, out string _);
            if (error != VSConstants.S_OK)
            {
                return false;
            }

            if (string.IsNullOrEmpty(solutionDirectory))
            {
                return false;
            }

            return !string.IsNullOrEmpty(FindGitDirectory(solutionDirectory));
        }

        /// <summary>
        /// Finds the git directory.
        /// </summary>
        /// <param name="directory">The directory name.</param>
        /// <returns>Directory name if done; otherwise, null.</returns>
        internal static string FindGitDirectory(string directory)
        {
            // The search walks up through the parent folders. For "C:\src\app" it checks
            // C:\src\app\.git, then C:\src\.git, then C:\.git. It stops when GetDirectoryName
            // returns null at the root. A .git that is a file rather than a folder is not found.
            while (!string.IsNullOrEmpty(directory))
            {
                string candidate = Path.Combine(directory, ".git");

                if (Directory.Exists(candidate))
                {
                    return candidate;
                }

                directory = Path.GetDirectoryName(directory);
            }

            return null;
        }

        internal static int GetSelectedFilesCount()
        {
            var dte = ServiceProvider.GlobalProvider.GetService(typeof(SDTE)) as EnvDTE80.DTE2;

            return dte.SelectedItems.Count;
        }

        internal static bool IsUCInstalled()
        {
            // Installed means a non-empty Path under the App Paths key for uc.exe; the UCPath
            // setting is ignored.
            return RegistryHelper.GetUCInstallPath() != string.Empty;
        }

        internal static bool IsUEInstalled()
        {
            return RegistryHelper.GetUEInstallPath() != string.Empty;
        }
    }
}
