/*
 * Holds the list of handler entries loaded from HandlerSetting.xml in the application base
 * directory. Load calls the base class's Load with that path and casts the result.
 */
using System;
using System.Collections.Generic;
using ESBasic.Serialization;

namespace TelraLia.Pub.WebSocketServer.entity
{
    public class HandlerSetting : AgileConfiguration
    {
        public static string ConfigPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory + "HandlerSetting.xml";
            }
        }

        public static HandlerSetting Load()
        {
            return (HandlerSetting)Load(ConfigPath);
        }

        /// <summary>
        /// Starts as an empty list, so FileList is not null unless a setter assigns null.
        /// </summary>
        private IList<Handler> fileList = new List<Handler>();

        public IList<Handler> FileList
        {
            get
            {
                return this.fileList;
            }
            set
            {
                this.fileList = value;
            }
        }
    }
}
