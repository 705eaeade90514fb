/*
 * Fetches localized message text by ID, replacing apostrophes with backticks.
 */
using System;
using ASPVCOBJLib;

namespace ExlViewer
{
    public class MuiMsg
    {
        public string getMsg(short msgID)
        {
            AspMsg msgObj = new AspMsg();
            return msgObj.GetTextMsg(msgID).Replace("'", "`");
        }
    }
}
