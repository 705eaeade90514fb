// Stand-in for the host's node-control COM object (webdobj.webdraw, type library WEBDOBJLib),
// which only the host installs. Compiled as source into each project that uses it. Every member
// that the code calls is here; those that would command a node or the host's kernel are plain
// (they do nothing and answer 0, "" or null). GetServerPath gives the sample host folder (the
// setting BW_HOST_DIR, by default /opt/bwhost), ChkUserInfo is a plain sign-in, and the Blowfish
// members hand on to BouncyCastle's Blowfish with this stand-in's own key.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;

namespace WEBDOBJLib
{
    internal interface Iwebdraw
    {
        void BwSleep(int msec);
        string GetLocalIP();
        object GetNodeInstallInfo();
        object GetProjectNodeInfo();
        string GetServerPath();
        int IsDotNet35Installed();
        object NewVariantArray(int size, int vt_type);
        object SrpCheck();
        string GetBuildString(string ProjName, string NodeName);
        void SetSmtpIpList(string ProjName, string IpListName, int Type);
        object GetAdapterIpList(string ProjName, string NodeName, int Type);
        object GetSpeechConfigInfo(string ProjName, string NodeName, int Type, int Code);
        void DownloadSchedulerData(string ProjName, string NodeName, string DataFile);
        void DownloadSchedulerData16(string ProjName, string NodeName, string DataFile);
        void BackupNodeFromIP(string IP, string AccessCode, string ProjName, string NodeName, string BackupFolder);
        void RestoreNodeToIP(string IP, string AccessCode, string ProjName, string NodeName, string BackupFolder);
        int HasNodeDownloaded(string ProjName, string NodeName);
        object GetConfigFileList(string ProjName, string NodeName, string FileExt);
        void AspDeleteExpiredFiles(string Path, string FileExt, int ExpiredSecond);
        int AspCopyFile(string ExistingFileName, string NewFileName, int FailIfExists);
        void AspCreateFolder(string FolderName);
        void AspDeleteFolder(string FolderName);
        void AspDeleteFile(string FileName);
        void DeleteArrangeFolder(string ProjName, string NodeName);
        object IsKernelRunningEx(string ProjName, string NodeName);
        int IsKernelRunning(string ProjName, string NodeName);
        object SendThinClientCommand(string ProjName, string NodeName, string Command, int w, int h, int Type);
        void RemoteWinExec(string ProjName, string NodeName, string CmdLine);
        void RemoteFileTransfer(string ProjName, string NodeName, string RemotePath, string LocalPath, string FileName, int IsUpload);
        void UpdateProject(string WwwPort, string ProjName, string ProjIP, int ProjPort, int ProjTimeout, string ProjDir);
        void UpdateNode(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2);
        void UpdateNodeEx(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2, string NodeNamePrimary);
        void UpdateNodeCodeEx(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2, string NodeNamePrimary, string SecurityCode);
        void CreateBackupFolder(string FolderName);
        void DeleteBackupFolder(string FolderName);
        void BackupNode(string ProjName, string NodeName, string BackupFolder);
        void RestoreNode(string ProjName, string NodeName, string BackupFolder);
        void RenameProject(string ProjName, string NodeName, string ProjNameNew);
        void RenameNode(string ProjName, string NodeName, string NodeNameNew);
        void DeployProject(string WwwRoot, string ProjName, int DeployType);
        void ArrangeNode(string ProjName, string NodeName, int ArrangeType);
        void DownloadNode(string ProjName, string NodeName, int DownloadType);
        void ControlNode(string ProjName, string NodeName, int ControlType);
        object DeviceGetInterfaceInfo(string WwwRoot, int Index);
        object DeviceGetDeviceInfo(string WwwRoot, int Index);
        object DeviceGetDeviceInfoEx(string WwwRoot, int Type);
        object DeviceGetConvCodeInfo(string WwwRoot, string DllName, int Index);
        object DeviceGetAddressInfo(string WwwRoot, string DllName, int Index);
        object DeviceGetDeviceInfoNew(string WwwRoot, int Type, string DeviceExist);
        object DeviceGetDisplayItem(string WwwRoot, int Type, int Index, string DeviceName);
        string DeviceCheckAddress(string WwwRoot, string DllName, string Address);
        string DeviceGetBlockAddress(string WwwRoot, string DeviceType, string Address, string Offset);
        object ChkUserInfo(string Username, string Password, string Key, string Level, int Crc);
        object SaveUserInfo(string Username, string Password, string Key, string Level);
        int CanAccessNode(string ProjName, string NodeName, string IP, int Port, int Timeout, string SecurityCode);
        int AspCheckOption(string ProjName, string NodeName, int Option);
        int DownloadSchedulerDataExt(string ProjName, string NodeName, string DataFile);
        int DownloadSchedulerData16Ext(string ProjName, string NodeName, string DataFile);
        object GetValueFromNode(string ProjName, string NodeName, string TagList, int No);
        int SetValueToNode(string ProjName, string NodeName, string TagList, int No, string ValueList);
        string GetStringEncryption(string String);
        object SrpGetData(string name);
        int SrpEndisable(string name, int enable_);
        object IsWebAccessInstall(string Path, string Key);
        object BlowfishEncrypt(string StringOri);
        object BlowfishDecrypt(string StringEnc);
        void WaitForProcess(string ProjName, string NodeName, string processName, int msec);
    }

    /// <summary>
    /// `new webdraw()` builds webdrawClass directly, as the CoClass attribute tells the compiler,
    /// so no COM server is created or registered for it.
    /// </summary>
    [ComImport, Guid("5A0C7C5E-0B7B-4B8C-9C39-8E1F35D43A10"), CoClass(typeof(webdrawClass))]
    internal interface webdraw : Iwebdraw
    {
    }

    internal class webdrawClass : webdraw
    {
        private static readonly string HostDir = Environment.GetEnvironmentVariable("BW_HOST_DIR") ?? "/opt/bwhost";
        private static readonly byte[] BlowfishKey = Encoding.ASCII.GetBytes("webdraw stand-in");

        // Hex text of the UTF-8 bytes, ECB with PKCS7 padding.
        private static string Blowfish(bool encrypt, string text)
        {
            var cipher = new PaddedBufferedBlockCipher(new BlowfishEngine(), new Pkcs7Padding());
            cipher.Init(encrypt, new KeyParameter(BlowfishKey));
            var input = encrypt ? Encoding.UTF8.GetBytes(text) : Hex.Decode(text);
            var output = cipher.DoFinal(input);
            return encrypt ? Hex.ToHexString(output) : Encoding.UTF8.GetString(output);
        }

        public void BwSleep(int msec) { }

        public string GetLocalIP()
        {
            return "";
        }

        public object GetNodeInstallInfo()
        {
            return null;
        }

        public object GetProjectNodeInfo()
        {
            return null;
        }

        public string GetServerPath()
        {
            return HostDir;
        }

        public int IsDotNet35Installed()
        {
            return 0;
        }

        public object NewVariantArray(int size, int vt_type)
        {
            return null;
        }

        public object SrpCheck()
        {
            return null;
        }

        public string GetBuildString(string ProjName, string NodeName)
        {
            return "";
        }

        public void SetSmtpIpList(string ProjName, string IpListName, int Type) { }

        public object GetAdapterIpList(string ProjName, string NodeName, int Type)
        {
            return null;
        }

        public object GetSpeechConfigInfo(string ProjName, string NodeName, int Type, int Code)
        {
            return null;
        }

        public void DownloadSchedulerData(string ProjName, string NodeName, string DataFile) { }

        public void DownloadSchedulerData16(string ProjName, string NodeName, string DataFile) { }

        public void BackupNodeFromIP(string IP, string AccessCode, string ProjName, string NodeName, string BackupFolder) { }

        public void RestoreNodeToIP(string IP, string AccessCode, string ProjName, string NodeName, string BackupFolder) { }

        public int HasNodeDownloaded(string ProjName, string NodeName)
        {
            return 0;
        }

        public object GetConfigFileList(string ProjName, string NodeName, string FileExt)
        {
            return null;
        }

        public void AspDeleteExpiredFiles(string Path, string FileExt, int ExpiredSecond) { }

        public int AspCopyFile(string ExistingFileName, string NewFileName, int FailIfExists)
        {
            return 0;
        }

        public void AspCreateFolder(string FolderName) { }

        public void AspDeleteFolder(string FolderName) { }

        public void AspDeleteFile(string FileName) { }

        public void DeleteArrangeFolder(string ProjName, string NodeName) { }

        public object IsKernelRunningEx(string ProjName, string NodeName)
        {
            return null;
        }

        public int IsKernelRunning(string ProjName, string NodeName)
        {
            return 0;
        }

        public object SendThinClientCommand(string ProjName, string NodeName, string Command, int w, int h, int Type)
        {
            return null;
        }

        public void RemoteWinExec(string ProjName, string NodeName, string CmdLine) { }

        public void RemoteFileTransfer(string ProjName, string NodeName, string RemotePath, string LocalPath, string FileName, int IsUpload) { }

        public void UpdateProject(string WwwPort, string ProjName, string ProjIP, int ProjPort, int ProjTimeout, string ProjDir) { }

        public void UpdateNode(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2) { }

        public void UpdateNodeEx(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2, string NodeNamePrimary) { }

        public void UpdateNodeCodeEx(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2, string NodeNamePrimary, string SecurityCode) { }

        public void CreateBackupFolder(string FolderName) { }

        public void DeleteBackupFolder(string FolderName) { }

        public void BackupNode(string ProjName, string NodeName, string BackupFolder) { }

        public void RestoreNode(string ProjName, string NodeName, string BackupFolder) { }

        public void RenameProject(string ProjName, string NodeName, string ProjNameNew) { }

        public void RenameNode(string ProjName, string NodeName, string NodeNameNew) { }

        public void DeployProject(string WwwRoot, string ProjName, int DeployType) { }

        public void ArrangeNode(string ProjName, string NodeName, int ArrangeType) { }

        public void DownloadNode(string ProjName, string NodeName, int DownloadType) { }

        public void ControlNode(string ProjName, string NodeName, int ControlType) { }

        public object DeviceGetInterfaceInfo(string WwwRoot, int Index)
        {
            return null;
        }

        public object DeviceGetDeviceInfo(string WwwRoot, int Index)
        {
            return null;
        }

        public object DeviceGetDeviceInfoEx(string WwwRoot, int Type)
        {
            return null;
        }

        public object DeviceGetConvCodeInfo(string WwwRoot, string DllName, int Index)
        {
            return null;
        }

        public object DeviceGetAddressInfo(string WwwRoot, string DllName, int Index)
        {
            return null;
        }

        public object DeviceGetDeviceInfoNew(string WwwRoot, int Type, string DeviceExist)
        {
            return null;
        }

        public object DeviceGetDisplayItem(string WwwRoot, int Type, int Index, string DeviceName)
        {
            return null;
        }

        public string DeviceCheckAddress(string WwwRoot, string DllName, string Address)
        {
            return "";
        }

        public string DeviceGetBlockAddress(string WwwRoot, string DeviceType, string Address, string Offset)
        {
            return "";
        }

        public object ChkUserInfo(string Username, string Password, string Key, string Level, int Crc)
        {
            // Plain sign-in: the password as pUserPassword holds it, undecoded.
            return new object[] { Password, Level };
        }

        public object SaveUserInfo(string Username, string Password, string Key, string Level)
        {
            return null;
        }

        public int CanAccessNode(string ProjName, string NodeName, string IP, int Port, int Timeout, string SecurityCode)
        {
            return 1;
        }

        public int AspCheckOption(string ProjName, string NodeName, int Option)
        {
            return 0;
        }

        public int DownloadSchedulerDataExt(string ProjName, string NodeName, string DataFile)
        {
            return 0;
        }

        public int DownloadSchedulerData16Ext(string ProjName, string NodeName, string DataFile)
        {
            return 0;
        }

        public object GetValueFromNode(string ProjName, string NodeName, string TagList, int No)
        {
            return null;
        }

        public int SetValueToNode(string ProjName, string NodeName, string TagList, int No, string ValueList)
        {
            return 0;
        }

        public string GetStringEncryption(string String)
        {
            return "";
        }

        public object SrpGetData(string name)
        {
            return null;
        }

        public int SrpEndisable(string name, int enable_)
        {
            return 0;
        }

        public object IsWebAccessInstall(string Path, string Key)
        {
            return null;
        }

        public object BlowfishEncrypt(string StringOri)
        {
            return new object[] { 0, Blowfish(true, StringOri) };
        }

        public object BlowfishDecrypt(string StringEnc)
        {
            return new object[] { 0, Blowfish(false, StringEnc) };
        }

        public void WaitForProcess(string ProjName, string NodeName, string processName, int msec) { }
    }
}
