/*
 * Holds one whitelist row for a tag of a project node: tag and device names, deadband, upload and
 * data log flags, type codes, array size, device and comport ids, and scan type.
 */
using WaCloudWhitelist.Model;
using static WaCloudWhitelist.Model.Enumeration;

namespace WaCloudWhitelist
{
    public class WhitelistData
    {
        public int ProjID;
        public int ScadaID;
        public string TagName;
        public string DeviceName;
        public double Deadband;
        public bool BeUploadCloud;
        public int TagType;
        public int ArraySize;
        public string TagTypeWA;
        public int DeviceIdbw;
        public int ComportIdbw;
        public bool CloudDataLog;
        public ScanType ScanType;
    }
}
