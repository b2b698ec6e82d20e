/*
 * Defines the exception that ConfigHelper raises when a requested configuration element is missing
 * or appears more than once.
 */
using System;

namespace TelraLia.Pub.Config
{
    public class ConfigException : Exception
    {
        public ConfigException() : base()
        {

        }

        public ConfigException(string message)
            : base(message)
        {

        }

        public ConfigException(string message, Exception innerException)
            : base(message, innerException)
        {

        }

    }
}
