/*
 * Exports the communication component as the Prism module "CommunicationHandler" through MEF;
 * Initialize is empty, so loading it runs no setup.
 */
using Microsoft.SW.Frame;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using MITEVEX.Interface;
using System.ComponentModel.Composition;

namespace Microsoft.SW.CommunicationServices
{
    [ModuleExport("CommunicationHandler", typeof(CommunicationServiceModule))]
    public class CommunicationServiceModule : IModule
    {
        public void Initialize()
        {
        }
    }
}
