/*
 * Emails a generated report file to the recipients configured for that report.
 * directSendMailFromView resolves the requested file under the IIS root's "broadweb" folder and
 * rejects paths outside it or missing files. It then loads the report's mail settings from the
 * configuration database and can convert the file to PDF before handing the record to sendMail.
 * sendMail merges the shared and per-report recipient lists and checks the sender and host before
 * calling sendMailFromSmtp. That method first tries the MailKit sender (MyEmail) and falls back to
 * System.Net.Mail only if that attempt throws. Results come back as localized message text,
 * RptConstant.MAIL_SUCCESS, or an exception message.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using System.ComponentModel.Design;
using System.Net;
using System.Net.Mail;
using System.Net.Security;
using ASPVCOBJLib;

namespace ExlViewer
{
    public class Mail
    {
        /// <summary>
        /// Install root of the application: used to find the IIS root, the configuration database
        /// and the WaRptAgent folder.
        /// </summary>
        private string waPath = "";
        /// <summary>
        /// Only passed on to DAO here.
        /// </summary>
        private string logPath = "";
        MuiMsg msgObj;

        /// <summary>
        /// Server-wide SMTP settings. sendMail puts mainMailTo and mainMailCC ahead of each
        /// report's own recipients.
        /// </summary>
        public struct MainMailSetting
        {
            public string smtpHost;
            public int smtpPort;
            public string userId;
            public string password;
            public string fromAddress;
            public string dispName;
            public string mainMailTo;
            public string mainMailCC;
        }

        /// <summary>
        /// One report's configuration together with its mail settings. The sending path here reads
        /// only szRptName (used as the subject), mailto, ccto, mainMailSetting, listAttachment and
        /// attachmentType.
        /// </summary>
        public struct RptCfgWithMailInfo
        {
            public int nProjNodeIdbw;
            public int nRptId;
            public string szRptName;
            public int nTemplateId;
            public string szTemplateName;
            public string szDesc;
            public int nInterval;
            public int nSpeTimeFmt;
            public int multiTimeOffset;
            public int fileType;//0:xls,1:html,2:pdf
            public bool isYearFileType;
            public int attachmentType;//0:disable,1:enable,2:enable+htmltopdf
            public string mailto;
            public string ccto;
            public MainMailSetting mainMailSetting;
            public List<string> listAttachment;
            public int ODBCType;
            public bool isODBC;
            public int priority;
            public int alarmSortType;
            public int alarmSymbol;
            public string filter;

        }
        public Mail(string webAccessPath, string loggingPath)
        {
            waPath = webAccessPath;
            logPath = loggingPath;
            msgObj = new MuiMsg();
        }
        /// <summary>
        /// Returns message 975 when idbwStr is not an integer. Returns 974 when the file path is
        /// malformed, lies outside broadweb or does not exist. Otherwise returns whatever sendMail
        /// returns.
        /// </summary>
        public string directSendMailFromView(string idbwStr, string reportName, string rptDirPath, string rptFileName)
        {
            string result = msgObj.getMsg(975);

            // 매개변수 체크 <시작>
            int idbw = 0;
            if (Int32.TryParse(idbwStr, out idbw))
            {
                ExlViewer.Utility util = new ExlViewer.Utility();
                string rptBaseDir = Path.Combine(util.getIISRootPath(waPath), "broadweb");
                string rptPath = Path.Combine(rptBaseDir, rptDirPath, rptFileName);
                // Paths coming from the web may use forward slashes; they are normalized to
                // Windows separators before the checks.
                rptPath = rptPath.Replace('/', '\\');

                try
                {
                    // The trailing separator keeps a sibling folder from passing the prefix test.
                    // For example, "C:\web\broadweb2\a.xls" does not start with
                    // "C:\web\broadweb\".
                    rptBaseDir = Path.GetFullPath(rptBaseDir.Replace('/', '\\')).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    // GetFullPath collapses ".." segments. For example, "rpt\..\..\x.xls" resolves
                    // above broadweb and then fails the prefix check below.
                    rptPath = Path.GetFullPath(rptPath);
                }
                catch (Exception)
                {
                    // GetFullPath throws on illegal characters or malformed paths; such input gets
                    // the same answer as a missing file.
                    return msgObj.getMsg(974);
                }
                if (!rptPath.StartsWith(rptBaseDir, StringComparison.OrdinalIgnoreCase)) { return msgObj.getMsg(974); }

                if (!System.IO.File.Exists(rptPath)) { return msgObj.getMsg(974);  }

                ExlViewer.DAO dao = new ExlViewer.DAO(Path.Combine(waPath, RptConstant.configBwCfgMdb), logPath);
                // The mail settings are looked up by the parsed project node number and the report
                // name.
                RptCfgWithMailInfo mailInfo = dao.getRptConfigDetailFromIdbwAndRptName(idbw, reportName);

                if (mailInfo.attachmentType == 2)
                {
                    // The path is quoted so that spaces in it survive as a single argument to
                    // WaRptAgent.exe.
                    util.runSilentProcess(waPath + "/WaRptAgent/", "WaRptAgent.exe", "\"" + rptPath + "\"");
                    // The attachment becomes the same name with a .pdf extension, for example
                    // "...\daily.xls" becomes "...\daily.pdf".
                    rptPath = rptPath.Substring(0, rptPath.LastIndexOf('.')) + ".pdf";
                }

                // Any list loaded from the database is replaced, so only this one file is
                // attached.
                mailInfo.listAttachment = new List<string>();
                mailInfo.listAttachment.Add(rptPath);

                result = sendMail(mailInfo);
            }
            return result;
        }
        /// <summary>
        /// mailsList is never null; null or empty input yields an empty list. Input is split only
        /// when a ';' appears after the first character, so ";a@x" stays one trimmed entry.
        /// "a@x;;b@x;" yields "a@x", "", "b@x", "", and sendMailFromSmtp skips the blank entries.
        /// </summary>
        public void splitMailsToList(string inputMailString, out List<string> mailsList)
        {
            mailsList = new List<string>();
            if (!String.IsNullOrEmpty(inputMailString))
            {
                try
                {
                    if (inputMailString.IndexOf(';') > 0)
                    {
                        string[] tmpMails = inputMailString.Split(';');
                        foreach (string addr in tmpMails)
                        {
                            mailsList.Add(addr.Trim());
                        }
                    }
                    else
                    {
                        mailsList.Add(inputMailString.Trim());
                    }
                }
                catch (Exception)
                { }
            }
        }
        /// <summary>
        /// Recipient order is the shared To list, then the report's mailto; Cc works the same way.
        /// Returns message 972 when the sender or host is missing or the port is negative.
        /// </summary>
        public string sendMail(RptCfgWithMailInfo rptCfgObj)
        {
            string result = msgObj.getMsg(973);
            List<string> toList = new List<string>();
            List<string> ccList = new List<string>();
            List<string> tmpList = new List<string>();

            // 메인 메일 주소 셋팅
            splitMailsToList(rptCfgObj.mainMailSetting.mainMailTo, out tmpList);
            toList.AddRange(tmpList);
            splitMailsToList(rptCfgObj.mailto, out tmpList);
            toList.AddRange(tmpList);
            splitMailsToList(rptCfgObj.mainMailSetting.mainMailCC, out tmpList);
            ccList.AddRange(tmpList);
            splitMailsToList(rptCfgObj.ccto, out tmpList);
            ccList.AddRange(tmpList);

            string fromAddr = rptCfgObj.mainMailSetting.fromAddress;
            string smtpHost = rptCfgObj.mainMailSetting.smtpHost;
            int smtpPort = rptCfgObj.mainMailSetting.smtpPort;
            // Null is checked before the Trim calls below, which would throw on null.
            if (fromAddr == null || smtpHost == null || smtpPort < 0)
            {
                return msgObj.getMsg(972);
            }
            // Port 0 means unset and becomes 25. rptCfgObj is a struct passed by value, so only
            // this copy changes.
            if (smtpPort == 0)
            {
                rptCfgObj.mainMailSetting.smtpPort = 25;
            }

            if (String.IsNullOrEmpty(fromAddr.Trim()) || (String.IsNullOrEmpty(smtpHost.Trim())))
            {
                return msgObj.getMsg(972);
            }
            result = this.sendMailFromSmtp(rptCfgObj.mainMailSetting.fromAddress, rptCfgObj.mainMailSetting.dispName, toList, ccList, rptCfgObj.szRptName,
                                                 rptCfgObj.listAttachment, rptCfgObj.mainMailSetting.smtpHost, rptCfgObj.mainMailSetting.smtpPort, rptCfgObj.mainMailSetting.userId, rptCfgObj.mainMailSetting.password);

            return result;
        }
        
        /// <summary>
        /// Accepts a server certificate only when there are no chain, name or availability errors.
        /// </summary>
        public static bool ValidateServerCertificate(
            object sender,
            System.Security.Cryptography.X509Certificates.X509Certificate certificate,
            System.Security.Cryptography.X509Certificates.X509Chain chain,
            System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        } 

        private string sendMailFromSmtp(string fromAddress, string dispName, List<string> toAddrList, List<string> ccAddrList, string subject, List<string> filePathList, string smtpHost, int port, string userId, string password)
        {
            string returnResult = msgObj.getMsg(971);
            // baseinfo mirrors every accepted recipient and attachment, plus the host, port and
            // credentials, so MyEmail can build its own message from the same data.
            BaseMailInfo baseinfo = new BaseMailInfo();
            MailMessage mailObj = null;
            SmtpClient smtp = null;
            try
            {
                MailAddress from = new MailAddress(fromAddress, dispName);
                mailObj = new MailMessage();

                mailObj.From = from;
                mailObj.Subject = subject;
                baseinfo.from = fromAddress;
                baseinfo.subject = subject;

                // MailAddressCollection.Add throws FormatException on a malformed address. The
                // catch below then returns that exception's message and nothing is sent.
                foreach (string addr in toAddrList)
                {
                    if (addr != null && !String.IsNullOrEmpty(addr.Trim()))
                    {
                        mailObj.To.Add(addr);
                        baseinfo.to.Add(addr);
                    }
                }

                foreach (string addr in ccAddrList)
                {
                    if (addr != null && !String.IsNullOrEmpty(addr.Trim()))
                    {
                        mailObj.CC.Add(addr);
                        baseinfo.cc.Add(addr);
                    }
                }

                foreach (string filePath in filePathList)
                {
                    if (filePath != null && !String.IsNullOrEmpty(filePath.Trim()))
                    {
                        // Attachment opens the file at this point, so a missing file throws here,
                        // before any connection is made.
                        System.Net.Mail.Attachment objAttachment = new System.Net.Mail.Attachment(filePath);
                        mailObj.Attachments.Add(objAttachment);
                        baseinfo.attachments.Add(filePath);
                    }
                }

                // ServicePointManager's callback is process-wide, so it also applies to other TLS
                // connections made through ServicePointManager.
                ServicePointManager.ServerCertificateValidationCallback = new RemoteCertificateValidationCallback(ValidateServerCertificate);
                smtp = new SmtpClient();
                smtp.DeliveryMethod = SmtpDeliveryMethod.Network;
                smtp.UseDefaultCredentials = false;

                WEBDOBJLib.webdraw helperObject = new WEBDOBJLib.webdraw();
                string szBwRootPath = helperObject.GetServerPath();
                StringBuilder sTmp = new StringBuilder(255);
                // Reads the SSL key from the [smtp] section of bwserver.ini in the server path; a
                // missing key returns the empty default.
                GetPrivateProfileString("smtp", "SSL", "", sTmp, 255, szBwRootPath + "\\bwserver.ini");
                string bForceTLS = "1";
                if (sTmp.ToString().Length > 0)
                    bForceTLS = sTmp.ToString();

                // Only the exact value "0" turns SSL off. An empty or absent value, or anything
                // else such as "no", leaves it on.
                if (bForceTLS == "0")
                {
                    smtp.EnableSsl = false;
                }
                else
                {
                    smtp.EnableSsl = true;
                }

                smtp.Host = smtpHost;
                smtp.Port = port;
                baseinfo.host = smtpHost;
                baseinfo.port = port;

                // Credentials are set only when both the user ID and the password are non-empty;
                // otherwise the System.Net.Mail path sends without authenticating.
                if (!String.IsNullOrEmpty(userId) && !String.IsNullOrEmpty(password))
                {
                    smtp.Credentials = new NetworkCredential(userId, password);
                    baseinfo.user = userId;
                    baseinfo.password = password;
                }

                // The MailKit sender runs first. If it throws for any reason, the same message
                // goes out through System.Net.Mail, and a failure there lands in the catch below.
                if (!SendMail(baseinfo))
                {
                    smtp.Send(mailObj);
                    Utility util = new Utility();
                    util.writeLog("Send mail by old dll");
                }
                

                returnResult = RptConstant.MAIL_SUCCESS;
            }
            catch (Exception _exception)
            { new Utility().writeLog(_exception.ToString()); returnResult = _exception.Message;}
            finally
            {
                // Disposing the attachments closes their files.
                if (mailObj != null) { mailObj.Attachments.Dispose(); mailObj.Dispose(); }
                // The finally block runs on both success and failure, so the files stay open only
                // for the duration of this call.
                if (smtp != null) smtp.Dispose();
            }

            return returnResult;
        }

        /// <summary>
        /// Wraps MyEmail so that any exception is logged and reported as false instead of
        /// propagating.
        /// </summary>
        private bool SendMail(BaseMailInfo info)
        {
            bool result = false;
            Utility util = new Utility();
            try
            {
                MyEmail myEmail = new MyEmail(info);
                myEmail.Send();
                util.writeLog("Send Mails TLS12");
                result = true;
            }
            catch (Exception ex)
            {
                util.writeLog(ex.ToString());
            }

            return result;
        }

        /// <summary>
        /// Appends a timestamped entry to WaRptAgentNewLOG.txt in the server path.
        /// FileShare.ReadWrite lets other writers hold the file open at the same time.
        /// </summary>
        public static void writeLog(string someString)
        {

            try
            {
                WEBDOBJLib.webdraw client = new WEBDOBJLib.webdraw();
                string rootPath = client.GetServerPath();
                using (FileStream fs = new FileStream(rootPath + "\\WaRptAgentNewLOG.txt", FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        string data = DateTime.Now.ToShortDateString() + "  " + DateTime.Now.ToShortTimeString() + " : \n" + someString + " \n";
                        writer.WriteLine(data);
                        writer.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Win32 INI reader. It copies at most size characters into retVal and returns the default
        /// when the key is absent.
        /// </summary>
        [DllImport("kernel32")]
        extern private static int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
    }  
}
