// A plain stand-in for Visual Studio's Microsoft.VisualStudio.Shell (the real one needs Windows):
// only the types and members that the extension calls, doing what the host program needs of them.
namespace Microsoft.VisualStudio.Shell
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Design;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows.Forms;
    using Microsoft.VisualStudio.Shell.Interop;
    using Microsoft.VisualStudio.Threading;

    /// <summary>
    /// Gets a service asynchronously.
    /// </summary>
    public interface IAsyncServiceProvider
    {
        /// <summary>
        /// Gets the service of the given type.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        /// <returns>The service, or null.</returns>
        Task<object> GetServiceAsync(Type serviceType);
    }

    /// <summary>
    /// The progress of a package's initialization.
    /// </summary>
    public class ServiceProgressData
    {
    }

    /// <summary>
    /// The services of the IDE, the same for every package.
    /// </summary>
    public class ServiceProvider : IServiceProvider
    {
        private readonly IDictionary<Type, object> services;

        /// <summary>
        /// Initializes a new instance of the <see cref="ServiceProvider"/> class.
        /// </summary>
        /// <param name="services">The services by type.</param>
        internal ServiceProvider(IDictionary<Type, object> services)
        {
            this.services = services;
        }

        /// <summary>
        /// Gets the IDE's services.
        /// </summary>
        public static ServiceProvider GlobalProvider { get; internal set; }

        /// <summary>
        /// Gets the service of the given type.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        /// <returns>The service, or null.</returns>
        public object GetService(Type serviceType)
        {
            return this.services.TryGetValue(serviceType, out var service) ? service : null;
        }
    }

    /// <summary>
    /// The IDE's main (UI) thread.
    /// </summary>
    public static class ThreadHelper
    {
        /// <summary>
        /// Gets the context of the IDE's main thread.
        /// </summary>
        public static JoinableTaskContext JoinableTaskContext { get; internal set; }

        /// <summary>
        /// Gets the factory that starts tasks on the IDE's main thread.
        /// </summary>
        public static JoinableTaskFactory JoinableTaskFactory => JoinableTaskContext.Factory;

        /// <summary>
        /// Throws when called from any thread but the main thread.
        /// </summary>
        /// <param name="callerMemberName">The caller, for the message.</param>
        public static void ThrowIfNotOnUIThread([CallerMemberName] string callerMemberName = "")
        {
            if (!JoinableTaskContext.IsOnMainThread)
            {
                throw new InvalidOperationException(callerMemberName + " must be called on the UI thread.");
            }
        }
    }

    /// <summary>
    /// A package: its services, its menu commands and its options pages.
    /// </summary>
    public abstract class Package : IServiceProvider
    {
        private readonly OleMenuCommandService commandService;

        /// <summary>
        /// Initializes a new instance of the <see cref="Package"/> class.
        /// </summary>
        protected Package()
        {
            this.commandService = new OleMenuCommandService(this);
        }

        /// <summary>
        /// Shows the options page of the given type in a window of its own.
        /// </summary>
        /// <param name="optionsPageType">The options page type.</param>
        public void ShowOptionPage(Type optionsPageType)
        {
            // Unlike Visual Studio, which opens Tools > Options at the registered page, this stub
            // shows the page alone in a modal form.
            var page = (DialogPage)Activator.CreateInstance(optionsPageType);
            using (var form = new Form { Text = "Options", Width = 480, Height = 320 })
            {
                var window = (Control)page.GetWindow();
                window.Dock = DockStyle.Fill;
                form.Controls.Add(window);
                form.ShowDialog();
            }

            // In this stub the save runs however the form was closed.
            page.SaveSettingsToStorage();
        }

        /// <summary>
        /// Gets the package's command service or else the IDE's service of the given type.
        /// </summary>
        /// <param name="serviceType">The service type.</param>
        /// <returns>The service, or null.</returns>
        public object GetService(Type serviceType)
        {
            return serviceType == typeof(IMenuCommandService) ? this.commandService : ServiceProvider.GlobalProvider?.GetService(serviceType);
        }
    }

    /// <summary>
    /// A package that is initialized asynchronously.
    /// </summary>
    public abstract class AsyncPackage : Package, IAsyncServiceProvider
    {
        /// <summary>
        /// Gets the token that is cancelled when the package is disposed.
        /// </summary>
        public CancellationToken DisposalToken => CancellationToken.None;

        /// <summary>
        /// Gets the factory that starts tasks on the IDE's main thread.
        /// </summary>
        public JoinableTaskFactory JoinableTaskFactory => ThreadHelper.JoinableTaskFactory;

        /// <inheritdoc/>
        public Task<object> GetServiceAsync(Type serviceType)
        {
            return Task.FromResult(this.GetService(serviceType));
        }

        /// <summary>
        /// Initializes the package as the IDE does when it loads it.
        /// </summary>
        /// <returns>The initialization.</returns>
        internal Task LoadAsync()
        {
            return this.InitializeAsync(this.DisposalToken, new Progress<ServiceProgressData>());
        }

        /// <summary>
        /// Initializes the package.
        /// </summary>
        /// <param name="cancellationToken">Cancelled when the IDE shuts down.</param>
        /// <param name="progress">The progress to report.</param>
        /// <returns>The initialization.</returns>
        protected virtual Task InitializeAsync(CancellationToken cancellationToken, IProgress<ServiceProgressData> progress)
        {
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// An options page.
    /// </summary>
    public class DialogPage : Component
    {
        /// <summary>
        /// Gets the window that the options dialog shows.
        /// </summary>
        protected virtual IWin32Window Window => null;

        /// <summary>
        /// Stores the page's settings; called when the options dialog closes.
        /// </summary>
        public virtual void SaveSettingsToStorage()
        {
        }

        /// <summary>
        /// Gets the window that the options dialog shows.
        /// </summary>
        /// <returns>The window.</returns>
        internal IWin32Window GetWindow() => this.Window;
    }

    /// <summary>
    /// A menu command whose state is asked for before it is shown.
    /// </summary>
    public class OleMenuCommand : MenuCommand
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OleMenuCommand"/> class.
        /// </summary>
        /// <param name="invokeHandler">Runs the command.</param>
        /// <param name="id">The command's id.</param>
        public OleMenuCommand(EventHandler invokeHandler, CommandID id)
            : base(invokeHandler, id)
        {
        }

        /// <summary>
        /// Raised when the IDE asks for the command's state.
        /// </summary>
        public event EventHandler BeforeQueryStatus;

        /// <summary>
        /// Gets the command's state, after raising <see cref="BeforeQueryStatus"/>.
        /// </summary>
        public override int OleStatus
        {
            get
            {
                this.BeforeQueryStatus?.Invoke(this, EventArgs.Empty);
                return base.OleStatus;
            }
        }
    }

    /// <summary>
    /// The menu commands of a package.
    /// </summary>
    public class OleMenuCommandService : MenuCommandService
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OleMenuCommandService"/> class.
        /// </summary>
        /// <param name="serviceProvider">The package.</param>
        public OleMenuCommandService(IServiceProvider serviceProvider)
            : base(serviceProvider)
        {
        }
    }

    /// <summary>
    /// Shell utilities.
    /// </summary>
    public static class VsShellUtilities
    {
        /// <summary>
        /// Shows a message: the stand-in prints its title and text.
        /// </summary>
        /// <returns>The button pressed: OK.</returns>
        public static int ShowMessageBox(IServiceProvider serviceProvider, string message, string title, OLEMSGICON icon, OLEMSGBUTTON msgButton, OLEMSGDEFBUTTON defaultButton)
        {
            // This stub only prints the title and text and always reports OK. Visual Studio shows
            // a modal message box and returns the button pressed.
            Console.WriteLine(title + ": " + message);
            return 1;
        }
    }

    /// <summary>
    /// When a package is loaded automatically.
    /// </summary>
    [Flags]
    public enum PackageAutoLoadFlags
    {
        /// <summary>
        /// Loaded in the background.
        /// </summary>
        BackgroundLoad = 2,
    }

    /// <summary>
    /// Registers a package.
    /// </summary>
    public sealed class PackageRegistrationAttribute : Attribute
    {
        /// <summary>
        /// Gets or sets a value indicating whether the package uses managed resources only.
        /// </summary>
        public bool UseManagedResourcesOnly { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the package may be loaded in the background.
        /// </summary>
        public bool AllowsBackgroundLoading { get; set; }
    }

    /// <summary>
    /// Loads a package when a UI context becomes active.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class ProvideAutoLoadAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProvideAutoLoadAttribute"/> class.
        /// </summary>
        public ProvideAutoLoadAttribute(string cmdUiContextGuid, PackageAutoLoadFlags flags)
        {
        }
    }

    /// <summary>
    /// Registers a package's command table.
    /// </summary>
    public sealed class ProvideMenuResourceAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProvideMenuResourceAttribute"/> class.
        /// </summary>
        public ProvideMenuResourceAttribute(string resourceID, int version)
        {
        }
    }

    /// <summary>
    /// Registers an options page.
    /// </summary>
    public sealed class ProvideOptionPageAttribute : Attribute
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ProvideOptionPageAttribute"/> class.
        /// </summary>
        public ProvideOptionPageAttribute(Type pageType, string categoryName, string pageName, short categoryResourceID, short pageNameResourceID, bool supportsAutomation)
        {
        }
    }
}

namespace Microsoft.VisualStudio
{
    /// <summary>
    /// Values that the IDE's interfaces return.
    /// </summary>
    public static class VSConstants
    {
        /// <summary>
        /// The call succeeded.
        /// </summary>
        public const int S_OK = 0;
    }
}
