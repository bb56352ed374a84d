using System;
using System.Runtime.Serialization;

namespace RalreNor.Licence
{
    /// <summary>
    /// Serialized to JSON by DataContractJsonSerializer during device activation. Each [DataMember]
    /// field name becomes a JSON key, so renaming a field changes what the server receives.
    /// </summary>
    [DataContract]
    public class Device
    {       
        #region public members
        [DataMember]
        public string IMEI;
        [DataMember]
        public string AppVersionName;
        [DataMember]
        public int AppVersionCode;//promenljiva koja predstavlja internu sifru verzije aplikacije
        [DataMember]
        public string SilverGoldInfo;
        [DataMember]
        public DateTime InstallationTime; //datum instalacije aplikacije
        [DataMember]
        public DateTime LicenceActivationTime; //privremeno vreme aktivacije licence        
        [DataMember]
        public string OSVersion; //android version 
        [DataMember]
        public string OSAPILevel; //koji android api
        [DataMember]
        public string DeviceName; //koji tabl/phone je u pitanju
        [DataMember]
        public string ProductName; //koji product je u pitanju
        [DataMember]
        public string UICulture; //koji jezik je izabran     
        [DataMember]
        public bool IsTablet; //da li je uredjaj tablet     
        #endregion

        //screen
        [DataMember]
        public int ScreenSizeX;
        [DataMember]
        public int ScreenSizeY;

        //scale
        [DataMember]
        public float EngineScale;

        //memory & processor
        [DataMember]
        public int AvailableProcessors;
        [DataMember]
        public float FreeMemory;
        [DataMember]
        public float TotalMemory;
        [DataMember]
        public float MaxMemory;

        [DataMember]
        public float MaxHeapSize;

        [DataMember]
        public float LargeHeapSize;

        /// <summary>
        /// Filled by ActivateDevice just before serialization. The server's reply is checked
        /// against these same bytes.
        /// </summary>
        [DataMember]
        public byte[] HashData;

    }
}
