// Stand-in for Prism Microsoft.Practices.Prism.Modularity (IModule, IModuleManager, ModularityException).
using System;

namespace Microsoft.Practices.Prism.Modularity
{
    public interface IModule
    {
        void Initialize();
    }

    public interface IModuleManager
    {
        /// <summary>Initializes every module, dependencies first.</summary>
        void Run();
    }

    public class ModularityException : Exception
    {
        public ModularityException(string message)
            : base(message)
        {
        }
    }
}
