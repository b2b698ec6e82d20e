/*
 * Builds the navigation panel from an XML description. On navigation, it fetches the shared
 * DefaultNavigation view, clears its button list and adds one button per child element of the
 * "data" parameter, labelled with that element's title. Clicking a button sets the shell window
 * title and navigates MainRegion to the element's target with a ViewState=Review query. It then
 * loads that element's toolbar views, or removes the default toolbar if it has none. A separate
 * command toggles an arrow glyph and the button height to collapse or expand the list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Dynamic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Practices.Prism;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using System.Xml.Linq;
using MITEVEX.Core.Navigation.Views;

namespace MITEVEX.Core.Navigation.ViewModels
{
    [Export]
    public class DefaultNavigationViewModel : BindableBase, INavigationAware
    {

        // Reference to region manager.
        protected IRegionManager _regionManager;

        /// <summary>
        /// Set from the root element's plugin attribute in OnNavigatedTo.
        /// </summary>
        private string navigationTitle;

        [ImportingConstructor]
        public DefaultNavigationViewModel(IRegionManager regionManager)
        {
            _regionManager = regionManager;
        }

        /// <summary>
        /// Each read of this property creates a new DelegateCommand, whose action runs
        /// ChangePickUpContent.
        /// </summary>
        public ICommand ClickPickLabel
        {
            get
            {
                return (new DelegateCommand(() =>
                {
                    ChangePickUpContent();
                }));
            }
        }

        /// <summary>
        /// Paired with BtnHeight by ChangePickUpContent: "∨" goes with "auto" and "〉" goes with
        /// "0".
        /// </summary>
        private string pickUpContent="∨";
        public string PickUpContent
        {
            get { return pickUpContent; }
            set { 
                pickUpContent = value;
                this.OnPropertyChanged("PickUpContent");
            }
        }

        /// <summary>
        /// Stored as text so it can hold either "auto" or "0".
        /// </summary>
        private string btnHeight="auto";
        public string BtnHeight
        {
            get { return btnHeight; }
            set
            {
                btnHeight = value;
                this.OnPropertyChanged("BtnHeight");
            }
        }


        public string NavigationTitle
        {
            get { return navigationTitle; }
            set
            {
                navigationTitle = value;
                this.OnPropertyChanged("NavigationTitle");
            }
        }

        #region INavigationAware
        /// <summary>
        /// Returning true lets Prism reuse this instance for every navigation request to the view
        /// instead of creating another.
        /// </summary>
        public bool IsNavigationTarget(NavigationContext navigationContext)
        {
            return true;
        }

        public void OnNavigatedFrom(NavigationContext navigationContext)
        {
        }

        public void OnNavigatedTo(NavigationContext navigationContext)
        {
            // Resolves the control exported under the name "DefaultNavigation", which is a shared
            // export, so the same instance is filled on every navigation.
            DefaultNavigation uc = ServiceLocator.Current.GetInstance<DefaultNavigation>("DefaultNavigation");
            // Clearing first means each navigation replaces the earlier buttons rather than adding
            // to them.
            uc.ButtonList.Children.Clear();

            // Without a data parameter, the button list stays empty.
            if (navigationContext.Parameters !=null && navigationContext.Parameters["data"]!=null)
            {

                
                // Expects a root element with a plugin attribute and children that each have title
                // and to elements plus optional toolbar elements with their own to. A missing
                // attribute or element makes the direct .Value read throw.
                XElement root = XDocument.Parse(navigationContext.Parameters["data"]).Root;
                NavigationTitle = root.Attribute("plugin").Value;
                foreach (XElement ele in root.Elements())
                {

                    Button btn = new Button();
                    btn.Content = ele.Element("title").Value;
                    btn.Background = System.Windows.Media.Brushes.Transparent;
                    // The handler captures ele, so each button reads its own element's title and
                    // targets when it is clicked.
                    btn.Click += (o,t) =>
                    {
                        // The shell window is resolved by name and called late-bound, so
                        // setWindowsTitle is only bound at run time.
                        dynamic vs = ServiceLocator.Current.GetInstance<DynamicObject>("SimpleShellWindows");
                        vs.setWindowsTitle(ele.Element("title").Value);                        
                        string nextTo = ele.Element("to").Value;

                        UriQuery uq = new UriQuery();
                        // Example: a to value of "ViewA" gives the relative URI
                        // "ViewA?ViewState=Review".
                        uq.Add("ViewState","Review");
                        this._regionManager.RequestNavigate("MainRegion",new System.Uri(nextTo+uq.ToString(), System.UriKind.Relative));
                        // Each toolbar child requests navigation of ToolbarRegion to its to value,
                        // in document order.
                        foreach (XElement eletoolbar in ele.Elements("toolbar"))
                        {
                            uq = new UriQuery();
                            this._regionManager.RequestNavigate("ToolbarRegion", eletoolbar.Element("to").Value);
                        }
                        // With no toolbar element, only views whose type name matches
                        // DefaultViewToolbar are removed, and other toolbar views stay.
                        if (ele.Element("toolbar") == null)
                        {
                            //清空ToolbarRegion
                            IRegion toolbarRegion = _regionManager.Regions["ToolbarRegion"];
                            // ToList takes a snapshot so that removing views does not alter the
                            // collection being enumerated.
                            foreach (var x in toolbarRegion.Views.ToList())
                            {
                                if (x.GetType().ToString().Equals("MITEVEX.Module.Core.Views.DefaultViewToolbar"))
                                {
                                    toolbarRegion.Remove(x);
                                }
                            }
                            

                        }
                    };
                    uc.ButtonList.Children.Add(btn);
                
                }

            }

        }
        #endregion


        /// <summary>
        /// Toggles between two states. For example, "∨" becomes "〉" with height "0", and "〉"
        /// becomes "∨" with height "auto". Any other glyph value leaves both properties unchanged.
        /// </summary>
        private void ChangePickUpContent()
        {
            if (this.PickUpContent == "〉")
            {
                this.PickUpContent = "∨";
                this.BtnHeight = "auto";
            }
            else if (this.PickUpContent =="∨")
            {
                this.BtnHeight = "0";
                this.PickUpContent = "〉";
            }
        }

    }
}
