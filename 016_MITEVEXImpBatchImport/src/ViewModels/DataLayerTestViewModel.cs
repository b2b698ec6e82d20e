using System.ComponentModel.Composition;
using System.Dynamic;
using Microsoft.Practices.ServiceLocation;
using MITEVEX.Imp.BatchImport.Base;

namespace MITEVEX.Imp.BatchImport.ViewModels
{
    /// <summary>
    /// The DataLayerTest view shows the session values of the shared "DataLayer" object.
    /// </summary>
    [Export]
    public class DataLayerTestViewModel : ViewModelBase
    {
        public dynamic DataLayer
        {
            get { return ServiceLocator.Current.GetInstance<DynamicObject>("DataLayer"); }
        }
    }
}
