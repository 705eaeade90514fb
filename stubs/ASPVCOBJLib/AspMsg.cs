// Stand-in for the host's message catalogue COM object (ASPVCOBJLib.AspMsg), which only the host
// installs. Compiled as source into each project that uses it. Plain: the text of a message is
// built from its id, with the placeholders that the callers fill: 1335 (split on %s, the file
// name before the first, the refused characters at the second) and 3210 (a name at %s).
namespace ASPVCOBJLib
{
    internal class AspMsg
    {
        public string GetTextMsg(short msgID)
        {
            if (msgID == 1335)
            {
                return "%s: Msg1335 %s.";
            }
            if (msgID == 3210)
            {
                return "%s: Msg3210";
            }
            return "Msg" + msgID;
        }
    }
}
