// A plain stand-in for Visual Studio (devenv.exe): it does the host's part for the extension's package.
namespace DevEnv
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Design;
    using System.IO;
    using System.Linq;
    using System.Xml.Linq;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Threading;
    using UltraCompareVSExtension;

    /// <summary>
    /// Loads the package into a solution, lists its commands and clicks one.
    /// </summary>
    public static class Program
    {
        private static readonly XNamespace CommandTable = "http://schemas.microsoft.com/VisualStudio/2005-10-18/CommandTable";

        /// <summary>
        /// Usage: devenv SOLUTION_FOLDER [--open FILE] [--select FILE]... [--click COMMAND_ID].
        /// </summary>
        /// <param name="args">The solution folder, the open document, the selected files and the command to click.</param>
        /// <returns>0 when done; 1 when the command to click is not enabled; 2 on wrong arguments.</returns>
        [STAThread]
        public static int Main(string[] args)
        {
            if (args.Length % 2 != 1)
            {
                return Usage();
            }

            string openDocument = null;
            string click = null;
            var selectedFiles = new List<string>();
            for (int i = 1; i < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--open": openDocument = Path.GetFullPath(args[i + 1]); break;
                    case "--select": selectedFiles.Add(Path.GetFullPath(args[i + 1])); break;
                    case "--click": click = args[i + 1]; break;
                    default: return Usage();
                }
            }

            ThreadHelper.JoinableTaskContext = new JoinableTaskContext();
            ServiceProvider.GlobalProvider = Ide.Create(Path.GetFullPath(args[0]), openDocument, selectedFiles);
            var package = new UltraCompareVSExtensionPackage();
            // The real IDE loads a package on its own schedule, as its auto-load registration
            // allows; here InitializeAsync runs at once and Run blocks the calling thread until it
            // completes.
            ThreadHelper.JoinableTaskFactory.Run(package.LoadAsync);

            var commandService = (IMenuCommandService)package.GetService(typeof(IMenuCommandService));
            var commandTable = XDocument.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "UCExtension.vsct"));
            MenuCommand clicked = null;
            foreach (var button in commandTable.Descendants(CommandTable + "Button"))
            {
                var guidSymbol = commandTable.Descendants(CommandTable + "GuidSymbol").First(symbol => (string)symbol.Attribute("name") == (string)button.Attribute("guid"));
                string id = (string)guidSymbol.Elements(CommandTable + "IDSymbol").First(symbol => (string)symbol.Attribute("name") == (string)button.Attribute("id")).Attribute("value");
                var command = commandService.FindCommand(new CommandID(new Guid((string)guidSymbol.Attribute("value")), Convert.ToInt32(id, 16)));
                // Reading OleStatus raises BeforeQueryStatus in this stub's OleMenuCommand, so the
                // extension's own enable checks decide each state printed here.
                string state = command == null ? "not registered" : ((command.OleStatus & 2) != 0 ? "enabled" : "disabled");
                Console.WriteLine("{0} {1}: {2}", id, (string)button.Descendants(CommandTable + "ButtonText").First(), state);
                if (click != null && Convert.ToInt32(click, 16) == Convert.ToInt32(id, 16) && state == "enabled")
                {
                    clicked = command;
                }
            }

            if (click == null)
            {
                return 0;
            }

            if (clicked == null)
            {
                Console.WriteLine("{0} is not enabled: not clicked", click);
                return 1;
            }

            Console.WriteLine("Clicking {0}", click);
            clicked.Invoke();
            return 0;
        }

        private static int Usage()
        {
            Console.Error.WriteLine("Usage: devenv SOLUTION_FOLDER [--open FILE] [--select FILE]... [--click COMMAND_ID]");
            return 2;
        }
    }
}
