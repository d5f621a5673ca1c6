namespace UltraCompareVSExtension
{
    using System;
    using System.Runtime.InteropServices;
    using System.Threading;
    using System.Threading.Tasks;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;
    using UltraCompareVSExtension.Commands;
    using UltraCompareVSExtension.Commands.SolutionExplorerMenu;
    using UltraCompareVSExtension.Dialogs;
    using UltraCompareVSExtension.Source;
    using UltraCompareVSExtension.Utilities;

    /// <summary>
    /// This is the class that implements the package exposed by this assembly.
    /// </summary>
    /// <remarks>
    /// <para>
    /// The minimum requirement for a class to be considered a valid package for Visual Studio
    /// is to implement the IVsPackage interface and register itself with the shell. This package uses
    /// the helper classes defined inside the Managed Package Framework (MPF) to do it: it derives from the
    /// Package class that provides the implementation of the IVsPackage interface and uses the
    /// registration attributes defined in the framework to register itself and its components with the shell. These attributes
    /// tell the pkgdef creation utility what data to put into .pkgdef file.
    /// </para>
    /// <para>
    /// To get loaded into VS, the package must be referred by &lt;Asset Type="Microsoft.VisualStudio.VsPackage" ...&gt; in .vsixmanifest file.
    /// </para>
    /// </remarks>
    [PackageRegistration(UseManagedResourcesOnly = true, AllowsBackgroundLoading = true)]
    [Guid(UltraCompareVSExtensionPackage.PackageGuidString)]
    [ProvideAutoLoad(UIContextGuids80.NoSolution, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideAutoLoad(UIContextGuids80.SolutionExists, PackageAutoLoadFlags.BackgroundLoad)]
    [ProvideMenuResource("Menus.ctmenu", 1)]

    // Register the options page
    [ProvideOptionPage(typeof(UCOptionsPage), "UltraCompare", "Compare Settings", 0, 0, true)]
    public sealed class UltraCompareVSExtensionPackage : AsyncPackage
    {
        /// <summary>
        /// UltraCompareVSExtensionPackage GUID string.
        /// </summary>
        public const string PackageGuidString = "4b9e8cfc-39f1-49a3-befd-1409eef4fbac";

        /// <summary>
        /// The ProvideAutoLoad attributes cover both the no-solution and the solution-open
        /// contexts, so this runs in the background at startup either way.
        /// </summary>
        protected override async Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            // When initialized asynchronously, the current thread may be a background thread at this point.
            // Do any initialization that requires the UI thread after switching to the UI thread.
            await this.JoinableTaskFactory.SwitchToMainThreadAsync(cancellationToken);
            // Each command is registered in turn on the main thread. An exception from one stops
            // every registration after it.
            await LaunchUltraCompareCommand.InitializeAsync(this);

            await OpenCompareSettingsCommand.InitializeAsync(this);

            await ExploreBranchCommand.InitializeAsync(this);

            await CompareToPreviousCommand.InitializeAsync(this);

            await CompareWithUnModifiedCommand.InitializeAsync(this);

            await GitWindowExploreBranchCommand.InitializeAsync(this);

            await GitWindowCompareWithUnModifiedCommand.InitializeAsync(this);

            await SolExCompareToPreviousCommand.InitializeAsync(this);

            await SolExCompareToUnmodified.InitializeAsync(this);

            await SolExCompareSelectedFilesCommand.InitializeAsync(this);
        }
    }

    [Guid("CF6E8AFA-CB3C-48EB-96F2-FCB7048B037E")]
    public class UCOptionsPage : DialogPage
    {
        /// <summary>
        /// A new control is built each time this is read, so the page always shows the current
        /// registry values rather than anything cached in this DialogPage.
        /// </summary>
        protected override System.Windows.Forms.IWin32Window Window
        {
            get
            {
                var page = new UltraCompareOptionsPage
                {
                    optionsPage = this
                };
                // Initialize reads the registry and attaches the save-on-change handlers. It must
                // run exactly once for each control built here.
                page.Initialize();
                return page;
            }
        }

        /// <summary>
        /// Left empty and not calling the base, because the control already stores every change in
        /// the registry. DialogPage's own property storage is never used; this class declares no
        /// properties for it.
        /// </summary>
        public override void SaveSettingsToStorage()
        {
        }
    }
}
