/*
 * Defines an invocation-mode enum and a credential-kind enum, each with zero as its default
 * member.
 */
using System.Runtime.CompilerServices;
using System.Net.NetworkInformation;

namespace Microsoft.SW.Common.Routing
{
    public enum InvokeType
    {
        SyncInvoke = 0,
        AsyncInvoke =1
    }

    public enum CredentialType
    {
        None = 0,
        NameAndPassword = 1,
        Token =2
    }
}
