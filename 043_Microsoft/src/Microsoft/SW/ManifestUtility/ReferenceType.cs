/*
 * Numbered AssemblyRef 0, FileRef 1 and Unknow -1, so a default value reads as AssemblyRef.
 */
namespace Microsoft.SW.ManifestUtility
{
    public enum ReferenceType
    {
        AssemblyRef,
        FileRef,
        Unknow=-1
    }
}
