/*
 * Serializable record of one tag, as returned by MTag.GetTagData. It holds the tag's name,
 * description, array size, upload and data log flags, deadband, type codes, device and comport
 * ids, and scan type. index groups these records by TypeWA.
 */
using System;
using WaCloudWhitelist.Model;
using static WaCloudWhitelist.Model.Enumeration;


namespace WaCloudWhitelist
{
    [Serializable]
    public class TagData
    {

        public string Name;
        public string Description;

        public int ArraySize;
        public bool BeUploadCloud;
        public double Deadband;
        public int Type; //標籤型態  0類比 1數位 2字串

        public string TypeWA;
        public int DeviceIdbw;
        public int ComportIdbw;
        public bool CloudDataLog;

        public string DeviceName;

        public int ComportNbr;
        public ScanType ScanType;
    }
}
