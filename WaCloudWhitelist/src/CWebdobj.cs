/*
 * Calls methods of the WEBDOBJLib webdrawClass component through late binding. The constructor
 * creates one instance, and each method packs its arguments into an object array in the component
 * method's parameter order, then passes that array to Type.InvokeMember along with the method's
 * name. Results come back as object and are turned into a string, an int, a bool or an Array as
 * each method needs. Errors raised inside a call reach the caller wrapped in
 * TargetInvocationException. A method name or argument list the component lacks fails only at run
 * time.
 */
using System;
using System.Globalization;
using System.Reflection;
namespace WaCloudWhitelist
{
    public class CWebdobj
    {
        /// <summary>
        /// Type used to look up members by name; all calls go through it against tObj.
        /// </summary>
        System.Type objType;
        object tObj;

        public CWebdobj()
        {
            objType = typeof(WEBDOBJLib.webdrawClass);
            // The one component instance all calls in this object share; each new CWebdobj creates
            // its own.
            tObj = Activator.CreateInstance(objType);
        }  
        public string GetServerPath()
        {
            // The result is turned into text with ToString rather than cast, so any returned type
            // yields a string.
            return objType.InvokeMember("GetServerPath", BindingFlags.InvokeMethod, null, tObj, null, CultureInfo.InvariantCulture).ToString();
        }       
        public bool IsKernelRunning(string ProjName, string NodeName)
        {
            object[] Param = new object[2] { ProjName, NodeName };
            int ret = (int)objType.InvokeMember("IsKernelRunning", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);

            // Only a result of exactly 1 counts as running; 0, negatives and any other code give
            // false.
            return (1 == ret) ? true : false;
        }
        public int CanAccessNode(string ProjName, string NodeName, string IP, int Port, int Timeout, string RCode)
        {
            object[] Param = new object[6] { ProjName, NodeName, IP, Port, Timeout, RCode };
            // Unlike IsKernelRunning, the raw int code is handed back for the caller to interpret.
            return (int)objType.InvokeMember("CanAccessNode", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }
        public void DeleteArrangeFolder(string ProjName, string NodeName)
        {
            object[] Param = new object[2] { ProjName, NodeName };
            objType.InvokeMember("DeleteArrangeFolder", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }

        public void UpdateProject(string ProjHttpPort, string ProjName, string ProjIP, int ProjTcpPort, int ProjTimeout, string ProjDir)
        {
            // The HTTP port travels as a string while the TCP port and timeout are ints; array
            // order and boxed types have to match the component's parameters.
            object[] Param = new object[6] { ProjHttpPort, ProjName, ProjIP, ProjTcpPort, ProjTimeout,ProjDir  };
            objType.InvokeMember("UpdateProject", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }

        public void UpdateNodeCodeEx(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout,int NodePort2, string NodeNamePrimary, string RCode)
        {
            object[] Param = new object[8] { ProjName, NodeName, NodeIP, NodePort, NodeTimeout, NodePort2, NodeNamePrimary, RCode };
            objType.InvokeMember("UpdateNodeCodeEx", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }

        //This function allows user to remote execute a program to specified web platform
        public void RemoteWinExec(string ProjName, string NodeName, string ExeName)
        {
            object[] Param = new object[3] { ProjName, NodeName, ExeName};
            objType.InvokeMember("RemoteWinExec", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }       

        //This function allows user to arrange a specified node.
        public void ArrangeNode(string ProjName, string NodeName, int ArrangeType)
        {
            object[] Param = new object[3] { ProjName, NodeName, ArrangeType };
            objType.InvokeMember("ArrangeNode", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }
        public void DownloadNode(string ProjName, string NodeName, int DownloadType)
        {
            object[] Param = new object[3] { ProjName, NodeName, DownloadType };
            objType.InvokeMember("DownloadNode", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }
        public void ControlNode(string ProjName, string NodeName, int ControlType)
        {
            object[] Param = new object[3] { ProjName, NodeName, ControlType };
            objType.InvokeMember("ControlNode", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }

        public Array BlowfishEncrypt(string StringOri)
        {
            object[] Param = new object[1] { StringOri };
            // The result is cast to Array without checking its element type here, so callers read
            // the elements in whatever form the component produced.
            return (Array)objType.InvokeMember("BlowfishEncrypt", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }

        public Array BlowfishDecrypt(string StringEnc)
        {
            object[] Param = new object[1] { StringEnc };
            return (Array)objType.InvokeMember("BlowfishDecrypt", BindingFlags.InvokeMethod, null, tObj, Param, CultureInfo.InvariantCulture);
        }
    }
}
