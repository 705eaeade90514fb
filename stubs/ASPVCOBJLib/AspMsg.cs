// Stand-in for the host's message catalogue COM object (ASPVCOBJLib.AspMsg), which only the host
// installs. Compiled as source into each project that uses it. Plain: the text of a message is
// built from its id.
namespace ASPVCOBJLib
{
    internal class AspMsg
    {
        public string GetTextMsg(short msgID)
        {
            return "Msg" + msgID;
        }
    }
}
