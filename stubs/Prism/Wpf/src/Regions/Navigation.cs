// Stand-in for Prism 4 region navigation: NavigationContext, NavigationResult, RegionNavigationService,
// RegionNavigationJournal and RegionNavigationJournalEntry.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommonServiceLocator;

namespace Microsoft.Practices.Prism.Regions
{
    public class NavigationContext
    {
        public NavigationContext(Uri uri)
        {
            string text = uri == null ? "" : uri.OriginalString;
            int q = text.IndexOf('?');
            ViewName = q < 0 ? text : text.Substring(0, q);
            Parameters = new UriQuery(q < 0 ? "" : text.Substring(q));
        }

        /// <summary>The target's name: the URI without its query.</summary>
        public string ViewName { get; private set; }

        public UriQuery Parameters { get; private set; }
    }

    public class NavigationResult
    {
        public NavigationResult(bool? result)
        {
            Result = result;
        }

        public bool? Result { get; private set; }
    }

    public class RegionNavigationJournalEntry : IRegionNavigationJournalEntry
    {
        public Uri Uri { get; set; }

        public override string ToString()
        {
            return Uri == null ? base.ToString() : string.Format("RegionNavigationJournalEntry:'{0}'", Uri);
        }
    }

    /// <summary>Back and forward history of one region's navigation.</summary>
    public class RegionNavigationJournal : IRegionNavigationJournal
    {
        private readonly Stack<IRegionNavigationJournalEntry> backStack = new Stack<IRegionNavigationJournalEntry>();
        private readonly Stack<IRegionNavigationJournalEntry> forwardStack = new Stack<IRegionNavigationJournalEntry>();
        private bool isNavigatingInternal;

        public IRegionNavigationService NavigationTarget { get; set; }

        public IRegionNavigationJournalEntry CurrentEntry { get; private set; }

        public bool CanGoBack
        {
            get { return backStack.Count > 0; }
        }

        public bool CanGoForward
        {
            get { return forwardStack.Count > 0; }
        }

        public void GoBack()
        {
            if (!CanGoBack) return;
            IRegionNavigationJournalEntry entry = backStack.Peek();
            InternalNavigate(entry, () =>
            {
                forwardStack.Push(CurrentEntry);
                CurrentEntry = backStack.Pop();
            });
        }

        public void GoForward()
        {
            if (!CanGoForward) return;
            IRegionNavigationJournalEntry entry = forwardStack.Peek();
            InternalNavigate(entry, () =>
            {
                backStack.Push(CurrentEntry);
                CurrentEntry = forwardStack.Pop();
            });
        }

        public void RecordNavigation(IRegionNavigationJournalEntry entry)
        {
            if (isNavigatingInternal) return;
            if (CurrentEntry != null) backStack.Push(CurrentEntry);
            forwardStack.Clear();
            CurrentEntry = entry;
        }

        private void InternalNavigate(IRegionNavigationJournalEntry entry, Action onSuccess)
        {
            isNavigatingInternal = true;
            try
            {
                NavigationTarget.RequestNavigate(entry.Uri, r =>
                {
                    if (r.Result == true) onSuccess();
                });
            }
            finally
            {
                // Cleared on return, not in the callback as in Prism; this is the same only while
                // the target calls back before returning, as the service here does.
                isNavigatingInternal = false;
            }
        }
    }

    /// <summary>
    /// Navigates a region to a view: the active views are told OnNavigatedFrom; an existing view of
    /// the target's type name that accepts the context is reused, else one is made through the
    /// service locator under the target name; it is activated, recorded and told OnNavigatedTo.
    /// INavigationAware may be the view or its DataContext. Any exception makes the result false.
    /// </summary>
    public class RegionNavigationService : IRegionNavigationService
    {
        public RegionNavigationService()
        {
            Journal = new RegionNavigationJournal { NavigationTarget = this };
        }

        public IRegion Region { get; set; }

        public IRegionNavigationJournal Journal { get; private set; }

        /// <summary>
        /// Unlike Prism, no IConfirmNavigationRequest is asked, no navigation events are raised and
        /// the result keeps no exception.
        /// </summary>
        public void RequestNavigate(Uri target, Action<NavigationResult> navigationCallback)
        {
            if (target == null) throw new ArgumentNullException("target");
            var context = new NavigationContext(target);
            NavigationResult result;
            try
            {
                foreach (object active in Region.ActiveViews.ToList())
                {
                    NotifyNavigationAware(active, n => n.OnNavigatedFrom(context));
                }
                object view = Region.Views.FirstOrDefault(v => IsView(v, context.ViewName) && IsNavigationTarget(v, context));
                if (view == null)
                {
                    view = ServiceLocator.Current.GetInstance<object>(context.ViewName);
                    Region.Add(view);
                }
                Region.Activate(view);
                Journal.RecordNavigation(new RegionNavigationJournalEntry { Uri = target });
                NotifyNavigationAware(view, n => n.OnNavigatedTo(context));
                result = new NavigationResult(true);
            }
            catch (Exception)
            {
                result = new NavigationResult(false);
            }
            // A null callback is skipped; Prism's navigation service throws ArgumentNullException.
            if (navigationCallback != null) navigationCallback(result);
        }

        private static bool IsView(object view, string name)
        {
            return view.GetType().Name == name || view.GetType().FullName == name;
        }

        private static bool IsNavigationTarget(object view, NavigationContext context)
        {
            bool target = true;
            NotifyNavigationAware(view, n => target &= n.IsNavigationTarget(context));
            return target;
        }

        private static void NotifyNavigationAware(object view, Action<INavigationAware> action)
        {
            var aware = view as INavigationAware;
            if (aware != null) action(aware);
            var element = view as FrameworkElement;
            var dataContextAware = element == null ? null : element.DataContext as INavigationAware;
            if (dataContextAware != null && !ReferenceEquals(dataContextAware, aware)) action(dataContextAware);
        }
    }
}
