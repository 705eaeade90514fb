/*
 * Lists the devices attached to one comport of a project node from the pDevice table, sorted by
 * DeviceName, and counts them with the same filter. Each DeviceData gets the three ids from the
 * args dictionary, the row's own columns, and a derived DeviceUID. Get reads every row into a list
 * first and then yields the items one by one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data.Common;

namespace WaCloudWhitelist
{
    public class MDevice : IOperation<DeviceData>
    {
        public IEnumerable<DeviceData> Get(Dictionary<string, object> args, string tb, string device)
        {
            int projID = Convert.ToInt32(args["projID"]);
            int scadaID = Convert.ToInt32(args["scadaID"]);
            int comportID = Convert.ToInt32(args["comportID"]);
            // ORDER BY is appended to the end of the filter text, so encWhere must stay the last
            // part of the statement. Any condition added later has to go before it.
            var encWhere = "ProjIdbw=" + projID + " and ProjNodeIdbw=" + scadaID + " and ComportIdbw=" + comportID + " order by DeviceName";

            var listData = new List<DeviceData>();
            var strSQL = "select DeviceIdbw as DeviceID, DeviceName, DeviceType, Description,ComportNbr from " + "pDevice" + " where " + encWhere;
            // The callback fills listData completely before the loop below yields anything,
            // because a lambda cannot yield.
            SQLCommand<OleSQLFactory>.Instance.FetchRow(strSQL, dr => {
                if (dr.HasRows)
                {
                    while (dr.Read())
                    {
                        var data = new DeviceData();
                        data.ProjID = projID;
                        data.ScadaID = scadaID;
                        data.ComportID = comportID;
                        // The column ordinals follow the select list, with ComportNbr last at
                        // index 4.
                        data.DeviceID = Convert.ToInt32(dr.GetValue(0)); //DeviceIdbw
                        data.DeviceName = Convert.ToString(dr.GetValue(1)); //DeviceName
                        data.DeviceType = Convert.ToString(dr.GetValue(2)); //DeviceType
                        data.Description = Convert.ToString(dr.GetValue(3)); //Description
                        data.ComportNbr = Convert.ToInt32(dr.GetValue(4)); //ComportNbr
                        // The UID is the WaTool.MD5 text of the name with every run of non-letter,
                        // non-digit characters and underscores removed, then "_" and the DeviceID.
                        // For example, hash text "A1-B2" with DeviceID 7 gives "A1B2_7". The id
                        // suffix keeps two devices with the same name distinct.
                        data.DeviceUID = Regex.Replace(WaTool.MD5(data.DeviceName), @"[\W_]+", "") + "_" + data.DeviceID;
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
            int comportID = Convert.ToInt32(args["comportID"]);

            // This uses the same three-column filter as Get but without ORDER BY, which a COUNT
            // does not need.
            var strSQL = "select COUNT(DeviceIdbw) from pDevice where ProjIdbw=" + projID + " and ProjNodeIdbw=" + scadaID + " and ComportIdbw=" + comportID;
            object retData = null;
            int retCount = 0;
            // A failed query is logged and 0 is returned, which callers cannot tell apart from no
            // devices.
            if (SQLCommand<OleSQLFactory>.Instance.Query(strSQL, out retData) == true)
            {
                retCount = Convert.ToInt32(retData);
            }
            else
            {
                WaLogger.Instance.Error("[MDevice.GetCount] Failure to get count of device");
            }
            return retCount;
        }

        public void Create(DeviceData item, string tb)
        {
        }

        public void Update(DeviceData item, string tb)
        {
        }

        public void Delete(DeviceData item, string tb)
        {
        }

        public void Create(DeviceData[] item, string tb)
        {
        }

        public void Update(DeviceData[] item, string tb)
        {
        }

        public void Delete(DeviceData[] item, string tb)
        {
        }
    }
}
