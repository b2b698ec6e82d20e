using System;
using System.IO;
using System.Reflection;

namespace System.Runtime.CompilerServices
{
    [AttributeUsage(AttributeTargets.Method)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace TelraLia.Tests
{
    /// <summary>
    /// The test runner's AppDomain under Mono has a base directory without the trailing separator that a
    /// started program has; the code appends file names to it directly, so the separator is restored
    /// before any test runs.
    /// </summary>
    internal static class ProgramFolder
    {
        [System.Runtime.CompilerServices.ModuleInitializer]
        internal static void Init()
        {
            var noCopy = typeof(AppDomain).GetProperty("SetupInformationNoCopy", BindingFlags.NonPublic | BindingFlags.Instance);
            var setup = noCopy == null ? null : (AppDomainSetup)noCopy.GetValue(AppDomain.CurrentDomain, null);
            if (setup != null && !setup.ApplicationBase.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                setup.ApplicationBase += Path.DirectorySeparatorChar;
            }
        }
    }
}
