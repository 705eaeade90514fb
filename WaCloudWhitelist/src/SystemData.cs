/*
 * Holds one setting of a project node, as a section, key and value, along with its Enable and
 * TakeProjDefault flags.
 */
namespace WaCloudWhitelist
{
    public class SystemData
    {
        public int ProjIdbw { get; set; }
        public int ProjNodeIdbw { get; set; }
        public string Section { get; set; }
        public string Key { get; set; }
        public string Value { get; set; }
        public bool Enable { get; set; }
        public bool TakeProjDefault { get; set; }
    }
}
