using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;

namespace MITEVEX.Core.StartPage
{
    /// <summary>
    /// Prism loads this module only after the module named "MITEVEX.Task" has been loaded.
    /// </summary>
    [ModuleExport(typeof(StartPageModule), DependsOnModuleNames = new[] { "MITEVEX.Task" })]

    public class StartPageModule : IModule
    {
        public void Initialize()
        {
           
        }
    }
}
