namespace UltraCompareVSExtension
{
    using System;
    using System.ComponentModel.Design;
    using System.Diagnostics;
    using System.Globalization;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using UltraCompareVSExtension.Utilities;

    /// <summary>
    /// Command handler
    /// </summary>
    internal sealed class LaunchUltraCompareCommand
    {
        /// <summary>
        /// Command ID.
        /// </summary>
        public const int CommandId = 0x0100;

        /// <summary>
        /// Command menu group (command set GUID).
        /// </summary>
        private static readonly Guid CommandSet = new Guid("32c7a333-7055-464d-88d9-b1c13989f8e0");

        /// <summary>
        /// The package owned by this instance.
        /// </summary>
        private readonly AsyncPackage package;

        /// <summary>
        /// Initializes a new instance of the <see cref="LaunchUltraCompareCommand"/> class.
        /// Adds our command handlers for menu (commands must exist in the command table file).
        /// </summary>
        /// <param name="package">Owner package, not null.</param>
        /// <param name="commandService">Command service to add command to, not null.</param>
        private LaunchUltraCompareCommand(AsyncPackage package, OleMenuCommandService commandService)
        {
            this.package = package ?? throw new ArgumentNullException(nameof(package));
            commandService = commandService ?? throw new ArgumentNullException(nameof(commandService));

            var menuCommandID = new CommandID(CommandSet, CommandId);
            var menuItem = new OleMenuCommand(this.Execute, menuCommandID)
            {
                Enabled = GenericUtils.IsUCInstalled(),
            };

            menuItem.BeforeQueryStatus += OnBeforeQueryStatus;

            commandService.AddCommand(menuItem);
        }

        /// <summary>
        /// Runs each time the shell asks for the command's state, so installing UltraCompare while
        /// Visual Studio is running enables the command without a restart.
        /// </summary>
        private static void OnBeforeQueryStatus(object sender, EventArgs e)
        {
            var myCommand = (OleMenuCommand)sender;
            // Only the App Paths registration counts here. A path entered on the options page
            // alone does not enable the command.
            myCommand.Enabled = GenericUtils.IsUCInstalled();
        }

        /// <summary>
        /// Gets the instance of the command.
        /// </summary>
        public static LaunchUltraCompareCommand Instance
        {
            get;
            private set;
        }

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
        public static async System.Threading.Tasks.Task InitializeAsync(AsyncPackage package)
        {
            // Switch to the main thread - the call to AddCommand in LaunchUltraCompareCommand's constructor requires
            // the UI thread.
            await ThreadHelper.JoinableTaskFactory.SwitchToMainThreadAsync(package.DisposalToken);

            // The 'as' cast gives null for any other service type; the constructor then throws
            // ArgumentNullException.
            OleMenuCommandService commandService = await package.GetServiceAsync((typeof(IMenuCommandService))) as OleMenuCommandService;

            Instance = new LaunchUltraCompareCommand(package, commandService);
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
            ThreadHelper.ThrowIfNotOnUIThread("Execute");

            string strUCPath = RegistryHelper.get_UC_Installation_Path();

            string ucPath = strUCPath.Contains(@"uc.exe") ? strUCPath : strUCPath + @"uc.exe";

            // The raw setting is tested, not ucPath. For an empty setting ucPath is just "uc.exe",
            // which is never started.
            if (string.IsNullOrEmpty(strUCPath))
            {
                string message = string.Format(CultureInfo.CurrentCulture, "UltraCompare is Not Installed on this System", this.GetType().FullName);
                string title = "!! Warning !!";

                VsShellUtilities.ShowMessageBox(
                    this.package,
                    message,
                    title,
                    OLEMSGICON.OLEMSGICON_WARNING,
                    OLEMSGBUTTON.OLEMSGBUTTON_OK,
                    OLEMSGDEFBUTTON.OLEMSGDEFBUTTON_FIRST);

                return;
            }

            // UltraCompare is started with no arguments, so it opens without any files loaded.
            var startInfo = new ProcessStartInfo
            {
                FileName = ucPath,
                UseShellExecute = true,
            };

            var process = new Process
            {
                StartInfo = startInfo,
            };

            // If the file is missing or cannot be started, Process.Start throws and the exception
            // reaches the shell unchanged.
            try
            {
                process.Start();
            }
            catch
            {
                throw;
            }
        }
    }
}
