/*
 * View model for the area-selection dialog: on construction it loads the area list from the
 * terminal service and preselects an area, and its confirm command closes the window passed in.
 * AppInitViewModel reads SelectedArea once the dialog has closed.
 */
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.ServiceLocation;
using Microsoft.SW.Common.Hardware.Models;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ITerminalSerivces = SW.ITerminalSerivces;

namespace MITEVEX.AppInit.ViewModels
{
    [Export(typeof(AreaSelectionViewModel))]
    public class AreaSelectionViewModel : BindableBase
    {
        #region private fields

        List<Area> areas;
        Area selectedArea;

        #endregion

        #region properties
        public List<Area> Areas
        {
            get { return areas; }
            // Both setters raise PropertyChanged so bound controls refresh; the constructor
            // assigns through them, so those notifications fire too.
            set { areas = value; OnPropertyChanged("Areas"); }
        }
        public Area SelectedArea
        {
            get { return selectedArea; }
            set { selectedArea = value; OnPropertyChanged("SelectedArea"); }
        }

        #endregion

        #region commands
        public DelegateCommand<Window> ConfirmAreaSelectionCommand { get; set; }

        public ICommand ToDelegateCommandThatExecuteNothing
        {
            get
            {
                // Each read of this property returns a new command whose action does nothing.
                return new DelegateCommand(() =>
                {
                    DoNothing();
                });
            }
        }
        #endregion

        #region constructor
        public AreaSelectionViewModel()
        {
            ConfirmAreaSelectionCommand = new DelegateCommand<Window>(ConfirmAreaSelection);

            // The service comes from ServiceLocator, not constructor injection, so the locator
            // must be ready before MEF creates this view model; GetAreaList is called once per
            // instance.
            var service = ServiceLocator.Current.GetInstance<ITerminalSerivces.ITerminalService>("TerminalService");
            Areas = service.GetAreaList();
            // An empty Area is kept when the list is null or empty; otherwise the first area
            // becomes the default.
            SelectedArea = new Area();
            if (Areas != null && Areas.Count > 0)
            {
                SelectedArea = Areas.FirstOrDefault();
            }
        }
        #endregion

        #region private methods
        private void ConfirmAreaSelection(Window currentWindow)
        {
            // Only closes the window; SelectedArea already holds whatever value AppInitViewModel
            // reads afterwards.
            currentWindow.Close();
        }

        public void DoNothing() { }
        #endregion
    }
}
