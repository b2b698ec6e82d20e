/*
 * Declares conversion of a message for a system and transaction into targetType.
 */
using MITEVEX.Interface.Model;
using System;

namespace MITEVEX.Interface
{
    public interface IMessageAdapter
    {
        object Trans(string systemId, string transId, object msg, Type targetType);
    }
}
