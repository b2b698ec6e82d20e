using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Modularity;

namespace MITEVEX.TerminalServices
{
    /// <summary>
    /// Prism module exported under the name "MITEVEX.TerminalService"; the service part is
    /// exported separately.
    /// </summary>
    [Export("SW.TerminalService", typeof(TerminalServicesModule))]
    public class TerminalServicesModule : IModule
    {

        /// <summary>
        /// Nothing to initialise; the service is composed through its own export.
        /// </summary>
        public void Initialize()
        {
        }

    }
}
