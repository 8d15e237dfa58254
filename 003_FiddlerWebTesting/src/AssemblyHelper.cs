using System;
using System.Collections.Generic;
using System.IO;
using Mono.Cecil;

namespace Fiddler.WebTesting
{
    /// <summary>
    /// One web-test plug-in class found in a plug-in assembly.
    /// </summary>
    public class PluginClassReference
    {
        public string Classname;          // assembly-qualified, as the .webtest file names the class
        public string DisplayName;
        public string Description;

        public override string ToString()
        {
            return DisplayName;
        }
    }

    /// <summary>
    /// Finds the web-test plug-in classes in the assemblies of a folder. The assemblies are read as
    /// metadata only, so the web-test framework they derive from need not be present.
    /// </summary>
    public class AssemblyHelper
    {
        private const string WEBTEST_PLUGIN_BASE = "Microsoft.VisualStudio.TestTools.WebTesting.WebTestPlugin";
        private readonly string _sFolder;

        public AssemblyHelper(string sPluginsFolder)
        {
            _sFolder = sPluginsFolder;
        }

        public List<PluginClassReference> FindAvailablePlugins()
        {
            List<PluginClassReference> listPlugins = new List<PluginClassReference>();
            if (String.IsNullOrEmpty(_sFolder) || !Directory.Exists(_sFolder)) return listPlugins;

            foreach (string sFile in Directory.GetFiles(_sFolder, "*.dll"))
            {
                try
                {
                    using (ModuleDefinition oModule = ModuleDefinition.ReadModule(sFile))
                    {
                        foreach (TypeDefinition oType in oModule.GetTypes())
                        {
                            if (!oType.IsPublic || oType.IsAbstract || !IsWebTestPlugin(oModule, oType)) continue;
                            listPlugins.Add(new PluginClassReference
                            {
                                Classname = oType.FullName + ", " + oModule.Assembly.FullName,
                                DisplayName = GetAttributeText(oType, "System.ComponentModel.DisplayNameAttribute") ?? oType.Name,
                                Description = GetAttributeText(oType, "System.ComponentModel.DescriptionAttribute") ?? String.Empty
                            });
                        }
                    }
                }
                catch (BadImageFormatException)
                {
                    // Not a managed assembly
                }
            }
            return listPlugins;
        }

        // Walks the base classes by name; those defined in the same module are followed, others are not loaded
        private static bool IsWebTestPlugin(ModuleDefinition oModule, TypeDefinition oType)
        {
            TypeReference oBase = oType.BaseType;
            while (null != oBase)
            {
                if (oBase.FullName == WEBTEST_PLUGIN_BASE) return true;
                TypeDefinition oDef = oModule.GetType(oBase.FullName);
                if (null == oDef) return false;
                oBase = oDef.BaseType;
            }
            return false;
        }

        private static string GetAttributeText(TypeDefinition oType, string sAttribute)
        {
            foreach (CustomAttribute oAttr in oType.CustomAttributes)
            {
                if (oAttr.AttributeType.FullName == sAttribute && oAttr.ConstructorArguments.Count == 1)
                {
                    return oAttr.ConstructorArguments[0].Value as string;
                }
            }
            return null;
        }
    }
}
