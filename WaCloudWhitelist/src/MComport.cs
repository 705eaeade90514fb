/*
 * Reads the comport rows of one project node from the pComport table and exposes them as
 * ComportData objects, plus a matching row count. Get and GetCount both take projID and scadaID
 * from the args dictionary and filter on the same two columns, so the count matches the number of
 * rows Get yields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;

namespace WaCloudWhitelist
{
    public class MComport : IOperation<ComportData>
    {
        public IEnumerable<ComportData> Get(Dictionary<string, object> args, string tb, string devicename)
        {
            // Get is an iterator, so a missing "projID" or "scadaID" key, or a value Convert
            // cannot turn into an int, throws on the caller's first MoveNext rather than at the
            // call itself.
            int projID = Convert.ToInt32(args["projID"]);
            int scadaID = Convert.ToInt32(args["scadaID"]);

            var listData = new List<ComportData>();
            var strSQL = "select ComportIdbw as ComportID, InterfaceName, ComportNbr, Description " +
                "from pComport where ProjIdbw=" + projID + " and ProjNodeIdbw=" + scadaID;
            // The rows are copied into listData inside the callback because a lambda cannot
            // contain yield return. Enumeration starts only after FetchRow has read the whole
            // result.
            SQLCommand<OleSQLFactory>.Instance.FetchRow(strSQL, dr => {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        var data = new ComportData();
                        data.ProjID = projID;
                        data.ScadaID = scadaID;
                        // The columns are read by position in the SELECT order, so reordering the
                        // select list changes which field gets which value. A DBNull in an int
                        // column makes Convert.ToInt32 throw.
                        data.ComportID = Convert.ToInt32(dr.GetValue(0)); //ComportIdbw
                        data.InterfaceName = Convert.ToString(dr.GetValue(1)); //InterfaceName
                        data.ComportNbr = Convert.ToInt32(dr.GetValue(2)); //ComportNbr
                        data.Description = Convert.ToString(dr.GetValue(3)); //Description
                        listData.Add(data);
                    }
                }
            });
            for (int i = 0; i < listData.Count; i++)
            {
                yield return listData[i];
            }
        }

        public int GetCount(Dictionary<string, object> args, string tb)
        {
            int projID = Convert.ToInt32(args["projID"]);
            int scadaID = Convert.ToInt32(args["scadaID"]);

            var strSQL = "select COUNT(ComportIdbw) from pComport where ProjIdbw=" + projID + " and ProjNodeIdbw=" + scadaID;
            object retData = null;
            int retCount = 0;
            // On a failed query the error is logged and 0 is returned, so an empty table and a
            // failed query look the same to the caller.
            if (SQLCommand<OleSQLFactory>.Instance.Query(strSQL, out retData) == true)
            {
                retCount = Convert.ToInt32(retData);
            }
            else
            {
                WaLogger.Instance.Error("[MComport.GetCount] Failure to get count of comport");
            }
            return retCount;
        }

        public void Create(ComportData item, string tb)
        {
        }

        public void Update(ComportData item, string tb)
        {
        }

        public void Delete(ComportData item, string tb)
        {
        }

        public void Create(ComportData[] item, string tb)
        {
        }

        public void Update(ComportData[] item, string tb)
        {
        }

        public void Delete(ComportData[] item, string tb)
        {
        }
    }
}
