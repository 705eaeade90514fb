/*
 * Windows service that, when it starts, sends one GET request to a local HTTP endpoint and throws
 * the response away. Any failure is written to the shared file log, so OnStart still returns
 * normally.
 */
using System;
using System.Net;
using System.ServiceProcess;

namespace WakeUpMqttBrokerReceiver
{
    public partial class Service1 : ServiceBase
    {
        public Service1()
        {
            InitializeComponent();
        }

        protected override void OnStart(string[] args)
        {
            try
            {
                var request = (HttpWebRequest) WebRequest.Create("http://localhost/waconfig/api/version");
                request.Method = "GET";
                // The response is disposed at once to release the connection. Only success or an
                // exception matters, and a non-success status throws and is logged.
                using (HttpWebResponse resp = (HttpWebResponse) request.GetResponse())
                {
                }
            }
            catch (Exception ex)
            {
                WaLogger.Instance.Error(ex.ToString());
            }
        }

        protected override void OnStop()
        {
        }
    }
}
