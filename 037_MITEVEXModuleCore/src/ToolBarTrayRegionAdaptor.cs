/*
 * Lets a Prism region show ToolBar views inside a WPF ToolBarTray, with the adapter supplied
 * through MEF. The region keeps every view active, and a handler on its view collection copies
 * added and removed ToolBars into the tray's ToolBars list.
 */
using System.Collections.Specialized;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;
using Microsoft.Practices.Prism.Regions;

namespace MITEVEX.Module.Core
{
    [Export(typeof(RegionAdapterBase<ToolBarTray>))]
    public class ToolBarTrayRegionAdaptor :RegionAdapterBase<ToolBarTray>
    {
        [ImportingConstructor]
        public ToolBarTrayRegionAdaptor(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory) { }

        protected override IRegion CreateRegion()
        {
            // AllActiveRegion treats every added view as active, so activation state never hides a
            // toolbar.
            return new AllActiveRegion();
        }

        protected override void Adapt(IRegion region, ToolBarTray regionTarget)
        {
            // The lambda captures this tray, so each region updates only its own target.
            region.Views.CollectionChanged +=
                      (sender, e) => OnViewsCollectionChanged(regionTarget, e);
        }

        private void OnViewsCollectionChanged(ToolBarTray regionTarget, NotifyCollectionChangedEventArgs e)
        {
            // Views that are not ToolBars are skipped, and actions other than Add and Remove leave
            // the tray unchanged.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (var newItem in e.NewItems.OfType<ToolBar>().Where(i => i != null))
                    {
                        regionTarget.ToolBars.Add(newItem);
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (var oldItem in e.OldItems.OfType<ToolBar>().Where(i => i != null))
                    {
                        regionTarget.ToolBars.Remove(oldItem);
                    }
                    break;
            }
        }
    }
}
