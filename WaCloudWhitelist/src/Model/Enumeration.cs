/*
 * Defines ScanType, the integer mode stored in a table's ScanType column: normal, event or both.
 */
namespace WaCloudWhitelist.Model
{
    public class Enumeration
    {
        public enum ScanType:int
        {
            Normal = 0,
            Event = 1,
            Both = 2
        }
    }
}
