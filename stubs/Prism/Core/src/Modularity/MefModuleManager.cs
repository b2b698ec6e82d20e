// Stand-in for Prism's MEF module manager (Microsoft.Practices.Prism.MefExtensions.Modularity.MefModuleManager):
// initializes the MEF-exported modules in dependency order, and modules that arrive later by recomposition.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Microsoft.Practices.Prism.Modularity;

namespace Microsoft.Practices.Prism.MefExtensions.Modularity
{
    [Export(typeof(IModuleManager))]
    public class MefModuleManager : IModuleManager, IPartImportsSatisfiedNotification
    {
        private readonly object sync = new object();
        private readonly HashSet<string> initialized = new HashSet<string>();
        private bool running;

        [ImportMany(AllowRecomposition = true)]
        public IEnumerable<Lazy<IModule, IModuleExport>> ImportedModules { get; set; }

        public void Run()
        {
            lock (sync)
            {
                running = true;
                InitializeAll();
            }
        }

        public void OnImportsSatisfied()
        {
            lock (sync)
            {
                if (running) InitializeAll();
            }
        }

        private void InitializeAll()
        {
            var modules = Modules();
            foreach (var module in modules.Values)
            {
                foreach (string dependency in module.Metadata.DependsOnModuleNames ?? new string[0])
                {
                    if (!modules.ContainsKey(dependency))
                        throw new ModularityException(string.Format("Module {0} depends on module {1}, which was not found.", module.Metadata.ModuleName, dependency));
                }
            }
            foreach (var module in modules.Values)
            {
                Initialize(modules, module.Metadata.ModuleName, new HashSet<string>());
            }
        }

        private void Initialize(Dictionary<string, Lazy<IModule, IModuleExport>> modules, string name, HashSet<string> path)
        {
            if (initialized.Contains(name)) return;
            if (!path.Add(name)) throw new ModularityException(string.Format("A cyclic dependency was found at module {0}.", name));
            var module = modules[name];
            foreach (string dependency in module.Metadata.DependsOnModuleNames ?? new string[0])
            {
                if (!modules.ContainsKey(dependency))
                    throw new ModularityException(string.Format("Module {0} depends on module {1}, which was not found.", name, dependency));
                Initialize(modules, dependency, path);
            }
            module.Value.Initialize();
            initialized.Add(name);
            path.Remove(name);
        }

        private Dictionary<string, Lazy<IModule, IModuleExport>> Modules()
        {
            var modules = new Dictionary<string, Lazy<IModule, IModuleExport>>();
            foreach (var module in ImportedModules ?? Enumerable.Empty<Lazy<IModule, IModuleExport>>())
            {
                if (modules.ContainsKey(module.Metadata.ModuleName))
                    throw new ModularityException(string.Format("A module named {0} was exported twice.", module.Metadata.ModuleName));
                modules.Add(module.Metadata.ModuleName, module);
            }
            return modules;
        }
    }
}
