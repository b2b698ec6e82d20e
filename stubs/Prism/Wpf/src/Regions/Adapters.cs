// Stand-in for Prism 4 region adapters: RegionAdapterBase<T>, RegionAdapterMappings,
// ContentControlRegionAdapter, ItemsControlRegionAdapter, RegionBehaviorFactory.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows.Controls;

namespace Microsoft.Practices.Prism.Regions
{
    [Export(typeof(IRegionBehaviorFactory))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegionBehaviorFactory : IRegionBehaviorFactory
    {
    }

    public abstract class RegionAdapterBase<T> : IRegionAdapter where T : class
    {
        /// <summary>The factory is taken as in Prism; this stand-in attaches no behaviours.</summary>
        protected RegionAdapterBase(IRegionBehaviorFactory regionBehaviorFactory)
        {
        }

        /// <summary>Makes the region, names it and lets the subclass join it to the control.</summary>
        public IRegion Initialize(T regionTarget, string regionName)
        {
            if (regionTarget == null) throw new ArgumentNullException("regionTarget");
            IRegion region = CreateRegion();
            region.Name = regionName;
            Adapt(region, regionTarget);
            return region;
        }

        IRegion IRegionAdapter.Initialize(object regionTarget, string regionName)
        {
            return Initialize((T)regionTarget, regionName);
        }

        protected abstract void Adapt(IRegion region, T regionTarget);

        protected abstract IRegion CreateRegion();
    }

    /// <summary>Which adapter makes regions of which control type (the nearest base type counts).</summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegionAdapterMappings
    {
        private readonly Dictionary<Type, IRegionAdapter> mappings = new Dictionary<Type, IRegionAdapter>();

        public void RegisterMapping(Type controlType, IRegionAdapter adapter)
        {
            if (mappings.ContainsKey(controlType)) throw new InvalidOperationException(string.Format("A mapping for {0} is already registered.", controlType));
            mappings.Add(controlType, adapter);
        }

        public IRegionAdapter GetMapping(Type controlType)
        {
            for (Type t = controlType; t != null; t = t.BaseType)
            {
                IRegionAdapter adapter;
                if (mappings.TryGetValue(t, out adapter)) return adapter;
            }
            throw new KeyNotFoundException(string.Format("No region adapter is registered for {0}.", controlType));
        }
    }

    /// <summary>The control shows the region's active view (one at a time).</summary>
    [Export]
    public class ContentControlRegionAdapter : RegionAdapterBase<ContentControl>
    {
        [ImportingConstructor]
        public ContentControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ContentControl regionTarget)
        {
            if (regionTarget.Content != null) throw new InvalidOperationException("A ContentControl region must be empty.");
            // Unlike Prism, a view added to an empty region is not activated here, and a bound
            // Content is not refused.
            region.ActiveViews.CollectionChanged += (s, e) => regionTarget.Content = region.ActiveViews.FirstOrDefault();
        }

        protected override IRegion CreateRegion()
        {
            return new SingleActiveRegion();
        }
    }

    /// <summary>The control lists all of the region's views.</summary>
    [Export]
    public class ItemsControlRegionAdapter : RegionAdapterBase<ItemsControl>
    {
        [ImportingConstructor]
        public ItemsControlRegionAdapter(IRegionBehaviorFactory regionBehaviorFactory)
            : base(regionBehaviorFactory)
        {
        }

        protected override void Adapt(IRegion region, ItemsControl regionTarget)
        {
            // Prism moves items already in the control into the region; this stub throws instead.
            if (regionTarget.Items.Count > 0) throw new InvalidOperationException("An ItemsControl region must be empty.");
            regionTarget.ItemsSource = region.Views;
        }

        protected override IRegion CreateRegion()
        {
            return new AllActiveRegion();
        }
    }
}
