using System;
using System.Deployment.Application;
using System.Runtime.CompilerServices;

namespace Microsoft.SW.Common.ClickOnce
{
    public static class AppInstallHelper
    {
        /// <summary>
        /// True when the client runs as a ClickOnce network deployment.
        /// </summary>
        public static bool IsClickOnceAppRun
        {
            get
            {
                try
                {
                    return IsNetworkDeployed();
                }
                catch (TypeLoadException)
                {
                    // Mono has no ClickOnce (System.Deployment is empty there).
                    return false;
                }
            }
        }

        /// <summary>
        /// The deployment's update location, null outside ClickOnce.
        /// </summary>
        public static string UpdateLocation
        {
            get { return IsClickOnceAppRun ? CurrentUpdateLocation() : null; }
        }

        /// <summary>
        /// The ClickOnce data directory of the deployment (only while IsClickOnceAppRun).
        /// </summary>
        public static string DataDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return ApplicationDeployment.CurrentDeployment.DataDirectory; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsNetworkDeployed()
        {
            return ApplicationDeployment.IsNetworkDeployed;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string CurrentUpdateLocation()
        {
            return ApplicationDeployment.CurrentDeployment.UpdateLocation.ToString();
        }
    }
}
