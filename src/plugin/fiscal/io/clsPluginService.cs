using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Monitor;

namespace plugin.fiscal.io
{
    /// <summary>
    /// An extension of the program: a public class with a parameterless constructor in a DLL of
    /// the profile's "Plugins" folder. Its buttons make its menu in the plugins menu.
    /// </summary>
    public interface intPlugin
    {
        string Guid { get; }
        string Name { get; }
        /// <summary>An Image, or null.</summary>
        object Icon { get; }
        List<intPluginButton> ButtonList { get; }
    }

    /// <summary>
    /// A button of an extension. It is run with the chosen documents (a List of Document), then
    /// with them and their links (a List of DocLink: the documents they refer to, two levels).
    /// </summary>
    public interface intPluginButton
    {
        string ibGuid { get; }
        string ibName { get; }
        /// <summary>An Image, or null.</summary>
        object ibIcon { get; }
        void funcExecute(object pDocList);
        void funcExecute(object pDocList, object pRefList);
    }

    /// <summary>Finds the extensions installed in the profile's "Plugins" folder.</summary>
    public class clsPluginService
    {
        public const string consPluginFolder = "Plugins";

        /// <summary>
        /// One instance of each extension class of the folder's DLLs, by name; a file that is no
        /// .NET assembly, or whose types do not load, is left out.
        /// </summary>
        public List<intPlugin> funcGetPluginList()
        {
            List<intPlugin> varPluginList = new List<intPlugin>();
            string varFolder = clsFunction.funcFixFilePath(new clsFileManager().funcGetFolderPath(consPluginFolder, true));

            if (string.IsNullOrEmpty(varFolder) || !Directory.Exists(varFolder))
            {
                return varPluginList;
            }

            foreach (string varFile in Directory.GetFiles(varFolder, "*.dll").OrderBy(r => r))
            {
                Type[] varTypes;
                try
                {
                    varTypes = Assembly.LoadFrom(varFile).GetTypes();
                }
                catch (Exception ex) when (ex is BadImageFormatException || ex is ReflectionTypeLoadException || ex is FileLoadException)
                {
                    continue;
                }

                foreach (Type varType in varTypes.Where(r => r.IsClass && !r.IsAbstract && r.IsPublic && typeof(intPlugin).IsAssignableFrom(r) && r.GetConstructor(Type.EmptyTypes) != null))
                {
                    if (!varPluginList.Any(r => r.GetType() == varType))
                    {
                        varPluginList.Add((intPlugin)Activator.CreateInstance(varType));
                    }
                }
            }

            return varPluginList.OrderBy(r => r.Name).ToList();
        }
    }
}
