/*
 * Exports a Prism module to MEF through ModuleExport so the module catalog can find and load it;
 * Initialize is empty, so loading it runs no setup.
 */
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.SW.ManifestUtility;
using System.Deployment.Application;
using Microsoft.SW.Common.ClickOnce;
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Logging;
using MITEVEX.Interface;
using System.ComponentModel.Composition;

namespace Microsoft.SW.ModuleUpdate
{
    [ModuleExport(typeof(AutoUpdateModule))]
    public class AutoUpdateModule : IModule
    {
        public void Initialize()
        {
        }
    }
}
