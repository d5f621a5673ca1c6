using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Threading.Tasks;
using UltraCompareVSExtension.Source;
using UltraCompareVSExtension.Utilities;

namespace UltraCompareVSExtension.Commands.SolutionExplorerMenu
{
    /// <summary>
    /// Command handler.
    /// </summary>
    internal sealed class SolExCompareToUnmodified
    {
        /// <summary>
        /// Command ID.
        /// </summary>
        public const int CommandId = 0x1000;

        /// <summary>
        /// Command menu group (command set GUID).
        /// </summary>
        private static readonly Guid CommandSet = new Guid("32c7a333-7055-464d-88d9-b1c13989f8e0");

        /// <summary>
        /// VS Package that provides this command, not null.
        /// </summary>
        private readonly AsyncPackage package;

        /// <summary>
        /// Initializes a new instance of the <see cref="SolExCompareToUnmodified"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file)
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        /// <param name="commandService">Command service to add command to, not null.</param>
        private SolExCompareToUnmodified(AsyncPackage package, OleMenuCommandService commandService)
        {
            this.package = package ?? throw new ArgumentNullException(nameof(package));
            commandService = commandService ?? throw new ArgumentNullException(nameof(commandService));

            // ID 0x1000 shares the package's command set GUID and must match the command table
            // entry for this item.
            var menuCommandID = new CommandID(CommandSet, CommandId);
            var menuItem = new OleMenuCommand(this.Execute, menuCommandID);
            menuItem.Enabled = GenericUtils.IsUCInstalled();
            menuItem.BeforeQueryStatus += OnBeforeQueryStatus;
            commandService.AddCommand(menuItem);
        }

        /// <summary>
        /// On before query status.
        /// </summary>
        /// <param name="sender">Sender.</param>
        /// <param name="e">E.</param>
        private void OnBeforeQueryStatus(object sender, EventArgs e)
        {
            OleMenuCommand ocmd = sender as OleMenuCommand;
            // Without the tool installed the item is disabled before Git state or selection is
            // queried.
            if (!GenericUtils.IsUCInstalled())
            {
                ocmd.Enabled = false;
                return;
            }

            // Requires a Git-controlled solution and exactly one selected file. The generator
            // concatenates all selected paths without separators, so more than one would merge
            // into a single argument.
            ocmd.Enabled = GenericUtils.IsSolutionGitControlled() && GenericUtils.GetSelectedFilesCount() == 1;
        }

        /// <summary>
        /// Gets the instance of the command.
        /// </summary>
        public static SolExCompareToUnmodified Instance { get; private set; }

        /// <summary>
        /// Gets the service provider from the owner package.
        /// </summary>
        private Microsoft.VisualStudio.Shell.IAsyncServiceProvider ServiceProvider
        {
            get
            {
                return this.package;
            }
        }

        /// <summary>
        /// Initializes the singleton instance of the command.
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        public static async Task InitializeAsync(AsyncPackage package)
        {
            // Switch to the main thread - the call to AddCommand in the constructor requires
            // the UI thread.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);

            OleMenuCommandService commandService = await package.GetServiceAsync(typeof(IMenuCommandService)) as OleMenuCommandService;
            SolExCompareToUnmodified.Instance = new SolExCompareToUnmodified(package, commandService);
        }


        /// <summary>
        /// This function is the callback used to execute the command when the menu item is clicked.
        /// See the constructor to see how the menu item is associated with this function using
        /// OleMenuCommandService service and MenuCommand class.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event args.</param>
        private void Execute(object sender, EventArgs e)
        {
            // Reads the current Solution Explorer selection when clicked and produces options,
            // then "-gitcu", then the quoted path.
            var cliString = CommandLineGenerator.SolExCompareWithUnmodifiedCommand();

            string uc_exePath = RegistryHelper.get_UC_Installation_Path();

            // Either the full executable path or its folder is accepted. A folder value needs a
            // trailing separator, since "uc.exe" is appended directly.
            if (!uc_exePath.Contains("uc.exe"))
            {
                uc_exePath = uc_exePath + "uc.exe";
            }

            // Passed as one argument string, so quoting done by the generator is what keeps paths
            // with spaces intact.
            ProcessStartInfo psi = new ProcessStartInfo
            {
                FileName = uc_exePath,
                Arguments = cliString,
                UseShellExecute = true
            };

            Process process = new Process
            {
                StartInfo = psi
            };

            try
            {
                // The call returns once the process starts and does not wait for it. Start
                // failures reach the caller unchanged.
                process.Start();
            }
            catch
            {
                throw;
            }
        }
    }
}
