// Stand-in for Prism 4 RegionManager (region names set in XAML, region collection, navigation,
// view registration) and ViewRegistrationException.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using CommonServiceLocator;

namespace Microsoft.Practices.Prism.Regions
{
    public class ViewRegistrationException : Exception
    {
        public ViewRegistrationException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    [Export(typeof(IRegionManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class RegionManager : IRegionManager
    {
        /// <summary>
        /// Setting RegionName on a control makes a region of it, through the adapter mapped to its
        /// type, in the IRegionManager of the service locator.
        /// </summary>
        public static readonly DependencyProperty RegionNameProperty = DependencyProperty.RegisterAttached(
            "RegionName", typeof(string), typeof(RegionManager), new PropertyMetadata(OnRegionNameChanged));

        private readonly RegionCollection regions;
        private readonly Dictionary<string, List<Type>> registeredViews = new Dictionary<string, List<Type>>();

        public RegionManager()
        {
            regions = new RegionCollection(this);
        }

        public IRegionCollection Regions
        {
            get { return regions; }
        }

        public static void SetRegionName(DependencyObject regionTarget, string regionName)
        {
            regionTarget.SetValue(RegionNameProperty, regionName);
        }

        public static string GetRegionName(DependencyObject regionTarget)
        {
            return (string)regionTarget.GetValue(RegionNameProperty);
        }

        /// <summary>Does nothing when the region is not there.</summary>
        public void RequestNavigate(string regionName, Uri source)
        {
            if (!Regions.ContainsRegionWithName(regionName)) return;
            Regions[regionName].RequestNavigate(source, null);
        }

        public void RequestNavigate(string regionName, string source)
        {
            RequestNavigate(regionName, new Uri(source, UriKind.RelativeOrAbsolute));
        }

        public IRegionManager RegisterViewWithRegion(string regionName, Type viewType)
        {
            List<Type> types;
            if (!registeredViews.TryGetValue(regionName, out types)) registeredViews[regionName] = types = new List<Type>();
            types.Add(viewType);
            if (Regions.ContainsRegionWithName(regionName)) AddRegisteredView(Regions[regionName], viewType);
            return this;
        }

        internal void OnRegionAdded(IRegion region)
        {
            List<Type> types;
            if (!registeredViews.TryGetValue(region.Name, out types)) return;
            foreach (Type viewType in types) AddRegisteredView(region, viewType);
        }

        private static void AddRegisteredView(IRegion region, Type viewType)
        {
            object view;
            try
            {
                view = ServiceLocator.Current.GetInstance(viewType);
            }
            catch (Exception e)
            {
                throw new ViewRegistrationException(string.Format("A view of type {0} could not be made for region {1}.", viewType, region.Name), e);
            }
            region.Add(view);
            // Prism's registration only adds the view; activating the first one is left to its
            // ContentControl adapter.
            if (region.ActiveViews.Count() == 0) region.Activate(view);
        }

        private static void OnRegionNameChanged(DependencyObject target, DependencyPropertyChangedEventArgs e)
        {
            string name = e.NewValue as string;
            // The region is made at once, and only when a locator is set; Prism waits for the
            // control to load and uses the region manager set on it or an ancestor.
            if (string.IsNullOrEmpty(name) || !ServiceLocator.IsLocationProviderSet) return;
            var mappings = ServiceLocator.Current.GetInstance<RegionAdapterMappings>();
            IRegion region = mappings.GetMapping(target.GetType()).Initialize(target, name);
            ServiceLocator.Current.GetInstance<IRegionManager>().Regions.Add(region);
        }

        private class RegionCollection : IRegionCollection
        {
            private readonly RegionManager owner;
            private readonly List<IRegion> list = new List<IRegion>();

            public RegionCollection(RegionManager owner)
            {
                this.owner = owner;
            }

            public IRegion this[string regionName]
            {
                get
                {
                    IRegion region = list.FirstOrDefault(r => r.Name == regionName);
                    if (region == null) throw new KeyNotFoundException(string.Format("The region manager does not contain the {0} region.", regionName));
                    return region;
                }
            }

            public void Add(IRegion region)
            {
                if (region.Name == null) throw new InvalidOperationException("The region has no name.");
                if (ContainsRegionWithName(region.Name)) throw new ArgumentException(string.Format("Region {0} is already registered.", region.Name));
                list.Add(region);
                owner.OnRegionAdded(region);
            }

            public bool ContainsRegionWithName(string regionName)
            {
                return list.Any(r => r.Name == regionName);
            }
        }
    }
}
