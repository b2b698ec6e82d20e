// Stand-in for Prism 4 Region, SingleActiveRegion, AllActiveRegion and the views collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Microsoft.Practices.Prism.Regions
{
    public class ViewsCollection : IViewsCollection
    {
        private readonly ObservableCollection<object> items;

        public ViewsCollection(ObservableCollection<object> items)
        {
            this.items = items;
            items.CollectionChanged += (s, e) =>
            {
                var handler = CollectionChanged;
                if (handler != null) handler(this, e);
            };
        }

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public IEnumerator<object> GetEnumerator()
        {
            return items.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>A region that keeps its views and which of them are active.</summary>
    public class Region : IRegion
    {
        private readonly ObservableCollection<object> views = new ObservableCollection<object>();
        private readonly ObservableCollection<object> activeViews = new ObservableCollection<object>();
        private readonly RegionNavigationService navigationService;

        public Region()
        {
            Views = new ViewsCollection(views);
            navigationService = new RegionNavigationService { Region = this };
        }

        public string Name { get; set; }

        public IViewsCollection Views { get; private set; }

        public virtual IViewsCollection ActiveViews
        {
            get { return activeViewsCollection ?? (activeViewsCollection = new ViewsCollection(activeViews)); }
        }

        private IViewsCollection activeViewsCollection;

        public IRegionNavigationService NavigationService
        {
            get { return navigationService; }
        }

        public void Add(object view)
        {
            if (view == null) throw new ArgumentNullException("view");
            // The same view can be added twice here; Prism's Region throws
            // InvalidOperationException.
            views.Add(view);
        }

        public virtual void Remove(object view)
        {
            if (!views.Contains(view)) throw new ArgumentException("The view is not in the region.", "view");
            activeViews.Remove(view);
            views.Remove(view);
        }

        public virtual void Activate(object view)
        {
            if (!views.Contains(view)) throw new ArgumentException("The view is not in the region.", "view");
            if (!activeViews.Contains(view)) activeViews.Add(view);
        }

        public virtual void Deactivate(object view)
        {
            // A view not in the region is ignored; Prism throws ArgumentException.
            activeViews.Remove(view);
        }

        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            NavigationService.RequestNavigate(target, navigationCallback);
        }
    }

    /// <summary>At most one view is active: activating one deactivates the others.</summary>
    public class SingleActiveRegion : Region
    {
        public override void Activate(object view)
        {
            foreach (object active in ActiveViews.ToList())
            {
                if (!ReferenceEquals(active, view)) Deactivate(active);
            }
            base.Activate(view);
        }
    }

    /// <summary>Every view is active.</summary>
    public class AllActiveRegion : Region
    {
        /// <summary>
        /// Deactivate has no visible effect here, where Prism's AllActiveRegion throws
        /// InvalidOperationException.
        /// </summary>
        public override IViewsCollection ActiveViews
        {
            get { return Views; }
        }
    }
}
