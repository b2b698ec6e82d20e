// Stand-in for Prism 4 Microsoft.Practices.Prism.Regions interfaces (regions, navigation, journal).
using System;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Microsoft.Practices.Prism.Regions
{
    public interface IRegionManager
    {
        IRegionCollection Regions { get; }

        void RequestNavigate(string regionName, Uri source);

        void RequestNavigate(string regionName, string source);

        /// <summary>Puts a view of the type (from the service locator) into the region, now or when the region appears.</summary>
        IRegionManager RegisterViewWithRegion(string regionName, Type viewType);
    }

    public interface IRegionCollection
    {
        IRegion this[string regionName] { get; }

        void Add(IRegion region);

        bool ContainsRegionWithName(string regionName);
    }

    /// <summary>Views of a region; enumerating takes a snapshot, so views may be removed meanwhile.</summary>
    public interface IViewsCollection : IEnumerable<object>, INotifyCollectionChanged
    {
    }

    public interface IRegion
    {
        string Name { get; set; }

        IViewsCollection Views { get; }

        IViewsCollection ActiveViews { get; }

        IRegionNavigationService NavigationService { get; }

        void Add(object view);

        void Remove(object view);

        void Activate(object view);

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback);
    }

    public interface IRegionAdapter
    {
        IRegion Initialize(object regionTarget, string regionName);
    }

    /// <summary>Factory of region behaviours (this stand-in attaches none).</summary>
    public interface IRegionBehaviorFactory
    {
    }

    public interface INavigationAware
    {
        bool IsNavigationTarget(NavigationContext navigationContext);

        void OnNavigatedTo(NavigationContext navigationContext);

        void OnNavigatedFrom(NavigationContext navigationContext);
    }

    public interface IRegionNavigationService
    {
        IRegionNavigationJournal Journal { get; }

        void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback);
    }

    public interface IRegionNavigationJournalEntry
    {
        Uri Uri { get; set; }
    }

    public interface IRegionNavigationJournal
    {
        bool CanGoForward { get; }

        IRegionNavigationJournalEntry CurrentEntry { get; }

        void GoBack();

        void GoForward();

        void RecordNavigation(IRegionNavigationJournalEntry entry);
    }
}
