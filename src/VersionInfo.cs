using System;
using System.Reflection;
using System.Xml.Serialization;

/* This file is intended for transparent versioning
 * DO NOT CHANGE!
 */


namespace FenriZo
{
    public class VersionInfo
    {

        /// <summary>
        /// Root assembly version
        /// </summary>
        public static Version AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version;
            }
        }


        //----------- COM interop

        public Version iAssemblyVersion
        {
            get { return AssemblyVersion; }
        }

    }
}
