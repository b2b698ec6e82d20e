// Stand-in for Prism Microsoft.Practices.Prism.MefExtensions.Modularity.ModuleExportAttribute / IModuleExport.
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Modularity;

namespace Microsoft.Practices.Prism.MefExtensions.Modularity
{
    /// <summary>MEF metadata of an exported module.</summary>
    public interface IModuleExport
    {
        string ModuleName { get; }

        [DefaultValue(null)]
        string[] DependsOnModuleNames { get; }
    }

    /// <summary>Exports a class as IModule; an unnamed module is named after its type.</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class ModuleExportAttribute : ExportAttribute, IModuleExport
    {
        public ModuleExportAttribute(Type moduleType)
            : this(moduleType == null ? null : moduleType.Name, moduleType)
        {
        }

        public ModuleExportAttribute(string moduleName, Type moduleType)
            : base(typeof(IModule))
        {
            if (moduleType == null) throw new ArgumentNullException("moduleType");
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }

        public string[] DependsOnModuleNames { get; set; }
    }
}
