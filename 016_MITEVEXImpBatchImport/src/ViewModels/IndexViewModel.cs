/*
 * Runs the batch import screen's lifecycle. When the main view model starts, it fills the
 * navigation region with menu data read from an embedded XML resource and shows the module's
 * toolbar. When it exits, it removes this module's Index views from the main region. A separate
 * menu view model only holds the region manager.
 */
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Modularity;
using Microsoft.Practices.Prism.MefExtensions;
using Microsoft.Practices.Prism.Regions;
using MITEVEX.Imp.BatchImport.Base;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.IO;
namespace MITEVEX.Imp.BatchImport.ViewModels
{
    /// <summary>
    /// Shared creation means the container hands every importer, including the Index view's service
    /// locator lookup, the same instance.
    /// </summary>
    [Export(typeof(IndexViewModel))]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.Shared)]
    public class IndexViewModel : ViewModelMain
    {
        [ImportingConstructor]
        public IndexViewModel(IRegionManager regionManager)
        {
            this._regionManager = regionManager;
        }

        protected override void init()

        {
            // The whole XML document text becomes the value of a "data" query parameter. The
            // DefaultNavigation view registered under that name receives it through the navigation
            // URI.
            UriQuery param = new UriQuery()
            {
                {"data",getXMLFileEx("SW.Imp.BatchImport.ModelXMLs.Navigation.xml")},
            };
            _regionManager.RequestNavigate("NavigationRegion", new Uri("DefaultNavigation" + param.ToString(), UriKind.Relative));

            //Toolbar
            param = new UriQuery()
            {
                {"name","BatchImport"}
            };
            // Only the name "BatchImport" is passed, so the toolbar view must pick its content
            // from that key.
            _regionManager.RequestNavigate("ToolbarRegion", new Uri("DefaultToolbar" + param.ToString(), UriKind.Relative));
        }
        protected override void exit()
        {
            // Base cleanup runs first, before this module's own views are removed.
            base.exit();
            //close MainRegion
            var targetRegion = _regionManager.Regions["MainRegion"];
            // ToList takes a snapshot, so removing views during the loop does not disturb
            // enumeration of the region's live view collection. Only exact Index instances are
            // removed; other modules' views stay.
            foreach (var _view in targetRegion.Views.ToList())
            {
                if (_view.GetType() == typeof(MITEVEX.Imp.BatchImport.Views.Index))//need remove
                    targetRegion.Remove(_view);
            }
        }
        private static string getXMLFileEx(string filename)
        {
            // The argument must be the full manifest resource name, including the namespace
            // prefix. A name that does not match gives a null stream, which the StreamReader
            // constructor rejects with an exception.
            return new StreamReader(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(filename)).ReadToEnd();
        }
    }

    /// <summary>
    /// NonShared creation gives each import a fresh instance. With no ImportingConstructor, MEF
    /// uses the parameterless constructor.
    /// </summary>
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class MenuViewModel : ViewModelBase
    {
        public MenuViewModel()
        {
        }
        public MenuViewModel(IRegionManager regionManager)
        {
            this._regionManager = regionManager;
        }

    }
}
