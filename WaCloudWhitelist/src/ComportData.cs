/*
 * Holds one comport's ids, interface name, port number and description within a project node.
 */
namespace WaCloudWhitelist
{
    public class ComportData
    {
        public int ProjID;
        public int ScadaID;
        public int ComportID;
        public string InterfaceName;
        public int ComportNbr;
        public string Description;
    }
}
