/*
 * Lists configuration load sources, numbered from 1, so a default zero value matches no member.
 */
namespace Microsoft.SW.Common.Configuration
{    
    public enum LoadMethod
    {
        LoadFromSvr = 1,
        LoadFromXml = 2,
        LoadFromJson = 3
    }    
}
