/*
 * Static helpers for the migration UI. They read and write registry values and check whether mains
 * power is connected. They list fixed, ready drives that are not mobile disks, and map a path to
 * an icon path through an extension table that is filled on first use. They turn numeric migration
 * status and error codes into localized text through tables keyed by code or by first digit. They
 * also convert between DateTime and a count of seconds since 1970.
 */
using Microsoft.Win32;
using PCMigration.Common;
using PCMigration.Model;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;

namespace PCMigration.Tools
{
    public class SystemTools
    {
        /// <summary>
        /// Maps a lowercase extension with its leading dot to an icon path. It stays empty until
        /// GetImagePath fills it on first use, and then all callers share it.
        /// </summary>
        private static Dictionary<string, string> _fileTypeToImagePath = new Dictionary<string, string>();

        /// <summary>
        /// Keyed by the first decimal digit of a file-transfer error code. Item1 is the resource
        /// key of the message, and Item2 says whether the digits after the first one are shown as a
        /// detail code.
        /// </summary>
        private static Dictionary<string, Tuple<string, bool>> _errorCodeDictionary = new Dictionary<string, Tuple<string, bool>>()
        {
            { "1", Tuple.Create("IDS_PC_CLONE_FILEERROR_SPACE_NOT_ENOUGH", false) },
            { "2", Tuple.Create("IDS_PC_CLONE_FILEERROR_FILE_READ_FAILED", true) },
            { "3", Tuple.Create("IDS_PC_CLONE_FILEERROR_FILE_WRITE_FAILED", true) },
            { "4", Tuple.Create("IDS_PC_CLONE_FILEERROR_FILE_CREATE_FAILED", false) },
            { "5", Tuple.Create("IDS_PC_CLONE_FILEERROR_NETWORK_ERROR", true) },
            { "6", Tuple.Create("IDS_PC_CLONE_FILEERROR_USER_CANCLE", false) },
        };

        /// <summary>
        /// 检查注册表信息是否存在
        /// </summary>
        /// <param name="registryType">注册表根目录</param>
        /// <param name="path">注册表地址</param>
        /// <param name="key">注册表路径</param>
        public static bool IsRegistryKeyExist(RegistryKey registryType, string key, string path)
        {
            // The value name comes before the subkey path in the parameter list, so callers pass
            // (root, valueName, subKeyPath). An empty name or path returns false without touching
            // the registry.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path))
            {
                return false;
            }
            // Opened read-only, so keys the process may read but not write give a result too.
            using (RegistryKey registry = registryType.OpenSubKey(path, false))
            {
                if (registry == null)
                {
                    return false;
                }
                // Any existing value counts as present whatever its data. GetValue returns null
                // only when the value is absent.
                if (registry.GetValue(key) == null)
                {
                    return false;
                }
                return true;
            }
        }

        /// <summary>
        /// 获取注册表信息
        /// </summary>
        /// <param name="registryType">注册表根目录</param>
        /// <param name="path">注册表地址</param>
        /// <param name="key">注册表路径</param>
        public static object GetRegistryKeyValue(RegistryKey registryType, string key, string path)
        {
            // Null is returned for an empty argument, a missing subkey or a missing value alike,
            // so callers cannot tell these cases apart.
            object objResult = null;
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(path))
            {
                return objResult;
            }
            // Opened read-only, so the lookup works on keys the process cannot write.
            using (RegistryKey registry = registryType.OpenSubKey(path, false))
            {
                if (registry == null)
                {
                    return objResult;
                }
                else
                {
                    // The value is read inside the using block, before the key handle is disposed.
                    objResult = registry.GetValue(key);
                }
            }
            return objResult;
        }

        /// <summary>
        /// 设置注册表信息
        /// </summary>
        /// <param name="registryType">注册表根目录</param>
        /// <param name="path">注册表地址</param>
        /// <param name="name">注册表键名</param>
        /// <param name="value">注册表键值</param>
        /// <param name="kind">注冊表鍵的類型</param>
        public static void SetRegistryKey(RegistryKey registryType, string name, object value, RegistryValueKind kind, string path)
        {
            // CreateSubKey opens the path with write access, or creates it and any missing parent
            // keys. Errors such as denied access propagate to the caller. The argument order is
            // (root, valueName, value, kind, subKeyPath).
            using (RegistryKey registry = registryType.CreateSubKey(path))
            {
                if (registry == null)
                {
                    return;
                }
                registry.SetValue(name, value, kind);
            }
        }

        /// <summary>
        /// 判断是否插接电源
        /// </summary>
        /// <returns></returns>
        public static bool IsPCConnectPower()
        {
            // The Win32 status fills ACLineStatus with 0 for offline, 1 for online and 255 for
            // unknown. So an unknown state, like a failed call, counts as not connected.
            SYSTEM_POWER_STATUS systemPowerStatus = new SYSTEM_POWER_STATUS();
            if (CommonData.GetSystemPowerStatus(ref systemPowerStatus))
            {
                if (systemPowerStatus.ACLineStatus == 1)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 镜像专用,主要为了剔除虚拟磁盘
        /// </summary>
        /// <returns></returns>
        public static List<SimpleDriveInfo> GetDriveInfo()
        {
            DriveInfo[] driveInfos = DriveInfo.GetDrives();

            //只显示固定驱动器
            List<SimpleDriveInfo> drives = new List<SimpleDriveInfo>();

            foreach (var driveInfo in driveInfos)
            {
                // A drive root such as "D:\" is cut before its first backslash, giving "D:", which
                // is the form passed to the mobile-disk check.
                var idx = driveInfo.Name.IndexOf('\\');
                string slicedDriveName = driveInfo.Name.Substring(0, idx);
                // The conditions are checked left to right and stop at the first failure.
                // Non-fixed drives never reach IsReady, and drives that are not ready never reach
                // the mobile-disk check or the size reads below. Those size reads throw on a drive
                // that is not ready.
                if (driveInfo.DriveType == DriveType.Fixed && driveInfo.IsReady && !CommonData.IsMobileHardDisk(slicedDriveName))
                {
                    // Sizes are read once here, so the returned list is a snapshot and does not
                    // follow later changes in free space.
                    drives.Add(new SimpleDriveInfo() { Name = driveInfo.Name, TotalFreeSpace = driveInfo.TotalFreeSpace, TotalSize = driveInfo.TotalSize, DriveType = driveInfo.DriveType });
                }
            }
            return drives;
        }

        /// <summary>
        /// 文件格式和icon映射表
        /// </summary>
        /// <returns></returns>
        private static Dictionary<string, string> GetImagePath()
        {
            // The table is built only when it is empty, so later calls return the same filled
            // dictionary.
            if (_fileTypeToImagePath.Count > 0)
            {
                return _fileTypeToImagePath;
            }
            // Dictionary.Add throws on a duplicate key, so an extension may appear only once
            // across all five categories.
            AddDocuments();
            AddPictures();
            AddAudios();
            AddVideos();
            AddCompressedPackages();
            return _fileTypeToImagePath;
        }

        private static void AddDocuments()
        {
            //文档格式
            var docFileType = "../Resource/Image/normal/ic_doc.png";
            // Keys are lowercase with a leading dot, which is the form PathToImageIcon produces
            // after ToLower.
            _fileTypeToImagePath.Add(".htm", docFileType);
            _fileTypeToImagePath.Add(".html", docFileType);
            _fileTypeToImagePath.Add(".pdf", docFileType);
            _fileTypeToImagePath.Add(".xls", docFileType);
            _fileTypeToImagePath.Add(".xlsx", docFileType);
            _fileTypeToImagePath.Add(".ppt", docFileType);
            _fileTypeToImagePath.Add(".pptx", docFileType);
            _fileTypeToImagePath.Add(".doc", docFileType);
            _fileTypeToImagePath.Add(".docx", docFileType);
            _fileTypeToImagePath.Add(".txt", docFileType);
            _fileTypeToImagePath.Add(".xmind", docFileType);
            _fileTypeToImagePath.Add(".xml", docFileType);
            _fileTypeToImagePath.Add(".log", docFileType);
            _fileTypeToImagePath.Add(".chm", docFileType);
            _fileTypeToImagePath.Add(".csv", docFileType);
            _fileTypeToImagePath.Add(".vcf", docFileType);
        }

        private static void AddPictures()
        {
            var pictureFileType = "../Resource/Image/normal/ic_pciture.png";
            // Every extension listed in this method maps to the single picture icon path above.
            _fileTypeToImagePath.Add(".tif", pictureFileType);
            _fileTypeToImagePath.Add(".jpg", pictureFileType);
            _fileTypeToImagePath.Add(".jpeg", pictureFileType);
            _fileTypeToImagePath.Add(".wbmp", pictureFileType);
            _fileTypeToImagePath.Add(".png", pictureFileType);
            _fileTypeToImagePath.Add(".heic", pictureFileType);
            _fileTypeToImagePath.Add(".bmp", pictureFileType);
            _fileTypeToImagePath.Add(".webp", pictureFileType);
            _fileTypeToImagePath.Add(".gif", pictureFileType);
            _fileTypeToImagePath.Add(".mpo", pictureFileType);
            _fileTypeToImagePath.Add(".raw", pictureFileType);
            _fileTypeToImagePath.Add(".jpe", pictureFileType);
            _fileTypeToImagePath.Add(".ico", pictureFileType);
        }

        private static void AddAudios()
        {
            //音频格式
            var audioFileType = "../Resource/Image/normal/ic_music.png";
            // Adding an audio format means adding a line here with a lowercase extension that no
            // other category already uses.
            _fileTypeToImagePath.Add(".amr", audioFileType);
            _fileTypeToImagePath.Add(".flac", audioFileType);
            _fileTypeToImagePath.Add(".imy", audioFileType);
            _fileTypeToImagePath.Add(".m4a", audioFileType);
            _fileTypeToImagePath.Add(".mid", audioFileType);
            _fileTypeToImagePath.Add(".midi", audioFileType);
            _fileTypeToImagePath.Add(".mmf", audioFileType);
            _fileTypeToImagePath.Add(".mp3", audioFileType);
            _fileTypeToImagePath.Add(".mpga", audioFileType);
            _fileTypeToImagePath.Add(".mxmf", audioFileType);
            _fileTypeToImagePath.Add(".ogg", audioFileType);
            _fileTypeToImagePath.Add(".qcp", audioFileType);
            _fileTypeToImagePath.Add(".rtttl", audioFileType);
            _fileTypeToImagePath.Add(".rtx", audioFileType);
            _fileTypeToImagePath.Add(".wav", audioFileType);
            _fileTypeToImagePath.Add(".ape", audioFileType);
            _fileTypeToImagePath.Add(".wma", audioFileType);
            _fileTypeToImagePath.Add(".tta", audioFileType);
            _fileTypeToImagePath.Add(".tak", audioFileType);
            _fileTypeToImagePath.Add(".mka", audioFileType);
        }

        private static void AddVideos()
        {
            var videoFileType = "../Resource/Image/normal/ic_movie.png";
            // Both ".3gpp" and ".3gp" are listed, because a lookup matches only an exact
            // extension.
            _fileTypeToImagePath.Add(".3gpp", videoFileType);
            _fileTypeToImagePath.Add(".3g2", videoFileType);
            _fileTypeToImagePath.Add(".3gp", videoFileType);
            _fileTypeToImagePath.Add(".asf", videoFileType);
            _fileTypeToImagePath.Add(".avi", videoFileType);
            _fileTypeToImagePath.Add(".flv", videoFileType);
            _fileTypeToImagePath.Add(".k3g", videoFileType);
            _fileTypeToImagePath.Add(".m4v", videoFileType);
            _fileTypeToImagePath.Add(".mkv", videoFileType);
            _fileTypeToImagePath.Add(".mov", videoFileType);
            _fileTypeToImagePath.Add(".mp4", videoFileType);
            _fileTypeToImagePath.Add(".mpeg", videoFileType);
            _fileTypeToImagePath.Add(".mpg", videoFileType);
            _fileTypeToImagePath.Add(".rmvb", videoFileType);
            _fileTypeToImagePath.Add(".rm", videoFileType);
            _fileTypeToImagePath.Add(".rv", videoFileType);
            _fileTypeToImagePath.Add(".ts", videoFileType);
            _fileTypeToImagePath.Add(".webm", videoFileType);
            _fileTypeToImagePath.Add(".wmv", videoFileType);
        }

        private static void AddCompressedPackages()
        {
            var compressedFileType = "../Resource/Image/normal/compressed.png";
            // Only the last extension counts, so a name like "a.tar.gz" is looked up as ".gz".
            _fileTypeToImagePath.Add(".zip", compressedFileType);
            _fileTypeToImagePath.Add(".7z", compressedFileType);
            _fileTypeToImagePath.Add(".rar", compressedFileType);
            _fileTypeToImagePath.Add(".tar", compressedFileType);
            _fileTypeToImagePath.Add(".gz", compressedFileType);
            _fileTypeToImagePath.Add(".cab", compressedFileType);
            _fileTypeToImagePath.Add(".lz", compressedFileType);
            _fileTypeToImagePath.Add(".lzh", compressedFileType);
            _fileTypeToImagePath.Add(".lzma", compressedFileType);
        }

        /// <summary>
        /// 根据文件夹或拓展名返回图片路径，为了传给前端当icon用
        /// </summary>
        /// <param name="fullPath"></param>
        /// <param name="isFolders"></param>
        /// <returns></returns>
        public static string PathToImageIcon(string fullPath, bool? isFolders = null)
        {
            // An empty path returns the unknown-file icon. When isFolders is null, the disk
            // decides through Directory.Exists. When isFolders is given, its value decides without
            // any disk access, so false treats even an existing directory as a file.
            var iconPath = "../Resource/Image/normal/ic_files_unknown.png";
            if (string.IsNullOrEmpty(fullPath))
            {
                return iconPath;
            }

            //文件夹类型
            if ((isFolders == null && Directory.Exists(fullPath)) || (isFolders != null && (bool)isFolders))
            {
                //文件夹icon路径
                return "../Resource/Image/normal/ic_dir.png";
            }

            // Path.GetExtension returns "" for a name without an extension, and "" is not a key,
            // so such files keep the unknown icon. For example, "x/Photo.JPG" gives ".jpg" and the
            // picture icon.
            var extension = Path.GetExtension(fullPath)?.ToLower();
            var fileTypeToImagePath = GetImagePath();
            if (fileTypeToImagePath.ContainsKey(extension))
            {
                iconPath = fileTypeToImagePath[extension];
            }
            return iconPath;
        }

        /// <summary>
        /// The first character of the decimal code picks the message, and the remaining digits
        /// become a detail code. For example, 2105 gives "2", the read-failed text and detail
        /// "105". 1105 gives only the space message, because its flag is false. A negative code
        /// starts with '-', and 0 starts with "0", so neither is in the table and both return "".
        /// </summary>
        public static string FileTransferErrorCodeToText(int errorCode)
        {
            var errorCodeInString = errorCode.ToString();
            if (string.IsNullOrEmpty(errorCodeInString))
            {
                return "";
            }
            var firstDigit = errorCodeInString.First().ToString();
            string errorText = "";
            if (_errorCodeDictionary.ContainsKey(firstDigit))
            {
                errorText = Application.Current.FindResource(_errorCodeDictionary[firstDigit].Item1).ToString();
                //后面还有东西
                if (_errorCodeDictionary[firstDigit].Item2 && errorCodeInString.Length > 1)
                {
                    // The display template takes three slots: the message, a label for the code,
                    // and the digits after the first one.
                    errorText = string.Format(Application.Current.FindResource("IDS_PC_CLONE_ERROR_CODE_SHOW").ToString(), errorText, Application.Current.FindResource("IDS_PC_CLONE_FILEERROR_ERROR_CODE").ToString(), errorCodeInString.Substring(1, errorCodeInString.Length - 1));
                }
            }
            return errorText;
        }

        /// <summary>
        /// Filled on the first call to each lookup method, so the localized texts are the ones
        /// loaded at that moment and stay fixed afterwards.
        /// </summary>
        private static Dictionary<int, string> appErrors;
        private static Dictionary<int, string> settingErrors;

        /// <summary>
        /// Maps an app migration status to localized text: -1 cancelled, 0 success, and 1 to 5 for
        /// the listed failures. Any other status is returned as its number, so 7 gives "7".
        /// </summary>
        public static string GetAppMigrateError(int status)
        {
            if (appErrors == null)
            {
                appErrors = new Dictionary<int, string>();
                appErrors.Add(-1, Application.Current.FindResource("IDS_PC_CLONE_FILEERROR_USER_CANCLE").ToString());
                appErrors.Add(0, Application.Current.FindResource("IDS_PC_CLONE_APPMIGRATE_SUCCESS").ToString());
                appErrors.Add(1, Application.Current.FindResource("IDS_PC_CLONE_FILEERROR_SPACE_NOT_ENOUGH").ToString());
                appErrors.Add(2, Application.Current.FindResource("IDS_PC_CLONE_APPMIGRATE_HASH_VERIFY_ERROR").ToString());
                appErrors.Add(3, Application.Current.FindResource("IDS_PC_CLONE_FILEERROR_NETWORK_ERROR").ToString());
                appErrors.Add(4, Application.Current.FindResource("IDS_PC_CLONE_FILEERROR_FILE_CREATE_FAILED").ToString());
                appErrors.Add(5, Application.Current.FindResource("IDS_PC_CLONE_APPMIGRATE_UNKNOWN_ERROR").ToString());
            }
            if (appErrors.ContainsKey(status))
            {
                return appErrors[status];
            }
            return status.ToString();
        }

        /// <summary>
        /// The numbering differs from the app table. Here 5 means cancelled, 2 means success and 0
        /// means unknown error, so the same number reads differently in the two methods.
        /// </summary>
        public static string GetSettingMigrateError(int status)
        {
            if (settingErrors == null)
            {
                settingErrors = new Dictionary<int, string>();
                settingErrors.Add(5, Application.Current.FindResource("IDS_PC_CLONE_FILEERROR_USER_CANCLE").ToString());
                settingErrors.Add(4, Application.Current.FindResource("IDS_PC_CLONE_SETTING_GET_FAIL").ToString());
                settingErrors.Add(3, Application.Current.FindResource("IDS_PC_CLONE_SETTING_SET_FAIL").ToString());
                settingErrors.Add(2, Application.Current.FindResource("IDS_PC_CLONE_APPMIGRATE_SUCCESS").ToString());
                settingErrors.Add(1, Application.Current.FindResource("IDS_PC_CLONE_FILEERROR_NETWORK_ERROR").ToString());
                settingErrors.Add(0, Application.Current.FindResource("IDS_PC_CLONE_APPMIGRATE_UNKNOWN_ERROR").ToString());
            }
            if (settingErrors.ContainsKey(status))
                return settingErrors[status];
            return status.ToString();
        }

        /// <summary>
        /// 将DateTime和时间戳对齐
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public static long GetTimeSpanFromTime(DateTime time)
        {
            // The epoch is taken as local midnight of 1970-01-01, so the result counts seconds
            // from the local epoch rather than UTC, and it inverts GetDateTimeFromTimeSpan only
            // within the same time zone.
            var dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));
            // The cast truncates toward zero, so 1.9 seconds gives 1. A time before the epoch
            // gives a negative count. The input is compared as if it were local time, so a UTC
            // DateTime would be off by the zone offset.
            return (long)(time - dtStart).TotalSeconds;
        }

        /// <summary>
        /// 将时间戳转换成DateTime
        /// </summary>
        /// <param name="span"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeFromTimeSpan(long span)
        {
            // ToLocalTime treats this unspecified-kind DateTime as UTC and shifts it into the
            // local zone. In UTC+8, for example, dtStart is 1970-01-01 08:00, so a span of 0
            // returns that local time.
            var dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1, 0, 0, 0));
            return dtStart.AddSeconds(span);
        }
    }
}
