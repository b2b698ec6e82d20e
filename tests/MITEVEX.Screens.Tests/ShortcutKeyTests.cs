using System;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using MITEVEX.Module.Core.Models;
using Xunit;

namespace MITEVEX.Screens.Tests
{
    // The key file as 035 ShortcutKeyHelper.getData reads it. The key grammar itself sits in a class
    // whose interface names a WPF UserControl, which Mono cannot set up, so it is not run here.
    public class ShortcutKeyTests
    {
        [Fact]
        public void ShippedFileNamesAKeyForEveryToolbarCommand()
        {
            KeyList keys;
            using (var reader = new StreamReader(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ShortcutKey.xml")))
            {
                keys = (KeyList)new XmlSerializer(typeof(KeyList)).Deserialize(reader);
            }

            Assert.Equal(new[] { "New", "Save", "Print", "Report", "Upload", "Attached" }, keys.FormList.Select(k => k.name));
            Assert.Equal("Ctrl+S", keys.FormList.Single(k => k.name == "Save").Key);
            Assert.Empty(keys.UserControlList);
        }
    }
}
