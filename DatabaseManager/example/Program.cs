using System;
using DatabaseManager;

namespace Example
{
    public class Device
    {
        public long DeviceIdbw { get; set; }
        public string DeviceName { get; set; }
        public string DeviceText1 { get; set; }
    }

    // Opens the sample database through its ODBC data source, inserts a device, reads the
    // devices back as objects and prints them and the DBMS behind the connection.
    internal static class Program
    {
        private static void Main()
        {
            using (ISqlManager db = new AccessSqlManager("bwdb_Access"))
            {
                db.Open();
                long id = Convert.ToInt64(db.ExecuteScalar("select max(DeviceIdbw) from pDevice")) + 1;
                db.Insert("pDevice", new Device { DeviceIdbw = id, DeviceName = "DEV" + id, DeviceText1 = "example" });

                foreach (var device in db.ExecuteQueryMultiResult("select * from pDevice order by DeviceIdbw").ToValueObjectList<Device>())
                    Console.WriteLine("{0} {1} {2}", device.DeviceIdbw, device.DeviceName, device.DeviceText1);

                bool result;
                Console.WriteLine("DBMS: " + db.DBMSName(out result));
            }
        }
    }
}
