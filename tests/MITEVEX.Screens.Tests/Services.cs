using System.ComponentModel.Composition.Hosting;
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.LoggerUtility;
using MITEVEX.Imp.JobConfigService;
using MITEVEX.Task;

namespace MITEVEX.Screens.Tests
{
    /// <summary>
    /// The service locator as the client sets it, over the parts the batch-import screens ask for:
    /// the job manager (040), the job settings (023, the shipped DFWJobSettings.xml) and the log.
    /// </summary>
    public static class Services
    {
        static Services()
        {
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(TaskModule).Assembly),
                new AssemblyCatalog(typeof(JobConfigurationService).Assembly), new TypeCatalog(typeof(Logger)));
            var locator = new MefServiceLocatorAdapter(new CompositionContainer(catalog));
            ServiceLocator.SetLocatorProvider(() => locator);
        }

        public static void Ensure()
        {
        }
    }
}
