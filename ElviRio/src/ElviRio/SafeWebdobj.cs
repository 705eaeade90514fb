/*
 * Serializes access to one COM webdraw object by taking a lock on _resourceLock around every call.
 * Each call forwards its arguments to the private _tobj and returns its result unchanged. Most
 * operations come in two parts: a private lower-case wrapper does the locking, and a public method
 * in the shadow region, named like the webdraw member, only forwards to that wrapper. A few public
 * methods lock and call _tobj directly. Instances that share one lock object never run their COM
 * calls at the same time, and Dispose or the finalizer releases _tobj once.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using WEBDOBJLib;

namespace ElviRio
{
    /// <summary>
    /// Although the class derives from webdraw, every call shown here goes to the separate _tobj
    /// created in the constructor, never through the inherited webdraw side of this object.
    /// </summary>
    public class SafeWebdobj : webdraw, IDisposable
    {
        /// <summary>
        /// The wrapped COM object, created in each constructor. Dispose releases it but keeps the
        /// reference, so the disposed flag, not a null check, is what stops a second release.
        /// </summary>
        private webdraw _tobj = null;
        /// <summary>
        /// The monitor every wrapper locks. Instances that hold the same object share one queue of
        /// COM calls. It must not be null, because lock on a null reference throws
        /// ArgumentNullException at the first call.
        /// </summary>
        private object _resourceLock;

        /// <summary>
        /// Takes a caller-supplied lock so that several SafeWebdobj instances, or other code, can
        /// be serialized against each other. Each instance still gets its own webdraw in _tobj.
        /// </summary>
        public SafeWebdobj(object resourceLock)
            : base()
        {
            _tobj = new webdraw();
            _resourceLock = resourceLock;
        }

        /// <summary>
        /// With no argument, the name resolves to the static resourceLock field declared in the
        /// shadow region. All instances built this way therefore lock the same object, and their
        /// calls run one at a time across the AppDomain.
        /// </summary>
        public SafeWebdobj()
            : base()
        {
            _tobj = new webdraw();
            // Static field initializers run before any instance constructor, so the static
            // resourceLock already holds an object when it is copied here.
            _resourceLock = resourceLock;
        }

        /// <summary>
        /// Like every wrapper below, this holds the lock for the whole COM call. The lock is
        /// released even when the call throws, because lock expands to Monitor.Enter and
        /// Monitor.Exit inside try/finally.
        /// </summary>
        private void arrangeNode(string ProjName, string NodeName, int ArrangeType)
        {
            lock (_resourceLock)
            {
                _tobj.ArrangeNode(ProjName, NodeName, ArrangeType);
            }
        }

        /// <summary>
        /// The return inside the lock block hands back the COM result after the call completes. The
        /// lock is released on the way out, and the value reaches the caller unchanged.
        /// </summary>
        private int aspCheckOption(string ProjName, string NodeName, int Option)
        {
            lock (_resourceLock)
            {
                return _tobj.AspCheckOption(ProjName, NodeName, Option);
            }
        }

        /// <summary>
        /// FailIfExists is an int, as in the COM signature, and is passed through without being
        /// mapped to or from bool.
        /// </summary>
        private int aspCopyFile(string ExistingFileName, string NewFileName, int FailIfExists)
        {
            lock (_resourceLock)
            {
                return _tobj.AspCopyFile(ExistingFileName, NewFileName, FailIfExists);
            }
        }

        /// <summary>
        /// Void wrappers add no error handling. An exception from the COM call propagates to the
        /// caller once the lock has been released.
        /// </summary>
        private void aspCreateFolder(string FolderName)
        {
            lock (_resourceLock)
            {
                _tobj.AspCreateFolder(FolderName);
            }
        }

        /// <summary>
        /// ExpiredSecond gets no range check here, so zero or negative values reach the COM method
        /// as given.
        /// </summary>
        private void aspDeleteExpiredFiles(string Path, string FileExt, int ExpiredSecond)
        {
            lock (_resourceLock)
            {
                _tobj.AspDeleteExpiredFiles(Path, FileExt, ExpiredSecond);
            }
        }

        private void aspDeleteFile(string FileName)
        {
            lock (_resourceLock)
            {
                _tobj.AspDeleteFile(FileName);
            }
        }

        private void aspDeleteFolder(string FolderName)
        {
            lock (_resourceLock)
            {
                _tobj.AspDeleteFolder(FolderName);
            }
        }

        private void backupNode(string ProjName, string NodeName, string BackupFolder)
        {
            lock (_resourceLock)
            {
                _tobj.BackupNode(ProjName, NodeName, BackupFolder);
            }
        }

        /// <summary>
        /// None of the five strings, IP and AccessCode included, is checked or trimmed before the
        /// COM call.
        /// </summary>
        private void backupNodeFromIP(string IP, string AccessCode, string ProjName, string NodeName, string BackupFolder)
        {
            lock (_resourceLock)
            {
                _tobj.BackupNodeFromIP(IP, AccessCode, ProjName, NodeName, BackupFolder);
            }
        }

        /// <summary>
        /// A public method with no shadow counterpart: it locks and calls _tobj itself. For as long
        /// as the call runs, every other caller on the same lock waits.
        /// </summary>
        public void BwSleep(int msec)
        {
            lock (_resourceLock)
            {
                _tobj.BwSleep(msec);
            }
        }

        /// <summary>
        /// Port, Timeout and SecurityCode are forwarded unchanged. The lock is held for however
        /// long the COM call takes, so other callers on the lock wait out that time as well.
        /// </summary>
        private int canAccessNode(string ProjName, string NodeName, string IP, int Port, int Timeout, string SecurityCode)
        {
            lock (_resourceLock)
            {
                return _tobj.CanAccessNode(ProjName, NodeName, IP, Port, Timeout, SecurityCode);
            }
        }

        /// <summary>
        /// The COM result is returned as object without being inspected or converted here.
        /// </summary>
        private object chkUserInfo(string Username, string Password, string Key, string Level, int Crc)
        {
            lock (_resourceLock)
            {
                return _tobj.ChkUserInfo(Username, Password, Key, Level, Crc);
            }
        }

        private void controlNode(string ProjName, string NodeName, int ControlType)
        {
            lock (_resourceLock)
            {
                _tobj.ControlNode(ProjName, NodeName, ControlType);
            }
        }

        private void createBackupFolder(string FolderName)
        {
            lock (_resourceLock)
            {
                _tobj.CreateBackupFolder(FolderName);
            }
        }

        private void deleteArrangeFolder(string ProjName, string NodeName)
        {
            lock (_resourceLock)
            {
                _tobj.DeleteArrangeFolder(ProjName, NodeName);
            }
        }

        private void deleteBackupFolder(string FolderName)
        {
            lock (_resourceLock)
            {
                _tobj.DeleteBackupFolder(FolderName);
            }
        }

        /// <summary>
        /// DeployType is forwarded as a raw int; this wrapper does not check which values are
        /// valid.
        /// </summary>
        private void deployProject(string WwwRoot, string ProjName, int DeployType)
        {
            lock (_resourceLock)
            {
                _tobj.DeployProject(WwwRoot, ProjName, DeployType);
            }
        }

        /// <summary>
        /// The string result comes straight from the COM method, and nothing here handles an empty
        /// result specially.
        /// </summary>
        private string deviceCheckAddress(string WwwRoot, string DllName, string Address)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceCheckAddress(WwwRoot, DllName, Address);
            }
        }

        /// <summary>
        /// Index is not bounds-checked here. Any out-of-range handling, and the shape of the
        /// returned object, come only from the COM method.
        /// </summary>
        private object deviceGetAddressInfo(string WwwRoot, string DllName, int Index)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceGetAddressInfo(WwwRoot, DllName, Index);
            }
        }

        private string deviceGetBlockAddress(string WwwRoot, string DeviceType, string Address, string Offset)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceGetBlockAddress(WwwRoot, DeviceType, Address, Offset);
            }
        }

        private object deviceGetConvCodeInfo(string WwwRoot, string DllName, int Index)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceGetConvCodeInfo(WwwRoot, DllName, Index);
            }
        }

        private object deviceGetDeviceInfo(string WwwRoot, int Index)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceGetDeviceInfo(WwwRoot, Index);
            }
        }

        private object deviceGetDeviceInfoEx(string WwwRoot, int Type)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceGetDeviceInfoEx(WwwRoot, Type);
            }
        }

        private object deviceGetDeviceInfoNew(string WwwRoot, int Type, string DeviceExist)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceGetDeviceInfoNew(WwwRoot, Type, DeviceExist);
            }
        }

        private object deviceGetDisplayItem(string WwwRoot, int Type, int Index, string DeviceName)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceGetDisplayItem(WwwRoot, Type, Index, DeviceName);
            }
        }

        private object deviceGetInterfaceInfo(string WwwRoot, int Index)
        {
            lock (_resourceLock)
            {
                return _tobj.DeviceGetInterfaceInfo(WwwRoot, Index);
            }
        }

        private void downloadNode(string ProjName, string NodeName, int DownloadType)
        {
            lock (_resourceLock)
            {
                _tobj.DownloadNode(ProjName, NodeName, DownloadType);
            }
        }

        private void downloadSchedulerData(string ProjName, string NodeName, string DataFile)
        {
            lock (_resourceLock)
            {
                _tobj.DownloadSchedulerData(ProjName, NodeName, DataFile);
            }
        }

        private void downloadSchedulerData16(string ProjName, string NodeName, string DataFile)
        {
            lock (_resourceLock)
            {
                _tobj.DownloadSchedulerData16(ProjName, NodeName, DataFile);
            }
        }

        /// <summary>
        /// The Ext variant differs from downloadSchedulerData16 above in returning the COM method's
        /// int result instead of nothing. Both call separate COM members.
        /// </summary>
        private int downloadSchedulerData16Ext(string ProjName, string NodeName, string DataFile)
        {
            lock (_resourceLock)
            {
                return _tobj.DownloadSchedulerData16Ext(ProjName, NodeName, DataFile);
            }
        }

        private int downloadSchedulerDataExt(string ProjName, string NodeName, string DataFile)
        {
            lock (_resourceLock)
            {
                return _tobj.DownloadSchedulerDataExt(ProjName, NodeName, DataFile);
            }
        }

        private object getAdapterIpList(string ProjName, string NodeName, int Type)
        {
            lock (_resourceLock)
            {
                return _tobj.GetAdapterIpList(ProjName, NodeName, Type);
            }
        }

        private string getBuildString(string ProjName, string NodeName)
        {
            lock (_resourceLock)
            {
                return _tobj.GetBuildString(ProjName, NodeName);
            }
        }

        private object getConfigFileList(string ProjName, string NodeName, string FileExt)
        {
            lock (_resourceLock)
            {
                return _tobj.GetConfigFileList(ProjName, NodeName, FileExt);
            }
        }

        /// <summary>
        /// Another public method that locks directly. It forwards the COM string with no caching,
        /// so each call goes back to _tobj.
        /// </summary>
        public string GetLocalIP()
        {
            lock (_resourceLock)
            {
                return _tobj.GetLocalIP();
            }
        }

        public object GetNodeInstallInfo()
        {
            lock (_resourceLock)
            {
                return _tobj.GetNodeInstallInfo();
            }
        }

        /// <summary>
        /// No parameters are passed; the whole result object from _tobj is returned as is.
        /// </summary>
        public object GetProjectNodeInfo()
        {
            lock (_resourceLock)
            {
                return _tobj.GetProjectNodeInfo();
            }
        }

        public string GetServerPath()
        {
            lock (_resourceLock)
            {
                return _tobj.GetServerPath();
            }
        }

        private object getSpeechConfigInfo(string ProjName, string NodeName, int Type, int Code)
        {
            lock (_resourceLock)
            {
                return _tobj.GetSpeechConfigInfo(ProjName, NodeName, Type, Code);
            }
        }

        /// <summary>
        /// The parameter named String is legal because String is a type name, not a keyword. Inside
        /// this method it refers to the input text.
        /// </summary>
        private string getStringEncryption(string String)
        {
            lock (_resourceLock)
            {
                return _tobj.GetStringEncryption(String);
            }
        }

        /// <summary>
        /// TagList and No are forwarded as given, and the returned object is not inspected here.
        /// </summary>
        private object getValueFromNode(string ProjName, string NodeName, string TagList, int No)
        {
            lock (_resourceLock)
            {
                return _tobj.GetValueFromNode(ProjName, NodeName, TagList, No);
            }
        }

        private int hasNodeDownloaded(string ProjName, string NodeName)
        {
            lock (_resourceLock)
            {
                return _tobj.HasNodeDownloaded(ProjName, NodeName);
            }
        }

        /// <summary>
        /// The int result comes straight from the COM object; nothing here turns it into a bool.
        /// </summary>
        public int IsDotNet35Installed()
        {
            lock (_resourceLock)
            {
                return _tobj.IsDotNet35Installed();
            }
        }

        private int isKernelRunning(string ProjName, string NodeName)
        {
            lock (_resourceLock)
            {
                return _tobj.IsKernelRunning(ProjName, NodeName);
            }
        }

        private object isKernelRunningEx(string ProjName, string NodeName)
        {
            lock (_resourceLock)
            {
                return _tobj.IsKernelRunningEx(ProjName, NodeName);
            }
        }

        /// <summary>
        /// size and vt_type go unchecked to the COM method, and the array it builds is returned as
        /// object.
        /// </summary>
        public object NewVariantArray(int size, int vt_type)
        {
            lock (_resourceLock)
            {
                return _tobj.NewVariantArray(size, vt_type);
            }
        }

        /// <summary>
        /// IsUpload is an int flag passed straight through; this wrapper does not pick a direction
        /// itself.
        /// </summary>
        private void remoteFileTransfer(string ProjName, string NodeName, string RemotePath, string LocalPath, string FileName, int IsUpload)
        {
            lock (_resourceLock)
            {
                _tobj.RemoteFileTransfer(ProjName, NodeName, RemotePath, LocalPath, FileName, IsUpload);
            }
        }

        private void remoteWinExec(string ProjName, string NodeName, string CmdLine)
        {
            lock (_resourceLock)
            {
                _tobj.RemoteWinExec(ProjName, NodeName, CmdLine);
            }
        }

        private void renameNode(string ProjName, string NodeName, string NodeNameNew)
        {
            lock (_resourceLock)
            {
                _tobj.RenameNode(ProjName, NodeName, NodeNameNew);
            }
        }

        private void renameProject(string ProjName, string NodeName, string ProjNameNew)
        {
            lock (_resourceLock)
            {
                _tobj.RenameProject(ProjName, NodeName, ProjNameNew);
            }
        }

        private void restoreNode(string ProjName, string NodeName, string BackupFolder)
        {
            lock (_resourceLock)
            {
                _tobj.RestoreNode(ProjName, NodeName, BackupFolder);
            }
        }

        private void restoreNodeToIP(string IP, string AccessCode, string ProjName, string NodeName, string BackupFolder)
        {
            lock (_resourceLock)
            {
                _tobj.RestoreNodeToIP(IP, AccessCode, ProjName, NodeName, BackupFolder);
            }
        }

        private object saveUserInfo(string Username, string Password, string Key, string Level)
        {
            lock (_resourceLock)
            {
                return _tobj.SaveUserInfo(Username, Password, Key, Level);
            }
        }

        private object sendThinClientCommand(string ProjName, string NodeName, string Command, int w, int h, int Type)
        {
            lock (_resourceLock)
            {
                return _tobj.SendThinClientCommand(ProjName, NodeName, Command, w, h, Type);
            }
        }

        private void setSmtpIpList(string ProjName, string IpListName, int Type)
        {
            lock (_resourceLock)
            {
                _tobj.SetSmtpIpList(ProjName, IpListName, Type);
            }
        }

        /// <summary>
        /// The int result of the COM call is returned unchanged, and ValueList is passed as one
        /// string.
        /// </summary>
        private int setValueToNode(string ProjName, string NodeName, string TagList, int No, string ValueList)
        {
            lock (_resourceLock)
            {
                return _tobj.SetValueToNode(ProjName, NodeName, TagList, No, ValueList);
            }
        }

        /// <summary>
        /// A public method that locks directly rather than going through a private wrapper.
        /// </summary>
        public object SrpCheck()
        {
            lock (_resourceLock)
            {
                return _tobj.SrpCheck();
            }
        }

        private int srpEndisable(string name, int enable)
        {
            lock (_resourceLock)
            {
                return _tobj.SrpEndisable(name, enable);
            }
        }

        private object srpGetData(string name)
        {
            lock (_resourceLock)
            {
                return _tobj.SrpGetData(name);
            }
        }

        /// <summary>
        /// updateNode, updateNodeEx and updateNodeCodeEx each call a different COM member. The
        /// extra parameters of the Ex variants are never defaulted or derived from one another
        /// here.
        /// </summary>
        private void updateNode(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2)
        {
            lock (_resourceLock)
            {
                _tobj.UpdateNode(ProjName, NodeName, NodeIP, NodePort, NodeTimeout, NodePort2);
            }
        }

        private void updateNodeCodeEx(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2, string NodeNamePrimary, string SecurityCode)
        {
            lock (_resourceLock)
            {
                _tobj.UpdateNodeCodeEx(ProjName, NodeName, NodeIP, NodePort, NodeTimeout, NodePort2, NodeNamePrimary, SecurityCode);
            }
        }

        private void updateNodeEx(string ProjName, string NodeName, string NodeIP, int NodePort, int NodeTimeout, int NodePort2, string NodeNamePrimary)
        {
            lock (_resourceLock)
            {
                _tobj.UpdateNodeEx(ProjName, NodeName, NodeIP, NodePort, NodeTimeout, NodePort2, NodeNamePrimary);
            }
        }

        private void updateProject(string WwwPort, string ProjName, string ProjIP, int ProjPort, int ProjTimeout, string ProjDir)
        {
            lock (_resourceLock)
            {
                _tobj.UpdateProject(WwwPort, ProjName, ProjIP, ProjPort, ProjTimeout, ProjDir);
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Becomes true only after a release has happened, and is checked before any further
        /// release.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// SuppressFinalize follows the release so the finalizer will not run Dispose(false) on an
        /// object whose COM reference is already gone.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Called from Dispose with true and from the finalizer with false; both paths release the
        /// COM object the same way. A constructor that failed leaves no object to release.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Once disposed is set, a second Dispose, or the finalizer after an explicit Dispose,
            // does nothing.
            if (!disposed && _tobj != null)
            {
                // Releasing under the same lock keeps the release from overlapping a wrapper call
                // another thread is making on _tobj. ReleaseComObject returns the remaining
                // reference count, and the loop repeats until it reaches 0. For example, a count
                // of 2 takes two calls: the first returns 1 and the second returns 0.
                lock (_resourceLock)
                {
                    // COM object release...
                    while (Marshal.ReleaseComObject(_tobj) > 0) { }
                }
                // This is reached only inside the release branch, so an instance whose _tobj is
                // null keeps disposed false and re-checks on every call.
                disposed = true;
            }
        }

        /// <summary>
        /// Runs only if Dispose was never called, because Dispose suppresses finalization. It takes
        /// _resourceLock like any wrapper, so it waits while another thread holds that lock.
        /// </summary>
        ~SafeWebdobj()
        {
            Dispose(false);
        }
        #endregion
        #region shadow
        /// <summary>
        /// The lock shared by every instance made with the parameterless constructor. Being static
        /// readonly, it is created once per AppDomain and never replaced.
        /// </summary>
        private static readonly object resourceLock = new object();
        
        /// <summary>
        /// The public entry points in this region carry the webdraw member names and only forward
        /// to the private wrappers, which do the locking. They add no checks of their own.
        /// </summary>
        public string GetBuildString(String ProjName,String NodeName)
        {
            return getBuildString(ProjName,NodeName);
        }
        public void SetSmtpIpList(String ProjName,String IpListName,int Type)
        {
            setSmtpIpList(ProjName,IpListName,Type);
        }
        public object GetAdapterIpList(String ProjName,String NodeName,int Type)
        {
            return getAdapterIpList(ProjName,NodeName,Type);
        }
        public object GetSpeechConfigInfo(String ProjName,String NodeName,int Type,int Code)
        {
            return getSpeechConfigInfo(ProjName,NodeName,Type,Code);
        }
        public void DownloadSchedulerData(String ProjName,String NodeName,String DataFile)
        {
            downloadSchedulerData(ProjName,NodeName,DataFile);
        }
        public void DownloadSchedulerData16(String ProjName,String NodeName,String DataFile)
        {
            downloadSchedulerData16(ProjName,NodeName,DataFile);
        }
        public void BackupNodeFromIP(String IP,String AccessCode,String ProjName,String NodeName,String BackupFolder)
        {
            backupNodeFromIP(IP,AccessCode,ProjName,NodeName,BackupFolder);
        }
        public void RestoreNodeToIP(String IP,String AccessCode,String ProjName,String NodeName,String BackupFolder)
        {
            restoreNodeToIP(IP,AccessCode,ProjName,NodeName,BackupFolder);
        }
        public int HasNodeDownloaded(String ProjName,String NodeName)
        {
            return hasNodeDownloaded(ProjName,NodeName);
        }
        public object GetConfigFileList(String ProjName,String NodeName,String FileExt)
        {
            return getConfigFileList(ProjName,NodeName,FileExt);
        }
        public void AspDeleteExpiredFiles(String Path,String FileExt,int ExpiredSecond)
        {
            aspDeleteExpiredFiles(Path,FileExt,ExpiredSecond);
        }
        /// <summary>
        /// Returns the int from aspCopyFile unchanged; FailIfExists keeps its int form.
        /// </summary>
        public int AspCopyFile(String ExistingFileName,String NewFileName,int FailIfExists)
        {
            return aspCopyFile(ExistingFileName,NewFileName,FailIfExists);
        }
        public void AspCreateFolder(String FolderName)
        {
            aspCreateFolder(FolderName);
        }
        public void AspDeleteFolder(String FolderName)
        {
            aspDeleteFolder(FolderName);
        }
        public void AspDeleteFile(String FileName)
        {
            aspDeleteFile(FileName);
        }
        public void DeleteArrangeFolder(String ProjName,String NodeName)
        {
            deleteArrangeFolder(ProjName,NodeName);
        }
        public object IsKernelRunningEx(String ProjName,String NodeName)
        {
            return isKernelRunningEx(ProjName,NodeName);
        }
        public int IsKernelRunning(String ProjName,String NodeName)
        {
            return isKernelRunning(ProjName,NodeName);
        }
        /// <summary>
        /// w, h and Type are forwarded untouched. The result object is whatever the COM method
        /// returns.
        /// </summary>
        public object SendThinClientCommand(String ProjName,String NodeName,String Command,int w,int h,int Type)
        {
            return sendThinClientCommand(ProjName,NodeName,Command,w,h,Type);
        }
        public void RemoteWinExec(String ProjName,String NodeName,String CmdLine)
        {
            remoteWinExec(ProjName,NodeName,CmdLine);
        }
        public void RemoteFileTransfer(String ProjName,String NodeName,String RemotePath,String LocalPath,String FileName,int IsUpload)
        {
            remoteFileTransfer(ProjName,NodeName,RemotePath,LocalPath,FileName,IsUpload);
        }
        public void UpdateProject(String WwwPort,String ProjName,String ProjIP,int ProjPort,int ProjTimeout,String ProjDir)
        {
            updateProject(WwwPort,ProjName,ProjIP,ProjPort,ProjTimeout,ProjDir);
        }
        public void UpdateNode(String ProjName,String NodeName,String NodeIP,int NodePort,int NodeTimeout,int NodePort2)
        {
            updateNode(ProjName,NodeName,NodeIP,NodePort,NodeTimeout,NodePort2);
        }
        public void UpdateNodeEx(String ProjName,String NodeName,String NodeIP,int NodePort,int NodeTimeout,int NodePort2,String NodeNamePrimary)
        {
            updateNodeEx(ProjName,NodeName,NodeIP,NodePort,NodeTimeout,NodePort2,NodeNamePrimary);
        }
        public void UpdateNodeCodeEx(String ProjName,String NodeName,String NodeIP,int NodePort,int NodeTimeout,int NodePort2,String NodeNamePrimary,String SecurityCode)
        {
            updateNodeCodeEx(ProjName,NodeName,NodeIP,NodePort,NodeTimeout,NodePort2,NodeNamePrimary,SecurityCode);
        }
        public void CreateBackupFolder(String FolderName)
        {
            createBackupFolder(FolderName);
        }
        public void DeleteBackupFolder(String FolderName)
        {
            deleteBackupFolder(FolderName);
        }
        public void BackupNode(String ProjName,String NodeName,String BackupFolder)
        {
            backupNode(ProjName,NodeName,BackupFolder);
        }
        public void RestoreNode(String ProjName,String NodeName,String BackupFolder)
        {
            restoreNode(ProjName,NodeName,BackupFolder);
        }
        public void RenameProject(String ProjName,String NodeName,String ProjNameNew)
        {
            renameProject(ProjName,NodeName,ProjNameNew);
        }
        public void RenameNode(String ProjName,String NodeName,String NodeNameNew)
        {
            renameNode(ProjName,NodeName,NodeNameNew);
        }
        public void DeployProject(String WwwRoot,String ProjName,int DeployType)
        {
            deployProject(WwwRoot,ProjName,DeployType);
        }
        public void ArrangeNode(String ProjName,String NodeName,int ArrangeType)
        {
            arrangeNode(ProjName,NodeName,ArrangeType);
        }
        public void DownloadNode(String ProjName,String NodeName,int DownloadType)
        {
            downloadNode(ProjName,NodeName,DownloadType);
        }
        public void ControlNode(String ProjName,String NodeName,int ControlType)
        {
            controlNode(ProjName,NodeName,ControlType);
        }
        public object DeviceGetInterfaceInfo(String WwwRoot,int Index)
        {
            return deviceGetInterfaceInfo(WwwRoot,Index);
        }
        public object DeviceGetDeviceInfo(String WwwRoot,int Index)
        {
            return deviceGetDeviceInfo(WwwRoot,Index);
        }
        public object DeviceGetDeviceInfoEx(String WwwRoot,int Type)
        {
            return deviceGetDeviceInfoEx(WwwRoot,Type);
        }
        public object DeviceGetConvCodeInfo(String WwwRoot,String DllName,int Index)
        {
            return deviceGetConvCodeInfo(WwwRoot,DllName,Index);
        }
        public object DeviceGetAddressInfo(String WwwRoot,String DllName,int Index)
        {
            return deviceGetAddressInfo(WwwRoot,DllName,Index);
        }
        public object DeviceGetDeviceInfoNew(String WwwRoot,int Type,String DeviceExist)
        {
            return deviceGetDeviceInfoNew(WwwRoot,Type,DeviceExist);
        }
        public object DeviceGetDisplayItem(String WwwRoot,int Type,int Index,String DeviceName)
        {
            return deviceGetDisplayItem(WwwRoot,Type,Index,DeviceName);
        }
        public String DeviceCheckAddress(String WwwRoot,String DllName,String Address)
        {
            return deviceCheckAddress(WwwRoot,DllName,Address);
        }
        public string DeviceGetBlockAddress(string WwwRoot, string DeviceType, string Address, string Offset)
        {
            return deviceGetBlockAddress(WwwRoot, DeviceType, Address, Offset);
        }
        /// <summary>
        /// Forwards to chkUserInfo. The Crc value is passed as given and is not computed here.
        /// </summary>
        public object ChkUserInfo(String Username,String Password,String Key,String Level,int Crc)
        {
            return chkUserInfo(Username,Password,Key,Level,Crc);
        }
        public object SaveUserInfo(String Username,String Password,String Key,String Level)
        {
            return saveUserInfo(Username,Password,Key,Level);
        }
        public int CanAccessNode(String ProjName,String NodeName,String IP,int Port,int Timeout,String SecurityCode)
        {
            return canAccessNode(ProjName,NodeName,IP,Port,Timeout,SecurityCode);
        }
        public int AspCheckOption(String ProjName,String NodeName,int Option)
        {
            return aspCheckOption(ProjName,NodeName,Option);
        }
        public int DownloadSchedulerDataExt(String ProjName,String NodeName,String DataFile)
        {
            return downloadSchedulerDataExt(ProjName,NodeName,DataFile);
        }
        public int DownloadSchedulerData16Ext(String ProjName,String NodeName,String DataFile)
        {
            return downloadSchedulerData16Ext(ProjName,NodeName,DataFile);
        }
        public object GetValueFromNode(String ProjName,String NodeName,String TagList,int No)
        {
            return getValueFromNode(ProjName,NodeName,TagList,No);
        }
        public int SetValueToNode(String ProjName,String NodeName,String TagList,int No,String ValueList)
        {
            return setValueToNode(ProjName,NodeName,TagList,No,ValueList);
        }
        public String GetStringEncryption(String String)
        {
            return getStringEncryption(String);
        }
        public object SrpGetData(String name)
        {
            return srpGetData(name);
        }
        /// <summary>
        /// Only the parameter name differs (enable_); the value reaches srpEndisable unchanged.
        /// </summary>
        public int SrpEndisable(String name,int enable_)
        {
            return srpEndisable(name,enable_);
        }
        /// <summary>
        /// Unlike the forwarding methods above, this one and the three after it take the lock
        /// themselves and call _tobj directly, with no private wrapper in between.
        /// </summary>
        public object IsWebAccessInstall(String Path,String Key)
        {
            lock (_resourceLock)
            {
                return _tobj.IsWebAccessInstall(Path,Key);
            }
        }
        /// <summary>
        /// Input and output pass through untouched: the COM result is returned as object.
        /// </summary>
        public object BlowfishEncrypt(String StringOri)
        {
            lock (_resourceLock)
            {
                return _tobj.BlowfishEncrypt(StringOri);
            }
        }
        public object BlowfishDecrypt(String StringEnc)
        {
            lock (_resourceLock)
            {
                return _tobj.BlowfishDecrypt(StringEnc);
            }
        }
        /// <summary>
        /// The lock is held for the whole COM call, so no other call on the same lock can proceed
        /// until it returns, however long msec makes it.
        /// </summary>
        public void WaitForProcess(String ProjName,String NodeName,String processName,int msec)
        {
            lock (_resourceLock)
            {
                 _tobj.WaitForProcess(ProjName,NodeName,processName,msec);
            }
        }
        #endregion
    }
}
