/*
 * Builds a new status bar view for each import of the "StatusBar" contract and takes its view
 * model from MEF.
 */
using System.ComponentModel.Composition;
using Microsoft.Practices.Prism.Regions;

namespace Microsoft.SW.StatusBar.View
{
	/// <summary>
	/// Interaction logic for StatusBarView.xaml
	/// </summary>
	[Export("StatusBar", typeof(StatusBarView))]
	[PartCreationPolicy(CreationPolicy.NonShared)]
	public partial class StatusBarView
	{
		[ImportingConstructor]
		public StatusBarView(IRegionManager regionManager, ViewModel.StatusBarViewModel vm)
		{
			InitializeComponent();
			// Bindings declared in the view's XAML resolve against this view model.
			DataContext = vm;
		}
	}
}
