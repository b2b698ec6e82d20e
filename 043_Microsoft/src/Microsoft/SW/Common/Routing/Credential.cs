/*
 * Holds a route's credential kind and, for Token, the assembly type name.
 */
namespace Microsoft.SW.Common.Routing
{
    public class Credential
    {
        public CredentialType CrententialType { get; set; }
        public string AssemblyFullTypeName { get; set; }
    }
}
