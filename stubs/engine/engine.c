/*
 * Stand-in for the native migration engine (library "PCMigrationEngine").
 *
 * The real engine (Wi-Fi hotspot and scan, pairing, sockets, the file tree, file/app/setting
 * transfer, reports to the maker's services) is not part of this project. This file exports every
 * function src/Common/CommonData.cs imports from it, with the same names, parameters and cdecl
 * calling convention, and does the plain thing so the program's own code runs: Wi-Fi is on and not
 * connected elsewhere, no peer is found, lists and trees are empty, nothing is sent, reports are
 * accepted and dropped, callbacks are stored and never invoked, the user's choice of apps and
 * browsers is kept, and an update package is refused because its signature cannot be checked
 * here.
 *
 * Strings are UTF-16 (uint16_t), bool is one byte, struct layouts follow src/Common/EngineTypes.cs
 * and NativeMethods.DeviceName.
 *
 * Linux:   gcc -shared -fPIC -o libPCMigrationEngine.so stubs/engine/engine.c
 * Windows: x86_64-w64-mingw32-gcc -shared -o PCMigrationEngine.dll stubs/engine/engine.c
 */
#include <stdbool.h>
#include <stdint.h>

#ifdef _WIN32
#define EXPORT __declspec(dllexport)
#define CALL __cdecl
#else
#define EXPORT
#define CALL
#endif

typedef uint16_t wchar16;
typedef void (CALL *Callback)(void);

typedef struct { const wchar16 *appName; } RunningAppName;
typedef struct { wchar16 wifiName[64]; wchar16 devName[64]; int pcPlat; } DeviceName;
typedef struct { const wchar16 *fileName; } TransferFileName;
typedef struct { const wchar16 *disk; int64_t size; } DiskSize;
typedef struct { const wchar16 *value; } StringList;
typedef struct { const wchar16 *mapKey; const wchar16 *pariKey; int64_t value; int hasFolder; } MapPariNode;
typedef struct { const wchar16 *appName; const wchar16 *appIcon; int withData; int supportDataMigrate; bool isKiddo; } AppData;
typedef struct { int completeNums; } TaskInfoNodeStruct;

static const wchar16 emptyString[1] = { 0 };
/* InitFolder hands out the address of this as the tree handle. */
static int fileTree;

/* Registered callbacks, kept as a real engine would keep them; none is ever called. */
static Callback pairCallback, settingCallback, appCallback, sendFileCallback, recvFileCallback;
static Callback storageSpaceCallback, fileResumeCallback, diskChangeCallback, appExitCallback;
static Callback hmosCallbacks[4], socketCallbacks[4], sendSocketCallbacks[3];
static Callback recvCallbacks[5], sendCallbacks[5];

/* Update package, reports, configuration, update check. */
EXPORT bool CALL CheckUpdatePackageSignature(const wchar16 *packageDir) { (void)packageDir; return false; }
EXPORT void CALL ReportBasicInfo(int type) { (void)type; }
EXPORT void CALL ReportPCNetworkCardInfo(void) {}
EXPORT void CALL ReportWifiScanResult(int result, int scanCount, int64_t elapsedMs, int errorCode) { (void)result; (void)scanCount; (void)elapsedMs; (void)errorCode; }
EXPORT void CALL ReportLoadFileTreeResult(int64_t elapsedMs) { (void)elapsedMs; }
EXPORT void CALL ReportAuthResult(int result) { (void)result; }
EXPORT void CALL ReportSocketConnectFail(void) {}
EXPORT void CALL ReportDiskInfo(int macType, const wchar16 *mediaType) { (void)macType; (void)mediaType; }
EXPORT void CALL FirstInstallDataReport(void) {}
EXPORT void CALL HieventUploadClient(void) {}
EXPORT void CALL CheckNewVersion(void) {}
EXPORT void CALL StartDownloadConfig(void) {}
/* 2: no service is reachable from the stand-in. */
EXPORT int CALL CheckNetworkOK(void) { return 2; }

/* Callback registration. */
EXPORT void CALL RegisterPairCallBack(Callback cb, int macType) { pairCallback = cb; (void)macType; }
EXPORT void CALL RegisterSettingMigrationCallback(Callback cb) { settingCallback = cb; }
EXPORT void CALL RegisterAppMigrationCallback(Callback cb) { appCallback = cb; }
EXPORT void CALL RegisterSendFileCallback(Callback cb) { sendFileCallback = cb; }
EXPORT void CALL RegisterRecvFileCallback(Callback cb) { recvFileCallback = cb; }
EXPORT void CALL RegisterStorageSpaceCallback(Callback cb) { storageSpaceCallback = cb; }
EXPORT void CALL RegisterFileResumeCallback(Callback cb) { fileResumeCallback = cb; }
EXPORT void CALL RegisterHmosTranferCallback(Callback netWorkBreak, Callback unused, Callback tranferComplete, Callback fileTotalSize)
{
    hmosCallbacks[0] = netWorkBreak; hmosCallbacks[1] = unused; hmosCallbacks[2] = tranferComplete; hmosCallbacks[3] = fileTotalSize;
}
EXPORT void CALL RegisterDiskChangeCallback(Callback cb) { diskChangeCallback = cb; }
EXPORT void CALL InitControlChannel(Callback appExit) { appExitCallback = appExit; }
EXPORT void CALL IntSocket(Callback connectSuccess, Callback appExit, Callback continueTransfer, Callback connectBreak)
{
    socketCallbacks[0] = connectSuccess; socketCallbacks[1] = appExit; socketCallbacks[2] = continueTransfer; socketCallbacks[3] = connectBreak;
}
/* No peer, so no send channel. */
EXPORT bool CALL IntSendSocket(Callback checkReTransfer, Callback reTransfer, Callback userDataTargetDisk)
{
    sendSocketCallbacks[0] = checkReTransfer; sendSocketCallbacks[1] = reTransfer; sendSocketCallbacks[2] = userDataTargetDisk;
    return false;
}
EXPORT void CALL StartRecvFiles(Callback status, Callback change, Callback error, Callback finish, Callback cancel)
{
    recvCallbacks[0] = status; recvCallbacks[1] = change; recvCallbacks[2] = error; recvCallbacks[3] = finish; recvCallbacks[4] = cancel;
}
EXPORT void CALL StartSendFiles(Callback size, Callback change, Callback error, Callback finish, Callback cancel, void *tree)
{
    sendCallbacks[0] = size; sendCallbacks[1] = change; sendCallbacks[2] = error; sendCallbacks[3] = finish; sendCallbacks[4] = cancel;
    (void)tree;
}

/* Buffers owned by the caller. */
EXPORT bool CALL CheckAppIsRunning(RunningAppName *running) { running->appName = emptyString; return false; }
EXPORT void CALL SacnTargetDevice(DeviceName *devices, int *count, int *errorCode) { (void)devices; *count = 0; *errorCode = 0; }
EXPORT void CALL GetSendChangeFileName(TransferFileName *name) { name->fileName = emptyString; }
/* Nothing is selected: the caller's entries (each drive at size 0) stay as they are. */
EXPORT void CALL GetAllSelectFilesSize(void *tree, const wchar16 *root, const wchar16 *path, DiskSize *sizes, int *count)
{
    (void)tree; (void)root; (void)path; (void)sizes; (void)count;
}
EXPORT void CALL GetFolderChildCount(const wchar16 *path, int *dirCount, int *fileCount) { (void)path; *dirCount = 0; *fileCount = 0; }
EXPORT void CALL GetOneFolderInfo(const wchar16 *path, MapPariNode *dirs, MapPariNode *files) { (void)path; (void)dirs; (void)files; }
EXPORT void CALL GetAllTaskInfo(TaskInfoNodeStruct *node, int type) { node->completeNums = 0; (void)type; }
EXPORT void CALL SetSelectDirs(void *tree, const wchar16 *root, const wchar16 *path, int count, StringList *list) { (void)tree; (void)root; (void)path; (void)count; (void)list; }
EXPORT void CALL SetUnSelectFiles(void *tree, const wchar16 *root, const wchar16 *path, int count, StringList *list) { (void)tree; (void)root; (void)path; (void)count; (void)list; }
EXPORT void CALL GetAppShowList(int *size, AppData **list) { *size = 0; *list = 0; }
EXPORT void CALL GetBrowserShowList(int *size, AppData **list) { *size = 0; *list = 0; }
EXPORT void CALL FreeAppShowDataPtr(AppData **list, int size) { *list = 0; (void)size; }

/* The file tree: empty, built at once. */
EXPORT void *CALL InitFolder(void) { return &fileTree; }
EXPORT void CALL Init(void *tree, int fixedDiskCount) { (void)tree; (void)fixedDiskCount; }
EXPORT void CALL UnInit(void *tree) { (void)tree; }
EXPORT bool CALL IsBuildTreeFinish(void) { return true; }
EXPORT void CALL GetFolderInfo(void *tree, const wchar16 *root, const wchar16 *path, int64_t *totalSize, int *fileNum, int64_t *selectSize, int64_t *childSelect, int *selectedDirNum)
{
    (void)tree; (void)root; (void)path;
    *totalSize = 0; *fileNum = 0; *selectSize = 0; *childSelect = 0; *selectedDirNum = 0;
}
EXPORT void CALL SetTargetPathChange(void *tree, const wchar16 *root, const wchar16 *path, const wchar16 *targetPath) { (void)tree; (void)root; (void)path; (void)targetPath; }
EXPORT void CALL FilterUnsupportFiles(void) {}
EXPORT void CALL GetFolderMaxSelectFileSize(int64_t *size) { *size = 0; }
EXPORT void CALL UnSelectRoot(void) {}
EXPORT void CALL InitAppList(void) {}
/* The user's choice of apps (with the new PC's drive each goes to) and of browsers, kept by name
 * as a real engine keeps it for the transfer; the stand-in does nothing else with it. */
typedef struct { wchar16 name[260]; bool selected; wchar16 targetDrive[8]; } Choice;
static Choice appChoices[256], browserChoices[64];
static int appChoiceCount, browserChoiceCount;

static void CopyString(wchar16 *to, const wchar16 *from, int size)
{
    int i = 0;
    for (; from != 0 && from[i] != 0 && i < size - 1; i++) {
        to[i] = from[i];
    }
    to[i] = 0;
}

/* The entry kept for name, added when it is new; 0 when the table is full. */
static Choice *FindChoice(Choice *choices, int *count, int max, const wchar16 *name)
{
    Choice probe;
    CopyString(probe.name, name, 260);
    for (int i = 0; i < *count; i++) {
        int j = 0;
        while (choices[i].name[j] == probe.name[j] && probe.name[j] != 0) {
            j++;
        }
        if (choices[i].name[j] == probe.name[j]) {
            return &choices[i];
        }
    }
    if (*count == max) {
        return 0;
    }
    choices[*count] = probe;
    return &choices[(*count)++];
}

EXPORT void CALL SetSelectedApp(const wchar16 *appName, bool selected, const wchar16 *targetDrive)
{
    Choice *choice = FindChoice(appChoices, &appChoiceCount, 256, appName);
    if (choice != 0) {
        choice->selected = selected;
        CopyString(choice->targetDrive, targetDrive, 8);
    }
}
EXPORT void CALL SetSelectedBrowser(const wchar16 *browserName, bool selected)
{
    Choice *choice = FindChoice(browserChoices, &browserChoiceCount, 64, browserName);
    if (choice != 0) {
        choice->selected = selected;
    }
}
EXPORT void CALL GetSystemSettings(const wchar16 **ids, int count) { (void)ids; (void)count; }
EXPORT void CALL SetSelectedWlanSetting(bool selected) { (void)selected; }
EXPORT bool CALL GetWlanIsShow(void) { return false; }

/* Transfer, connection and state: nothing to send, no peer. */
EXPORT void CALL GetSendFileStatus(int64_t *total, int64_t *sent, int64_t *lastSent) { *total = 0; *sent = 0; *lastSent = 0; }
EXPORT void CALL GetRecvFileStatus(int64_t *received) { *received = 0; }
EXPORT void CALL GetSendFileStatusEx(int64_t *sent, int64_t *speed, int64_t *leftTimeMs) { *sent = 0; *speed = 0; *leftTimeMs = 0; }
EXPORT void CALL CancelSendEx(void) {}
EXPORT void CALL StartSendFilesEx(bool resume) { (void)resume; }
EXPORT void CALL StartWifi160Transmission(void) {}
EXPORT bool CALL ConnectHmos(void) { return false; }
EXPORT void CALL DisconnectHmos(void) {}
/* -1: the peer was not reached (not an AuthReturnEnum value). */
EXPORT int CALL BeginAuth(const wchar16 *pin, int pinLength) { (void)pin; (void)pinLength; return -1; }
EXPORT void CALL SetSocketBackupPort(const wchar16 *pin, int pinLength) { (void)pin; (void)pinLength; }
EXPORT void CALL QueryFreeSpace(void) {}
EXPORT void CALL ExitReconnectWifiProc(void) {}
EXPORT void CALL SetBuildStage(int stage) { (void)stage; }
EXPORT void CALL SetConnectStage(int stage) { (void)stage; }
EXPORT void CALL SetCloneMode(int mode) { (void)mode; }
/* No new PC sends a drive string; the caller treats "" as no information. */
EXPORT const wchar16 *CALL RecvMsgFromNewMachine(const wchar16 *msg) { (void)msg; return emptyString; }
EXPORT void CALL SendMsgToOldMachine(const wchar16 *msg) { (void)msg; }
EXPORT void CALL SendDiskInfoToOldMachine(const wchar16 *diskInfo) { (void)diskInfo; }
EXPORT void CALL NotifyServerSendUserPath(void) {}
EXPORT void CALL RequestNewPcAppPathInfo(void) {}
EXPORT void CALL SendBasicInfoReportToNewMachine(void) {}
EXPORT void CALL NotifyServerContinueTransfer(void) {}
EXPORT bool CALL IsControlChannelLive(void) { return false; }
EXPORT void CALL ReConnectSocket(void) {}
EXPORT void CALL ReAcceptSocket(void) {}
EXPORT void CALL UnitSocket(void) {}
EXPORT void CALL UnInitControlChannelClient(void) {}
EXPORT void CALL OldMacDisConnect(void) {}
EXPORT void CALL NewMacDisConnect(void) {}
EXPORT void CALL NotifyNewPcExit(void) {}
EXPORT void CALL NotifyOldPcExit(void) {}
EXPORT void CALL NewPCReturnMainWindow(void) {}
EXPORT void CALL UpdateTransferHistory(void) {}
EXPORT void CALL SetNewPcModelInfo(const wchar16 *model) { (void)model; }
EXPORT void CALL FinishMigrationApp(void) {}
EXPORT void CALL InitService(void) {}
EXPORT void CALL UnInitService(void) {}

/* Wi-Fi and hotspot: on, not connected to another network, no 160 MHz link. */
EXPORT void CALL ConnectService(const wchar16 *ssid, const wchar16 *pinOrSsid) { (void)ssid; (void)pinOrSsid; }
EXPORT void CALL ScanWifi(void) {}
EXPORT void CALL ResetWifi(void) {}
EXPORT void CALL RestartWirelessAdapter(bool enable) { (void)enable; }
EXPORT bool CALL EnableWifi(bool on) { (void)on; return true; }
EXPORT bool CALL IsWifiOn(void) { return true; }
EXPORT bool CALL IsConnectedWifi(void) { return false; }
EXPORT void CALL DisConnectWlan(void) {}
EXPORT void CALL ConnectOriginWifi(void) {}
EXPORT void CALL DeleteProfile(void) {}
EXPORT void CALL RecreateSoftAp(void) {}
EXPORT void CALL FreeWifiLibrary(void) {}
EXPORT bool CALL IsSupportWifi160(void) { return false; }
EXPORT bool CALL IsSupportSimMechine(void) { return false; }
