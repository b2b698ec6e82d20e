/*
 * Hosts the navigation view as one shared MEF export named "DefaultNavigation". MEF builds it with
 * the imported view model, which becomes its DataContext and later refills this control's
 * ButtonList.
 */
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Commands;
using Microsoft.Practices.Prism.Mvvm;
using Microsoft.Practices.Prism.Regions;
using Microsoft.Practices.ServiceLocation;
using System.Dynamic;
using MITEVEX.Core.Navigation.ViewModels;

namespace MITEVEX.Core.Navigation.Views
{
    [Export("DefaultNavigation")]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public partial class DefaultNavigation : UserControl
    {

        [ImportingConstructor]
        public DefaultNavigation(DefaultNavigationViewModel vm)
        {
            // Runs before the DataContext is set, so the named elements exist when bindings first
            // apply.
            InitializeComponent();
            this.DataContext = vm;
        }

    }
}
