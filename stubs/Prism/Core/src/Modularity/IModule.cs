// Stand-in for Prism Microsoft.Practices.Prism.Modularity (IModule, InitializationMode, IModuleManager, ModularityException).
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public enum InitializationMode
    {
        WhenAvailable,
        OnDemand
    }

    public interface IModuleManager
    {
        /// <summary>Initializes every module marked WhenAvailable, dependencies first.</summary>
        void Run();

        void LoadModule(string moduleName);
    }

    public class ModularityException : Exception
    {
        public ModularityException(string moduleName, string message)
            : base(message)
        {
            ModuleName = moduleName;
        }

        public string ModuleName { get; private set; }
    }
}
