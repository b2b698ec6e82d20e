/*
 * Holds the CAS login URLs and server path read from config\login.xml under the application base
 * directory.
 */
using Microsoft.SW.Common.XmlUtility;
using System;
using System.IO;

namespace MITEVEX.Module.Core.Login.Models
{
    public class LoginParameters
    {
        private static LoginParameters loginParamaters = null;


        public string CASUrl
        {
            get;
            set;
        }

        public string RedirectUrl
        {
            get;
            set;
        }


        public string ServerPath
        {
            get;
            set;
        }



        public static LoginParameters GetParameter()
        {
            // Caches the first successful read. A failed read leaves the field null, so the next
            // call tries the file again and callers must handle null.
            if (loginParamaters != null)
                return loginParamaters;
            try
            {
                loginParamaters = XmlHelper.ReadXmlFile2Object<LoginParameters>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "config", "login.xml"));
            }
            catch
            {

            }
            return loginParamaters;
        }
    }
}
