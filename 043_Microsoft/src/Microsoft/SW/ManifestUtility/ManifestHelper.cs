using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.SW.ManifestUtility
{
    /// <summary>
    /// One file of a ClickOnce application manifest: its name, size, download group and kind.
    /// </summary>
    public class ApplicationFile
    {
        public string Name { get; set; }

        public long Size { get; set; }

        public string Group { get; set; }

        public bool Optional { get; set; }

        public ReferenceType ReferenceType { get; set; }
    }

    /// <summary>
    /// The files an application manifest lists.
    /// </summary>
    public class ApplicationManifest
    {
        public ApplicationManifest()
        {
            Files = new List<ApplicationFile>();
        }

        public List<ApplicationFile> Files { get; private set; }
    }

    public static class ManifestHelper
    {
        /// <summary>
        /// Reads a ClickOnce application manifest: installed dependentAssembly elements (codebase)
        /// are assembly references, file elements file references.
        /// </summary>
        public static ApplicationManifest XmlReader2Manifest(XmlReader reader)
        {
            var manifest = new ApplicationManifest();
            // Descendants walks the whole tree in document order, so matches are found at any
            // depth and Files keeps the manifest's order. Only LocalName is compared, so the XML
            // namespace does not matter.
            foreach (XElement e in XDocument.Load(reader).Descendants())
            {
                // A dependentAssembly without a codebase attribute is not added.
                if (e.Name.LocalName == "dependentAssembly" && e.Attribute("codebase") != null)
                {
                    manifest.Files.Add(ToFile(e, (string)e.Attribute("codebase"), ReferenceType.AssemblyRef));
                }
                else if (e.Name.LocalName == "file" && e.Attribute("name") != null)
                {
                    manifest.Files.Add(ToFile(e, (string)e.Attribute("name"), ReferenceType.FileRef));
                }
            }
            return manifest;
        }

        public static BindingList<ApplicationFile> GetFiles(ApplicationManifest manifest)
        {
            // The BindingList gets a copy of the list, so adding or removing rows does not change
            // manifest.Files. The ApplicationFile objects are shared, so edits to a row do show.
            return new BindingList<ApplicationFile>(manifest.Files.ToList());
        }

        private static ApplicationFile ToFile(XElement e, string name, ReferenceType type)
        {
            long size;
            // When size is missing or not a number, TryParse leaves size at 0.
            long.TryParse((string)e.Attribute("size"), out size);
            return new ApplicationFile
            {
                Name = name,
                Size = size,
                Group = (string)e.Attribute("group"),
                Optional = (string)e.Attribute("optional") == "true",
                ReferenceType = type
            };
        }
    }
}
