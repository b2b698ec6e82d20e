// Stand-in for CommonServiceLocator 1.x: Microsoft.Practices.ServiceLocation.ServiceLocator.
// The client names the 1.x namespace; the work is done by the served CommonServiceLocator 2.0.5.
using CommonServiceLocator;

namespace Microsoft.Practices.ServiceLocation
{
    public static class ServiceLocator
    {
        /// <summary>The locator set by the host (throws InvalidOperationException while none is set).</summary>
        public static IServiceLocator Current
        {
            get { return CommonServiceLocator.ServiceLocator.Current; }
        }

        public static bool IsLocationProviderSet
        {
            get { return CommonServiceLocator.ServiceLocator.IsLocationProviderSet; }
        }

        public static void SetLocatorProvider(ServiceLocatorProvider newProvider)
        {
            CommonServiceLocator.ServiceLocator.SetLocatorProvider(newProvider);
        }
    }
}
