using System;
using System.IO;
using System.Reflection;
using System.Text;
using Xunit;

namespace TelraLia.Tray.Tests
{
    public class SetAccessControlTests
    {
        // 042 backs up the machine PATH beside itself (GBK). Under Mono there are no machine
        // variables, so the backup is empty; the new PATH goes into Mono's own registry.
        [Fact]
        public void BacksUpTheMachinePathBesideTheProgram()
        {
            string backup = AppDomain.CurrentDomain.BaseDirectory + "environment_path_bak.txt";
            MethodInfo main = typeof(norlatec.main.SetAccessControl.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            try
            {
                main.Invoke(null, new object[] { new string[0] });
                string expected = Environment.GetEnvironmentVariable("PATH", EnvironmentVariableTarget.Machine) ?? string.Empty;
                Assert.Equal(expected, File.ReadAllText(backup, Encoding.GetEncoding("GBK")));
            }
            finally
            {
                File.Delete(backup);
            }
        }
    }
}
