/*
 * Keeps the process-wide clone mode and selection flag and declares the cdecl, UTF-16 entry points
 * of the native engine, along with the callback delegate shapes the engine calls back through.
 * Beside the imports sit a few managed helpers: a numeric dotted-version comparison, registry
 * reads of the BIOS manufacturer and the Windows edition, and a WMI walk from a logical drive to
 * its physical disks. The update path runs in a fixed order. UnzipFileAndCheckSignature clears and
 * refills one fixed folder and passes it to the engine's signature check, and InstallUpdatePackage
 * then starts an executable from that same folder. Delegates handed to the Register and Start
 * imports are marshalled as function pointers, so callers must keep each delegate instance
 * reachable for as long as the engine may call it.
 */
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Management;
using System.Runtime.InteropServices;

namespace PCMigration.Common
{
    /// <summary>
    /// Shared state and the calls into the native migration engine (Wi-Fi, pairing, sockets, the
    /// file tree, transfer, reports). Brand, version and update-package logic is managed.
    /// </summary>
    public static class CommonData
    {
        // The engine library: PCMigrationEngine.dll on Windows. Every import below uses cdecl and
        // UTF-16 strings; stubs/engine/engine.c is a stand-in with the same exports.
        public const string EngineDll = "PCMigrationEngine";

        // Where the update package is unpacked; MainWindow.ClearPCMigrationDir deletes it.
        private const string UpdateDetectedDir = @"C:\ProgramData\Comms\BasicService\DriverUpgrade\Update\Detected\PCMigration";

        // USB and external disks report DriveType.Fixed; WMI tells them apart.
        private const string UsbInterfaceType = "USB";
        /// <summary>
        /// Compared by exact, case-sensitive match against Win32_DiskDrive.MediaType; a disk that
        /// reports a differently worded media type is not treated as external.
        /// </summary>
        private const string ExternalMediaType = "External hard disk media";

        /// <summary>
        /// Public, static and unsynchronised, so every part of the process sees one value; it is
        /// separate from the int the engine receives through SetCloneMode.
        /// </summary>
        public static NewPCPlat cloneMode;

        /// <summary>
        /// Defaults to false until other code sets it; like cloneMode, nothing here guards
        /// concurrent writes.
        /// </summary>
        public static bool selectMode;

        /// <summary>
        /// Passed by value to RecvFileStatusCallback, so its sequential layout must match the
        /// engine's struct field for field.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct RecvDataStatus
        {
            /// <summary>
            /// A 64-bit field, so the native side must declare a matching 8-byte integer or every
            /// later field read would shift.
            /// </summary>
            public long totalFileSize;
        }

        /// <summary>
        /// The first of the five callbacks StartSendFiles takes, in the order size, change, error,
        /// finish, cancel; FileSizeInfo arrives by value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SendFileSizeCallBack(FileSizeInfo fileInfo);

        /// <summary>
        /// The marshaller copies the UTF-16 text into a managed string for the call; fileNameLen
        /// arrives alongside it and is not derived from that copy.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SendFileChangeCallback([MarshalAs(UnmanagedType.LPWStr)] string currentFileName, int fileNameLen);

        /// <summary>
        /// The error code arrives as a plain int, with no enum to interpret it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SendFileErrorCallback(int errorCode);

        // failedRecords: failNum MigrationRecordFileStruct entries.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SendFileFinishCallback(int successNum, int failNum, long sendFileSize, IntPtr failedRecords);

        /// <summary>
        /// Takes no arguments; the cancel notice is the whole message.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void SendFileCancelCallback();

        // A UTF-16 string "name_total_free_" repeated per drive of the new PC.
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void DiskSpaceChangeCallback(IntPtr diskInfo);

        /// <summary>
        /// Receive-side counterpart of SendFileSizeCallBack, and the first of the five callbacks
        /// StartRecvFiles takes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RecvFileStatusCallback(RecvDataStatus status);

        /// <summary>
        /// Same shape as SendFileChangeCallback, so one handler signature can serve both
        /// directions.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RecvFileChangeCallback([MarshalAs(UnmanagedType.LPWStr)] string currentFileName, int fileNameLen);

        /// <summary>
        /// Receive-side twin of SendFileErrorCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RecvFileErrorCallback(int errorCode);

        /// <summary>
        /// Mirrors SendFileFinishCallback. failedRecords is a raw pointer the handler must walk
        /// itself, reading failNum entries.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RecvFileFinishCallback(int successNum, int failNum, long recvFileSize, IntPtr failedRecords);

        /// <summary>
        /// Receive-side twin of SendFileCancelCallback.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void RecvFileCancelCallback();

        /// <summary>
        /// Greater than 0 when a is newer than b, 0 when equal, less than 0 when older. Dotted parts
        /// are compared as numbers ("1.10" is newer than "1.9"); a missing part counts as 0.
        /// </summary>
        public static int CompareVersion(string a, string b)
        {
            // Split never returns an empty array, so a or b as "" gives one empty part, and
            // long.Parse rejects it; a null argument throws before any comparison.
            string[] partsA = a.Split('.');
            string[] partsB = b.Split('.');
            // Loops to the longer length, so "2.0" against "2" reaches i = 1, compares 0 with the
            // padded 0, and returns 0.
            for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
            {
                // Throws FormatException for a part such as "1-beta" or an empty part from "1..2",
                // and OverflowException past long.MaxValue; nothing catches either here.
                long numA = i < partsA.Length ? long.Parse(partsA[i]) : 0;
                long numB = i < partsB.Length ? long.Parse(partsB[i]) : 0;
                // The first differing part decides. For "1.10" against "1.9", i = 0 gives 1 and 1,
                // then i = 1 gives 10 and 9, so the result is 1.
                if (numA != numB)
                {
                    // Only -1, 0 or 1 are ever returned, never the size of the difference.
                    return numA > numB ? 1 : -1;
                }
            }
            // Reached only when every part, padded with zeros, matched.
            return 0;
        }

        /// <summary>
        /// Whether the firmware names Galvorio as the system manufacturer.
        /// </summary>
        public static bool IsGalvorioDevice()
        {
            // OpenSubKey returns null when the key is missing; a using over null is legal, and the
            // null-conditional on the next line covers it.
            using (RegistryKey bios = Registry.LocalMachine.OpenSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
            {
                // The as cast yields null both for a missing value and for a value stored as a
                // non-string registry type.
                string manufacturer = bios?.GetValue("SystemManufacturer") as string;
                // A case-insensitive substring match anywhere in the manufacturer string, so extra
                // words around the name still match.
                return manufacturer != null && manufacturer.IndexOf("Galvorio", StringComparison.OrdinalIgnoreCase) >= 0;
            }
        }

        /// <summary>
        /// Whether the device is used by a business customer: Windows runs an Enterprise edition,
        /// which is sold to organisations only.
        /// </summary>
        public static bool IsConsumerTypeToB()
        {
            // Opened read-only; as above, a missing key leaves windows null and the result false.
            using (RegistryKey windows = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
            {
                // A missing EditionID or one stored as a non-string type gives null and so false.
                string edition = windows?.GetValue("EditionID") as string;
                // A prefix match, ignoring case, so every edition ID that begins with the word
                // matches, including suffixed variants.
                return edition != null && edition.StartsWith("Enterprise", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Whether the drive ("C:") lies on a USB or external hard disk.
        /// </summary>
        public static bool IsMobileHardDisk(string drive)
        {
            // Walks from the logical disk to its partitions through the WMI association class; the
            // drive is expected as a letter and colon with no backslash, and is placed inside the
            // quotes as given.
            string partitionQuery = "ASSOCIATORS OF {Win32_LogicalDisk.DeviceID='" + drive + "'} WHERE AssocClass = Win32_LogicalDiskToPartition";
            // The searcher is disposed on every exit, including the early return below.
            using (var partitions = new ManagementObjectSearcher(partitionQuery))
            {
                // A drive with no partition association, such as a network or virtual drive,
                // yields nothing here, and the method falls through to false.
                foreach (ManagementObject partition in partitions.Get())
                {
                    // Second hop: from each partition's DeviceID to the physical disk that holds
                    // it.
                    string diskQuery = "ASSOCIATORS OF {Win32_DiskPartition.DeviceID='" + partition["DeviceID"] + "'} WHERE AssocClass = Win32_DiskDriveToDiskPartition";
                    // Each inner searcher is disposed before the next partition is queried.
                    using (var disks = new ManagementObjectSearcher(diskQuery))
                    {
                        foreach (ManagementObject disk in disks.Get())
                        {
                            // Equals(object) returns false when the WMI property is null or not a
                            // string, so a missing InterfaceType or MediaType never matches.
                            if (UsbInterfaceType.Equals(disk["InterfaceType"]) || ExternalMediaType.Equals(disk["MediaType"]))
                            {
                                // Returns on the first qualifying disk, so a volume that spans
                                // several disks counts as removable if any one of them does.
                                return true;
                            }
                        }
                    }
                }
            }
            // Also the result when WMI returns no partitions or disks at all.
            return false;
        }

        /// <summary>
        /// Unpacks the update package into UpdateDetectedDir and lets the engine check its signature.
        /// False when either step fails; the caller then deletes the package and the unpacked copy.
        /// </summary>
        public static bool UnzipFileAndCheckSignature(string zipPath)
        {
            // One try covers both the delete and the extract, so a locked file, a missing zipPath
            // or a damaged archive all end in the same logged false.
            try
            {
                // ExtractToDirectory does not overwrite, so a copy left from an earlier run goes first.
                if (Directory.Exists(UpdateDetectedDir))
                {
                    // Recursive delete; it throws if a file inside is still open, and that
                    // exception is caught below.
                    Directory.Delete(UpdateDetectedDir, true);
                }
                // Creates the target folder itself; with the old copy gone, no entry can collide
                // with an earlier file.
                ZipFile.ExtractToDirectory(zipPath, UpdateDetectedDir);
            }
            catch (Exception ex)
            {
                // Logs the whole exception, stack included, through its string form.
                LogTools.LOGGER_ERROR($"unzip update package error = {ex}");
                // Returns before the signature check. Whatever was unpacked before the failure
                // stays on disk.
                return false;
            }
            // Runs outside the try, so an exception from the native call, such as a missing engine
            // library, reaches the caller instead of becoming false.
            return CheckUpdatePackageSignature(UpdateDetectedDir);
        }

        /// <summary>
        /// Starts the installer at the top of the unpacked package; the caller then shuts down.
        /// </summary>
        public static void InstallUpdatePackage()
        {
            // Only the top level is searched, and GetFiles makes no promise about order, so with
            // several executables which one runs is unspecified; it throws if the folder does not
            // exist.
            string installer = Directory.GetFiles(UpdateDetectedDir, "*.exe").FirstOrDefault();
            // With no executable present, nothing happens and nothing reports it.
            if (installer != null)
            {
                // Starts the process and returns at once, without waiting for the installer to
                // finish or checking its exit code.
                Process.Start(installer);
            }
        }

        /// <summary>
        /// Blocks until the new PC sends its first drive string. The engine keeps the returned
        /// buffer, so it is copied and not freed.
        /// </summary>
        public static string RecvMsgFromNewMachine(string msg)
        {
            // PtrToStringUni copies up to the terminating null and returns null for a zero
            // pointer; the native buffer is left untouched.
            return Marshal.PtrToStringUni(RecvMsgFromNewMachineNative(msg));
        }

        /// <summary>
        /// Declared as returning IntPtr, not string, because a string return would make the
        /// marshaller free the engine's buffer with CoTaskMemFree.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode, EntryPoint = "RecvMsgFromNewMachine")]
        private static extern IntPtr RecvMsgFromNewMachineNative(string msg);

        // True when every file of the unpacked package carries a valid signature.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        private static extern bool CheckUpdatePackageSignature(string packageDir);

        // Reports, configuration download and update check (the maker's services).
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReportBasicInfo(int type);

        /// <summary>
        /// Like the other report imports, it returns nothing, so the caller cannot tell whether the
        /// report went out.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReportPCNetworkCardInfo();

        /// <summary>
        /// Four plain values; the caller measures the elapsed time itself.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReportWifiScanResult(int result, int scanCount, long elapsedMs, int errorCode);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReportLoadFileTreeResult(long elapsedMs);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReportAuthResult(int result);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReportSocketConnectFail();

        /// <summary>
        /// mediaType is passed as a UTF-16 string under the import's Unicode charset.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReportDiskInfo(int macType, string mediaType);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void FirstInstallDataReport();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void HieventUploadClient();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void CheckNewVersion();

        /// <summary>
        /// Returns at once with no result; any outcome would have to reach the program another way.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void StartDownloadConfig();

        // 0 = online, 1 = not yet (retry), other = offline.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int CheckNetworkOK();

        // Callback registration.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterPairCallBack(ConnectPairCallBack callback, int macType);

        /// <summary>
        /// Each Register call hands the engine a function pointer built from the delegate, so that
        /// delegate must outlive every later callback.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterSettingMigrationCallback(SettingMigrationCallback callback);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterAppMigrationCallback(AppMigrationCallback callback);

        /// <summary>
        /// SendFileCallback and RecvFileCallback take the same msgType and pointer pair; the
        /// meaning of ptr depends on msgType.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterSendFileCallback(SendFileCallback callback);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterRecvFileCallback(RecvFileCallback callback);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterStorageSpaceCallback(StorageSpaceCallBack callback);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterFileResumeCallback(FileResumeCallback callback);

        /// <summary>
        /// Four delegates in a fixed order; a null delegate marshals as a null function pointer,
        /// which is how the unused second slot can be left empty.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterHmosTranferCallback(NetWorkBreakCallBack netWorkBreak, HmosTransferCallBack unused, TranferCompleteCallBack tranferComplete, FileTotalSizeCallBack fileTotalSize);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RegisterDiskChangeCallback(DiskSpaceChangeCallback callback);

        /// <summary>
        /// Takes only the exit callback, unlike IntSocket, which also takes connect, continue and
        /// break handlers.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void InitControlChannel(AppExitCallback appExit);

        /// <summary>
        /// Four callbacks in positional order; swapping two delegates of the same signature
        /// compiles but routes events to the wrong handler.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void IntSocket(ConnectSuccessCallback connectSuccess, AppExitCallback appExit, ContinueCallback continueTransfer, ConnectBreakCallback connectBreak);

        /// <summary>
        /// I1 is needed because bool otherwise marshals as a four-byte Win32 BOOL, and the engine
        /// returns a one-byte bool.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IntSendSocket(CheckReTransferCallback checkReTransfer, ReTransferCallback reTransfer, UserDataTargetDiskCallback userDataTargetDisk);

        /// <summary>
        /// The five callbacks line up with the send side; all of them must stay reachable until
        /// finish or cancel arrives.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void StartRecvFiles(RecvFileStatusCallback status, RecvFileChangeCallback change, RecvFileErrorCallback error, RecvFileFinishCallback finish, RecvFileCancelCallback cancel);

        /// <summary>
        /// fileTree is the handle from InitFolder, which must still be alive, not yet passed to
        /// UnInit, for the whole transfer.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void StartSendFiles(SendFileSizeCallBack size, SendFileChangeCallback change, SendFileErrorCallback error, SendFileFinishCallback finish, SendFileCancelCallback cancel, IntPtr fileTree);

        // Buffers allocated and read by the caller.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool CheckAppIsRunning(IntPtr runningAppName);

        // deviceNames: count NativeMethods.DeviceName entries; count comes back as the number found.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SacnTargetDevice(IntPtr deviceNames, ref int count, ref int errorCode);

        /// <summary>
        /// Writes into memory the caller provides; the pointer must refer to a buffer laid out as
        /// the engine expects.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetSendChangeFileName(IntPtr transferFileName);

        // diskSizes: count DiskSize entries; count comes back as the number filled.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetAllSelectFilesSize(IntPtr tree, string root, string path, IntPtr diskSizes, ref int count);

        /// <summary>
        /// Call this first: the two counts size the dirs and files arrays that GetOneFolderInfo
        /// fills.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetFolderChildCount(string path, ref int dirCount, ref int fileCount);

        // dirs and files: MapPariNode arrays sized by GetFolderChildCount.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetOneFolderInfo(string path, IntPtr dirs, IntPtr files);

        /// <summary>
        /// taskInfoNode is caller memory; type selects what is gathered.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetAllTaskInfo(IntPtr taskInfoNode, int type);

        // stringList: count StringList entries.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetSelectDirs(IntPtr tree, string root, string path, int count, IntPtr stringList);

        /// <summary>
        /// Same shape as SetSelectDirs, but it clears selection for the named entries under path.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetUnSelectFiles(IntPtr tree, string root, string path, int count, IntPtr stringList);

        // The engine allocates the list; FreeAppShowDataPtr releases it.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern unsafe void GetAppShowList(ref int size, AppData** list);

        /// <summary>
        /// Same contract as GetAppShowList: size comes back by ref and the list is engine memory.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern unsafe void GetBrowserShowList(ref int size, AppData** list);

        /// <summary>
        /// Pass exactly the size the matching Get call returned, or the engine frees the wrong
        /// number of entries.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern unsafe void FreeAppShowDataPtr(AppData** list, int size);

        // The file tree; tree is the handle from InitFolder.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern IntPtr InitFolder();

        /// <summary>
        /// Needs the handle from InitFolder; fixedDiskCount tells the engine how many fixed drives
        /// to expect.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void Init(IntPtr tree, int fixedDiskCount);

        /// <summary>
        /// After this the tree handle must not be passed to any other import.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void UnInit(IntPtr tree);

        /// <summary>
        /// Takes no handle, so it reports on the engine's current build, not on a given tree;
        /// callers poll it.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsBuildTreeFinish();

        /// <summary>
        /// Every ref long and ref int marshals as a pointer to a native 64-bit or 32-bit integer
        /// that the engine writes.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetFolderInfo(IntPtr tree, string root, string path, ref long totalSize, ref int fileNum, ref long selectSize, ref long childSelect, ref int selectedDirNum);

        /// <summary>
        /// Records targetPath for the node at root and path in the given tree.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetTargetPathChange(IntPtr tree, string root, string path, string targetPath);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void FilterUnsupportFiles();

        /// <summary>
        /// The result comes back through the ref argument, not as a return value.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetFolderMaxSelectFileSize(ref long size);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void UnSelectRoot();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void InitAppList();

        /// <summary>
        /// With the Unicode charset the array goes across as UTF-16 string pointers; count should
        /// equal ids.Length, since the engine cannot see the managed length.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetSystemSettings(string[] ids, int count);

        // The user's choice of an app and the root of the new PC's drive it goes to, such as "C:\"
        // (null while the new PC has reported no drives).
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetSelectedApp(string appName, [MarshalAs(UnmanagedType.I1)] bool selected, string targetDrive);

        // The user's choice of a browser whose bookmarks are moved.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetSelectedBrowser(string browserName, [MarshalAs(UnmanagedType.I1)] bool selected);

        /// <summary>
        /// One flag for the whole Wi-Fi settings choice, with no per-network detail.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetSelectedWlanSetting([MarshalAs(UnmanagedType.I1)] bool selected);

        /// <summary>
        /// One-byte bool, matching the engine as the other I1 returns do.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool GetWlanIsShow();

        // Transfer, connection and state.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetSendFileStatus(ref long total, ref long sent, ref long lastSent);

        // Bytes the new PC has received so far in this transfer.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetRecvFileStatus(ref long received);

        // leftTimeMs in milliseconds.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void GetSendFileStatusEx(ref long sent, ref long speed, ref long leftTimeMs);

        /// <summary>
        /// Cancels the send started by StartSendFilesEx.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void CancelSendEx();

        /// <summary>
        /// resume true asks the engine to continue an earlier transfer instead of starting fresh.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void StartSendFilesEx([MarshalAs(UnmanagedType.I1)] bool resume);

        /// <summary>
        /// Takes no arguments; IsSupportWifi160 reports whether the machine supports this mode.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void StartWifi160Transmission();

        /// <summary>
        /// Returns a one-byte success flag; DisconnectHmos is its counterpart.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool ConnectHmos();

        /// <summary>
        /// Returns nothing, so a failed disconnect is not visible here.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void DisconnectHmos();

        // Returns an AuthReturnEnum value; any other value means the peer was not reached.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern int BeginAuth(string pin, int pinLength);

        /// <summary>
        /// Takes the same pin and length pair as BeginAuth.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetSocketBackupPort(string pin, int pinLength);

        /// <summary>
        /// The result arrives later through a registered callback, since this call returns nothing.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void QueryFreeSpace();

        /// <summary>
        /// Stops the engine's reconnect loop; it reports nothing back.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ExitReconnectWifiProc();

        // The three stage calls take StateTransferType values.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetBuildStage(int stage);

        /// <summary>
        /// Takes a StateTransferType value passed as a plain int.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetConnectStage(int stage);

        /// <summary>
        /// Takes a plain int, so a NewPCPlat value from cloneMode would need an explicit cast.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetCloneMode(int mode);

        /// <summary>
        /// The old PC's counterpart to RecvMsgFromNewMachine.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SendMsgToOldMachine(string msg);

        /// <summary>
        /// The drive list is sent as one string.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SendDiskInfoToOldMachine(string diskInfo);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void NotifyServerSendUserPath();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RequestNewPcAppPathInfo();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SendBasicInfoReportToNewMachine();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void NotifyServerContinueTransfer();

        /// <summary>
        /// One-byte bool, so it needs the same I1 mapping as the other engine bool returns.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsControlChannelLive();

        /// <summary>
        /// ReConnectSocket and ReAcceptSocket cover the two ends of a dropped connection.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReConnectSocket();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ReAcceptSocket();

        /// <summary>
        /// Tears down what IntSocket set up.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void UnitSocket();

        /// <summary>
        /// Counterpart to InitControlChannel.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void UnInitControlChannelClient();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void OldMacDisConnect();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void NewMacDisConnect();

        /// <summary>
        /// NotifyNewPcExit and NotifyOldPcExit tell the peer that this side is exiting.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void NotifyNewPcExit();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void NotifyOldPcExit();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void NewPCReturnMainWindow();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void UpdateTransferHistory();

        /// <summary>
        /// The model string is passed as UTF-16.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void SetNewPcModelInfo(string model);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void FinishMigrationApp();

        /// <summary>
        /// InitService and UnInitService are meant to be paired.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void InitService();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void UnInitService();

        // Wi-Fi and hotspot.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ConnectService(string ssid, string pinOrSsid);

        /// <summary>
        /// Returns nothing; scan results come back through other calls.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ScanWifi();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ResetWifi();

        /// <summary>
        /// enable chooses whether the adapter is brought back up after the restart.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RestartWirelessAdapter([MarshalAs(UnmanagedType.I1)] bool enable);

        /// <summary>
        /// Returns a one-byte flag saying whether the switch took effect.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool EnableWifi([MarshalAs(UnmanagedType.I1)] bool on);

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsWifiOn();

        // True when connected to a network this tool did not create.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsConnectedWifi();

        /// <summary>
        /// DisConnectWlan and ConnectOriginWifi are used as a pair to leave a network and return to
        /// the earlier one.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void DisConnectWlan();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void ConnectOriginWifi();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void DeleteProfile();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void RecreateSoftAp();

        /// <summary>
        /// After this, the Wi-Fi imports may no longer work until the library is loaded again.
        /// </summary>
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        public static extern void FreeWifiLibrary();

        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsSupportWifi160();

        // True for a machine without a Wi-Fi module.
        [DllImport(EngineDll, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.I1)]
        public static extern bool IsSupportSimMechine();

        // Windows APIs.
        [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
        public static extern uint ExtractIconEx(string file, int index, IntPtr[] large, IntPtr[] small, uint count);

        /// <summary>
        /// Unlike the engine imports, this Win32 function returns a four-byte BOOL, so it uses
        /// UnmanagedType.Bool, not I1.
        /// </summary>
        [DllImport("kernel32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool GetSystemPowerStatus(ref SYSTEM_POWER_STATUS status);
    }
}
