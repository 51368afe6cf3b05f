using System;
using System.Runtime.InteropServices;

namespace PCMigration.Common
{
    // Types that cross the boundary to the native migration engine (CommonData.EngineDll).
    // Enum values and struct layouts are fixed here; stubs/engine/engine.c follows them.
    // Strings are UTF-16, calls and callbacks are cdecl, bool is one byte.

    // NetCallbackMsgType and AppCallbackType share the msgType of AppMigrationCallback, so their
    // values do not overlap.
    public enum NetCallbackMsgType
    {
        APP_BACKUP_PROCESS = 0,
        APP_BACKUP_PART_FINISHED = 1,
    }

    public enum AppCallbackType
    {
        NeedMigrateApps = 2,
        WechatDialog = 3,
        WechatRequestDataPath = 4,
    }

    public enum SettingCallbackType
    {
        OldDataMigrateStart = 0,
        NewDataMigrateStart = 1,
        OldDataMigrateEnd = 2,
        NewDataMigrateEnd = 3,
        GetSettingMigrateResult = 4,
        GetSettingResultSize = 5,
    }

    // pairCode of ConnectPairCallBack.
    public enum ConnectPairEnum
    {
        CreateLowWifiFail = 0,
        CreateHighWifiSuccess = 1,
        CreateHighWifiFail = 2,
        OldMacConnectSuccess = 3,
        PairFail = 4,
        ProtocolNotMatch = 5,
        SocketConnectSuccess = 6,
        SocketConnectFail = 7,
        SocketConnectionPairSuccess = 8,
        ConnectLowWifiFail = 9,
        ConnectHighWifiFail = 10,
        NewMacConnectSuccess = 11,
        NewMacConnectFail = 12,
        ServerConnectLost = 13,
        PinResets = 14,
        ConnectionBreak = 15,
        RePair = 16,
        ReconnectHighWifiSuccess = 17,
        ReconnectHighConnectFail = 18,
        ReconnectHighIpFail = 19,
        ReconnectHighSocketFail = 20,
        OldInitSocketFail = 21,
        ReconnectSuccess = 22,
    }

    // Result of BeginAuth; any other value is a failed connection.
    public enum AuthReturnEnum
    {
        Success = 0,
        DevVersionLower = 1,
        TermVersionLower = 2,
    }

    // Passed to SetBuildStage, SetConnectStage and SetCloneMode.
    public enum StateTransferType
    {
        UNINIT = 0,
        INIT = 1,
        CONNECT = 2,
        DISCONNECT = 3,
        FINISH = 4,
        ADAPTER = 5,
        HMOS = 6,
    }

    // Sent through ReportAuthResult, which also carries BeginAuth results and -1, so it stays
    // clear of those values.
    public enum QualityInfoUpload
    {
        WIFI160_CONNECT_SUCCESS = 100,
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct RunningAppName
    {
        public IntPtr appName;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AppDownload
    {
        public IntPtr appName;
        public int index;
        public int total;
        public int progress;
        // Bytes per second.
        public int speed;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AppFinishStatus
    {
        public IntPtr appName;
        public int downloadStatus;
        public int installStatus;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct SettingResultInfo
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string settingName;
        // 2 = success, otherwise an error code.
        public int resultType;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TransferFileName
    {
        public IntPtr fileName;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct DiskSize
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string disk;
        public long size;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    public struct StringList
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        public string value;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MapPariNode
    {
        public IntPtr mapKey;
        public IntPtr pariKey;
        // Size in bytes.
        public long value;
        // 1 = a folder with subfolders.
        public int hasFolder;
    }

    // Read through AppData* pointers, so it stays unmanaged: isKiddo is a one-byte C# bool.
    [StructLayout(LayoutKind.Sequential)]
    public struct AppData
    {
        public IntPtr appName;
        public IntPtr appIcon;
        public int withData;
        public int supportDataMigrate;
        public bool isKiddo;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct AppDataPath
    {
        public IntPtr sourcePath;
        public IntPtr targetPath;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct TaskInfoNodeStruct
    {
        public int completeNums;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct FileSizeInfo
    {
        public long totalFileSize;
    }

    // One failed file of SendFileFinishCallback.
    [StructLayout(LayoutKind.Sequential)]
    public struct MigrationRecordFileStruct
    {
        // UTF-16 path.
        public IntPtr filePath;
        public int errorCode;
    }

    // The Win32 SYSTEM_POWER_STATUS filled by kernel32 GetSystemPowerStatus.
    [StructLayout(LayoutKind.Sequential)]
    public struct SYSTEM_POWER_STATUS
    {
        public byte ACLineStatus;
        public byte BatteryFlag;
        public byte BatteryLifePercent;
        public byte SystemStatusFlag;
        public int BatteryLifeTime;
        public int BatteryFullLifeTime;
    }

    // Engine callbacks. msgType/ptr pairs are described by the enums above.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SendFileCallback(int msgType, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void RecvFileCallback(int msgType, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AppMigrationCallback(int msgType, IntPtr ptr);

    // For GetSettingResultSize the pointer value itself is the count.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void SettingMigrationCallback(int msgType, IntPtr ptr);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void AppExitCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ContinueCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectBreakCallback();

    // The new PC's server socket has accepted the old PC (first argument of IntSocket).
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectSuccessCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ConnectPairCallBack(int pairCode, [MarshalAs(UnmanagedType.LPWStr)] string msg);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.I1)]
    public delegate bool CheckReTransferCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ReTransferCallback();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UserDataTargetDiskCallback(IntPtr userDataInfo, IntPtr disk);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void StorageSpaceCallBack(long inSD, long exSD, long inSDTotal, [MarshalAs(UnmanagedType.I1)] bool breakTrans);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void NetWorkBreakCallBack();

    // Second callback of RegisterHmosTranferCallback; the program passes none.
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void HmosTransferCallBack();

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void TranferCompleteCallBack(int errCode, long sendFileSize, int appNum, int settingsNum, int bookmarksNum);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FileTotalSizeCallBack(long fileSize);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void FileResumeCallback();
}
