// A plain stand-in for Visual Studio's IDE state (solution, open document, Solution Explorer selection),
// served through the real interop interfaces.
namespace DevEnv
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using EnvDTE;
    using EnvDTE80;
    using Microsoft.VisualStudio.Shell;
    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// The automation object, which the IDE serves as both DTE and DTE2.
    /// </summary>
    public interface IDte : DTE, DTE2
    {
    }

    /// <summary>
    /// Implements an interface by answering its members from a table, by member name.
    /// </summary>
    public class IdeObject : DispatchProxy
    {
        private IDictionary<string, object> members;

        /// <summary>
        /// Creates an object of the interface that answers the given members.
        /// </summary>
        /// <typeparam name="T">The interface.</typeparam>
        /// <param name="members">The answers by member name (get_Name for a property): a value, or a function of the arguments.</param>
        /// <returns>The object.</returns>
        public static T Create<T>(IDictionary<string, object> members)
        {
            var proxy = DispatchProxy.Create<T, IdeObject>();
            ((IdeObject)(object)proxy).members = members;
            return proxy;
        }

        /// <inheritdoc/>
        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (!this.members.TryGetValue(targetMethod.Name, out var member))
            {
                throw new NotImplementedException(targetMethod.DeclaringType.Name + "." + targetMethod.Name);
            }

            return member is Func<object[], object> function ? function(args) : member;
        }
    }

    /// <summary>
    /// The IDE's services for a solution, an open document and the files selected in Solution Explorer.
    /// </summary>
    internal static class Ide
    {
        /// <summary>
        /// Creates the IDE's services.
        /// </summary>
        /// <param name="solutionDirectory">The solution's folder.</param>
        /// <param name="openDocument">The open document, or null.</param>
        /// <param name="selectedFiles">The files selected in Solution Explorer.</param>
        /// <returns>The services.</returns>
        public static ServiceProvider Create(string solutionDirectory, string openDocument, IList<string> selectedFiles)
        {
            var solution = IdeObject.Create<IVsSolution>(new Dictionary<string, object>
            {
                ["GetSolutionInfo"] = new Func<object[], object>(args =>
                {
                    args[0] = solutionDirectory;
                    return 0;
                }),
            });

            var document = openDocument == null ? null : IdeObject.Create<Document>(new Dictionary<string, object>
            {
                ["get_FullName"] = openDocument,
            });

            object[] selectedItems = selectedFiles.Select(file => IdeObject.Create<UIHierarchyItem>(new Dictionary<string, object>
            {
                ["get_Object"] = IdeObject.Create<ProjectItem>(new Dictionary<string, object>
                {
                    ["get_Properties"] = IdeObject.Create<Properties>(new Dictionary<string, object>
                    {
                        ["Item"] = IdeObject.Create<Property>(new Dictionary<string, object> { ["get_Value"] = file }),
                    }),
                }),
            })).ToArray();

            var dte = IdeObject.Create<IDte>(new Dictionary<string, object>
            {
                ["get_ActiveDocument"] = document,
                ["get_SelectedItems"] = IdeObject.Create<SelectedItems>(new Dictionary<string, object> { ["get_Count"] = selectedItems.Length }),
                ["get_ToolWindows"] = IdeObject.Create<ToolWindows>(new Dictionary<string, object>
                {
                    ["get_SolutionExplorer"] = IdeObject.Create<UIHierarchy>(new Dictionary<string, object> { ["get_SelectedItems"] = selectedItems }),
                }),
            });

            return new ServiceProvider(new Dictionary<Type, object>
            {
                [typeof(SVsSolution)] = solution,
                [typeof(DTE)] = dte,
                [typeof(SDTE)] = dte,
            });
        }
    }
}
