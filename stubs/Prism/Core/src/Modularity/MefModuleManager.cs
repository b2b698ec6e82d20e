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
                InitializeWhenAvailable();
            }
        }

        /// <summary>Initializes the named module (and what it depends on), whatever its mode.</summary>
        public void LoadModule(string moduleName)
        {
            lock (sync)
            {
                var modules = Modules();
                if (!modules.ContainsKey(moduleName)) throw new ModularityException(moduleName, string.Format("Module {0} was not found.", moduleName));
                Initialize(modules, moduleName, new HashSet<string>());
            }
        }

        public void OnImportsSatisfied()
        {
            lock (sync)
            {
                if (running) InitializeWhenAvailable();
            }
        }

        private void InitializeWhenAvailable()
        {
            var modules = Modules();
            foreach (var module in modules.Values)
            {
                foreach (string dependency in module.Metadata.DependsOnModuleNames ?? new string[0])
                {
                    if (!modules.ContainsKey(dependency))
                        throw new ModularityException(module.Metadata.ModuleName, string.Format("Module {0} depends on module {1}, which was not found.", module.Metadata.ModuleName, dependency));
                }
            }
            foreach (var module in modules.Values.Where(m => m.Metadata.InitializationMode == InitializationMode.WhenAvailable))
            {
                Initialize(modules, module.Metadata.ModuleName, new HashSet<string>());
            }
        }

        private void Initialize(Dictionary<string, Lazy<IModule, IModuleExport>> modules, string name, HashSet<string> path)
        {
            if (initialized.Contains(name)) return;
            if (!path.Add(name)) throw new ModularityException(name, string.Format("A cyclic dependency was found at module {0}.", name));
            var module = modules[name];
            foreach (string dependency in module.Metadata.DependsOnModuleNames ?? new string[0])
            {
                if (!modules.ContainsKey(dependency))
                    throw new ModularityException(name, string.Format("Module {0} depends on module {1}, which was not found.", name, dependency));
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
                    throw new ModularityException(module.Metadata.ModuleName, string.Format("A module named {0} was exported twice.", module.Metadata.ModuleName));
                modules.Add(module.Metadata.ModuleName, module);
            }
            return modules;
        }
    }
}
