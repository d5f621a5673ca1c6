using EnvDTE;
using EnvDTE80;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.IO;
using UltraCompareVSExtension.Utilities;

namespace UltraCompareVSExtension.Source
{
    /// <summary>
    /// Builds argument strings for the compare executable. Members that read DTE or IVsSolution
    /// must run on the UI thread, and each checks this first.
    /// </summary>
    class CommandLineGenerator
    {
        /// <summary>
        /// Gets absolute path to currently open document in Visual Studio
        /// </summary>
        /// <returns>The file path</returns>
        public static string GetSourceFilePath()
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetSourceFilePath");
            // Stays empty when DTE is unavailable or no document is active, which yields an empty
            // quoted argument.
            var sourcePath = "";
            DTE dte = Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(
                typeof(DTE)) as DTE;
            if (dte != null)
            {
                EnvDTE.Document activeDocument = dte.ActiveDocument;
                if (activeDocument != null)
                {
                    sourcePath = activeDocument.FullName;
                }
            }

            return sourcePath;
        }

        /// <summary>
        /// Gets the local repository path for the loaded solution.
        /// </summary>
        /// <returns>The local repository path.</returns>
        private static string GetPathToLocalRepo()
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetPathToLocalRepo");
            IVsSolution solService = Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(SVsSolution)) as IVsSolution;
            if (solService == null)
            {
                return string.Empty;
            }
            // Only the solution directory is used. Any failure returns empty without searching for
            // a repository.
            if (solService.GetSolutionInfo(out string solutionDirectory, out string solPath, out string options) != VSConstants.S_OK)
            {
                return string.Empty;
            }

            // May return null when no ".git" directory is found. String concatenation in callers
            // turns that into an empty quoted argument.
            return FindGitDirectory(solutionDirectory);
        }

        /// <summary>
        /// Find .Git directory.
        /// </summary>
        /// <param name="directory"></param>
        /// <returns></returns>
        internal static string FindGitDirectory(string directory)
        {
            // Walks up one level per pass and stops at the root, where GetDirectoryName returns
            // null. From "C:\a\b" it checks C:\a\b\.git, C:\a\.git, then C:\.git.
            while (!string.IsNullOrEmpty(directory))
            {
                var gitDir = Path.Combine(directory, ".git");

                // Only a directory named ".git" matches. The value returned is the folder
                // containing it, not the ".git" folder itself.
                if (Directory.Exists(gitDir))
                {
                    // Found it!
                    return Path.GetDirectoryName(gitDir);
                }
                directory = Path.GetDirectoryName(directory);
            }

            return null;
        }

        /// <summary>
        /// Gets the compare previous menu command.
        /// </summary>
        /// <returns>The compare previous command.</returns>
        internal static string CompareWithPreviousCommand()
        {
            // Layout is options, mode switch, then the quoted file. With blank lines and case
            // ignored this gives: -isi -B -i -gitcp "file".
            return GetOptionsString() + " -gitcp" + " \"" + GetSourceFilePath() + "\"";
        }

        /// <summary>
        /// Gets the compare to unmodified menu command.
        /// </summary>
        /// <returns>The compare to unmodified command.</returns>
        internal static string CompareWithUnmodifiedCommand()
        {
            return GetOptionsString() + " -gitcu" + " \"" + GetSourceFilePath() + "\"";
        }

        /// <summary>
        /// Returns the options string based on the settings within UC options page.
        /// </summary>
        /// <returns>The settings.</returns>
        private static string GetOptionsString()
        {
            // "-isi " always comes first, and its trailing space is what separates it from "-B".
            // Every later flag brings its own leading space. The order of flags is fixed.
            var retVal = "-isi ";

            if (RegistryHelper.get_Ignore_Blank_Lines_Setting())
            {
                retVal = retVal + "-B";
            }
            if (RegistryHelper.get_Ignore_spaces_Setting())
            {
                retVal = retVal + " -bs";
            }
            if (RegistryHelper.get_Ignore_Tabs_Setting())
            {
                retVal = retVal + " -bt";
            }
            if (RegistryHelper.get_Ignore_Line_Terminator_Setting())
            {
                retVal = retVal + " -lt";
            }
            if (RegistryHelper.get_Ignore_Case_Setting())
            {
                retVal = retVal + " -i";
            }

            return retVal;
        }

        /// <summary>
        /// Gets the explore branch command.
        /// </summary>
        /// <returns>The explore branch command.</returns>
        internal static string ExploreBranchCommand()
        {
            return GetOptionsString() + " -gitor" + " \"" + GetPathToLocalRepo() + "\"";
        }


        /// <summary>
        /// Gets the compare to unmodified menu command.
        /// </summary>
        /// <returns>The compare to unmodified command.</returns>
        internal static string GitCompareWithUnmodifiedCommand()
        {
            return GetOptionsString() + " -gitcu" + " \"" + GetGitChangesSourceFilePath() + "\"";
        }

        /// <summary>
        /// Gets the absolue path to currently Git file in Visual Studio
        /// </summary>
        /// <returns>The file path.</returns>
        public static string GetGitChangesSourceFilePath()
        {
            ThreadHelper.ThrowIfNotOnUIThread("GetGitChangesSourceFilePath");
            return "";
        }

        /// <summary>
        /// Gets the Git explore branch command.
        /// </summary>
        /// <returns>The explore branch command.</returns>
        internal static string GitExploreBranchCommand()
        {
            var commandLine = GetOptionsString();
            commandLine += " -gitor";
            // The repository path and branch sit inside one pair of quotes, so the branch text is
            // appended directly to the path.
            commandLine = commandLine + " \"" + GetPathToLocalRepo() + GetSelectedBranch() + "\"";
            return commandLine;
        }

        /// <summary>
        /// Gets the selected branch in solution explorer.
        /// </summary>
        /// <returns>The selected branch.</returns>
        private static string GetSelectedBranch()
        {
            return "";
        }

        /// <summary>
        /// Solution Explorer, selected item compare to previous command.
        /// </summary>
        /// <returns>The explore branch command.</returns>
        internal static string SolExCompareToPreviousCommand()
        {
            ThreadHelper.ThrowIfNotOnUIThread("SolExCompareToPreviousCommand");
            var commandLine = GetOptionsString();
            commandLine = commandLine + " -gitcp ";

            // The cast to Array yields null for a non-array selection. The loop is then skipped
            // and only the options and "-gitcp " are returned.
            var selectedItems = ((DTE2)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(DTE))).ToolWindows.SolutionExplorer.SelectedItems as Array;

            if (selectedItems != null)
            {
                foreach (UIHierarchyItem selItem in selectedItems)
                {
                    var projItem = selItem.Object as ProjectItem;
                    try
                    {
                        // The null-conditionals turn a missing "FullPath" value into an empty
                        // quoted string.
                        string path = projItem.Properties.Item("FullPath")?.Value?.ToString();
                        // Paths are appended with no separator between them, so the callers'
                        // single-selection enable rule keeps this to one argument.
                        commandLine = commandLine + "\"" + path + "\"";
                    }
                    catch{ throw; }
                }
            }
            return commandLine;
        }

        /// <summary>
        /// Solution Explorer, selected item compare to unmodified
        /// </summary>
        /// <returns></returns>
        internal static string SolExCompareWithUnmodifiedCommand()
        {
            ThreadHelper.ThrowIfNotOnUIThread("SolExCompareWithUnmodifiedCommand");
            var commandLine = GetOptionsString();
            commandLine = commandLine + " -gitcu" + " ";
            // Uses the same selection lookup as the compare-to-previous builder, and its result is
            // only used when exactly one file is selected.
            var selectedItems = ((DTE2)Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(DTE))).ToolWindows.SolutionExplorer.SelectedItems as Array;

            if (selectedItems != null)
            {
                foreach (UIHierarchyItem selItem in selectedItems)
                {
                    var projItem = selItem.Object as ProjectItem;
                    try
                    {
                        string path = projItem.Properties.Item("FullPath")?.Value?.ToString();
                        commandLine = commandLine + "\"" + path + "\"";
                    }
                    catch (System.Exception) { throw; }
                }
            }
            return commandLine;
        }

        /// <summary>
        /// Solution Explorer, selected item compare selected
        /// </summary>
        /// <returns></returns>
        internal static string CompareSelectedFilesCommand()
        {
            ThreadHelper.ThrowIfNotOnUIThread("CompareSelectedFilesCommand");
            var commandLine = GetOptionsString();

            var selectedItems =((DTE2) Microsoft.VisualStudio.Shell.ServiceProvider.GlobalProvider.GetService(typeof(DTE))).ToolWindows.SolutionExplorer.SelectedItems as Array;
            // Exactly two items select " -t ". Any other count selects " -3 ", and the menu
            // enables this only for 2 or 3 items.
            commandLine = commandLine + (selectedItems.Length == 2 ? " -t " :  " -3 ");
            if (selectedItems != null)
            {
                foreach (UIHierarchyItem selItem in selectedItems)
                {
                    var projItem = selItem.Object as ProjectItem;
                    string path = projItem.Properties.Item("FullPath").Value.ToString();
                    commandLine = commandLine + "\"" + path + "\"";
                    // The trailing space separates the quoted paths, leaving one extra space at
                    // the end, for example: -t "a" "b" .
                    commandLine = commandLine + " ";
                }
            }
            return commandLine;
        }
    }
}
