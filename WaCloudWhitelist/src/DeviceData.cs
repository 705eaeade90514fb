/*
 * Holds one device's project, node and comport ids, its port number, and its name, type,
 * description and UID.
 */
namespace WaCloudWhitelist
{
    public class DeviceData
    {
        public int ProjID;
        public int ScadaID;
        public int ComportID;
        public int ComportNbr;
        public int DeviceID;
        public string DeviceName;
        public string DeviceType;
        public string Description;
        public string DeviceUID;
    }
}
