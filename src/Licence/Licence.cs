/*
 * Holds one licence record as plain settable properties: identifiers, package name, descriptive
 * text, creation and edit timestamps with their authors, and a device limit. It has no behavior of
 * its own.
 */
using System;
namespace RalreNor.Licence
{
    /// <summary>
    /// licenca za RalreNor
    /// </summary>
    public class Licence
    {
        //DataBase property-ji
        public Int32 LicenceID { get; set; }
        public string ApiID { get; set; }
        public string AndroidPackageName { get; set; }
        public string LicenceName { get; set; }
        public string Info { get; set; }
        public DateTime LicenceCreationTime { get; set; }
        public DateTime LastEditTime { get; set; }
        public string LicenceCreationAuthor { get; set; }
        public string LastEditAuthor { get; set; }
        public Int32 MaxDeviceCount { get; set; }
    }
}
