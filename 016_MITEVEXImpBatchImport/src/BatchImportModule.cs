/*
 * Registers the batch import module with Prism through MEF. On initialization it merges the
 * module's theme resources into the application's resources, so its styles resolve everywhere in
 * the application.
 */
using Microsoft.Practices.Prism.MefExtensions.Modularity;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.Regions;
using System;
using System.ComponentModel.Composition;
using System.Windows.Controls;
namespace MITEVEX.Imp.BatchImport {
    [ModuleExport(typeof(BatchImportModule))]
    public class BatchImportModule : IModule {
        [Import]
        IRegionManager _regionManager;

        /// <summary>
        /// MEF builds the module through this constructor and passes in the shared region manager.
        /// Initialize itself performs no navigation.
        /// </summary>
        [ImportingConstructor]
        public BatchImportModule(IRegionManager regionManager) {
            _regionManager = regionManager;
        }

        public void Initialize() {            
            // The URI names the resource component of the SW.Imp.BatchImport assembly. Adding it
            // to the application-level merged dictionaries makes those styles and templates
            // visible to every view, without each view referencing them.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary() { Source = new Uri("/SW.Imp.BatchImport;component/Themes/Generic.xaml", UriKind.RelativeOrAbsolute) });
        }
    }
}
