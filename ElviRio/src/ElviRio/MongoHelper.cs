using System;
using System.Configuration;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Receiver;

namespace ElviRio
{
    /// <summary>
    /// Client of the host's report-value service: one GET of api/reportvalue per report, answered
    /// in JSON with each report tag's timeline and summaries. The service's address is the setting
    /// MongoHelperBaseAddress in the program's .config.
    /// </summary>
    public class MongoHelper
    {
        public class BaseRes<T>
        {
            public int error;
            public string message;
            public T result;
        }

        public class ReportvalueRes
        {
            public Reportvalue[] ReportValue;
        }

        public class Reportvalue
        {
            public int SeqNbr;
            public TimeValue[] TimeLine;
            public string Maximum;
            public bool MaximumEnable;
            public string Minimum;
            public bool MinimumEnable;
            public string Average;
            public bool AverageEnable;
            public string LastValue;
            public bool LastValueEnable;
            public string Total;
            public bool TotalEnable;
        }

        public class TimeValue
        {
            public string Time;
            public string Value;
        }

        public string BaseAddress = ConfigurationManager.AppSettings["MongoHelperBaseAddress"] ?? "http://127.0.0.1:8010/";

        /// <summary>
        /// The values of report rptid of node nid for its type, date and shift; null when the
        /// service can't be reached or answers no JSON. token is sent as the Authorization header.
        /// </summary>
        public BaseRes<ReportvalueRes> GetDataFromAPI(string token, int nid, int rptid, int rptType, DateTime date, int shift, int year, int month)
        {
            string url = BaseAddress.TrimEnd('/') + "/api/reportvalue?nid=" + nid + "&rptid=" + rptid + "&type=" + rptType
                + "&date=" + date.ToString("yyyy-MM-dd") + "&shift=" + shift + "&year=" + year + "&month=" + month;
            try
            {
                using (WebClient client = new WebClient())
                {
                    client.Encoding = Encoding.UTF8;
                    client.Headers[HttpRequestHeader.Authorization] = token;
                    BaseRes<ReportvalueRes> res = JsonConvert.DeserializeObject<BaseRes<ReportvalueRes>>(client.DownloadString(url));
                    if (res != null && res.error != 0)
                    {
                        WaLogger.Instance.Error("[MongoHelper] error " + res.error + " " + res.message);
                    }
                    return res;
                }
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error("[MongoHelper] " + url + " " + ex.Message);
                return null;
            }
        }
    }
}
