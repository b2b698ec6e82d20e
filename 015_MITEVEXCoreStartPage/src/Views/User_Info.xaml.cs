/*
 * MEF exports this control as "User_Info", builds a new instance for each import and passes in the
 * UserViewModel, which becomes the data context for its bindings.
 */
using System.ComponentModel.Composition;
using System.Windows.Controls;
using MITEVEX.Core.StartPage.ViewModels;

namespace MITEVEX.Core.StartPage.Views
{

    [Export("User_Info")]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public partial class User_Info : UserControl
    {
        [ImportingConstructor]
        public User_Info(UserViewModel vm)
        {
            InitializeComponent();
            DataContext = vm;
        }
    }
}
