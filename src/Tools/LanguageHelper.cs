/*
 * Builds localized display strings from application resources. It picks a singular or plural
 * variant of a key by adding a suffix, and joins migrated data size, app count and setting count
 * into one summary sentence. The summary uses a one-, two- or three-item template, chosen by which
 * of the three values are above zero. The second summary method does the same with its own
 * templates and passes a device model as the first format argument. It also tests whether the
 * app's current language is simplified Chinese.
 */
using System;
using System.Resources;
using PCMigration.Common;
using System.Windows;

namespace PCMigration.Tools
{
    public class LanguageHelper
    {
        /// <summary>
        /// Convert.ToInt32 rounds to the nearest integer, with halves going to the even one. So 1.4
        /// selects "_ONE", while 1.5 becomes 2 and 0.5 becomes 0, and both select "_OTHER". For
        /// example, key "IDS_X" with num 1 looks up "IDS_X_ONE".
        /// </summary>
        public static string GetLanguageByNum(string keyId, double num)
        {
            if (Convert.ToInt32(num) == 1)
            {
                keyId = keyId + "_ONE";
            }
            else
            {
                keyId = keyId + "_OTHER";
            }
            object findResource = Application.Current.FindResource(keyId);
            // A missing key makes FindResource throw rather than return null, so the empty result
            // covers only a resource whose value is null.
            if (findResource != null)
            {
                return findResource.ToString();
            }
            return string.Empty;
        }

        // 兼容历史版本
        // 需要配置能够使用两种文案
        public static string GetThisMigrationInfo(int haveMigrationAppNum, long haveMigrationTotalSize, int haveMigrationSettingNum)
        {
            string dataSizeStr = "";
            // The same byte count is turned into text by a different formatter in HMOS mode. Both
            // formatters take raw bytes.
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                dataSizeStr = CommonTools.BytesToKbEx(haveMigrationTotalSize);
            }
            else
            {
                dataSizeStr = CommonTools.BytesToKb(haveMigrationTotalSize);
            }

            string haveMigrationDataSize = string.Format(Application.Current.FindResource("IDS_PC_CLONE_DATA_ONLY").ToString(), dataSizeStr);

            // The count fills slot {0} of the chosen template. For example, 3 apps looks up
            // IDS_PC_CLONE_APPLICATION_OTHER and formats it with 3.
            string haveMigrationAppNumStr = string.Format(GetLanguageByNum("IDS_PC_CLONE_APPLICATION", haveMigrationAppNum), haveMigrationAppNum);

            string haveMigrationSettingNumStr = string.Format(GetLanguageByNum("IDS_PC_CLONE_SETTINGS", haveMigrationSettingNum), haveMigrationSettingNum);

            // All three templates are loaded up front, so all three keys must exist even though
            // only one is used.
            string threeItemsFormat = Application.Current.FindResource("IDS_PC_CLONE_HAVE_MIGRATION_THREE").ToString();
            string twoItemsFormat = Application.Current.FindResource("IDS_PC_CLONE_HAVE_MIGRATION_TWO").ToString();
            string oneItemFormat = Application.Current.FindResource("IDS_PC_CLONE_HAVE_MIGRATION_ONE").ToString();

            // Which values are above zero picks the template. Arguments keep the order data size,
            // apps, settings, skipping the zero ones. For example, size 0, apps 2, settings 1 uses
            // the two-item template with the app and setting texts. When all three are zero, the
            // data-size text is shown alone. A negative count or size matches no branch and yields
            // an empty string.
            if (haveMigrationAppNum == 0 && haveMigrationTotalSize == 0 && haveMigrationSettingNum == 0)
            {
                return string.Format(oneItemFormat, haveMigrationDataSize);
            }

            else if (haveMigrationTotalSize > 0 && haveMigrationAppNum == 0 && haveMigrationSettingNum == 0)
            {
                return string.Format(oneItemFormat, haveMigrationDataSize);
            }
            else if (haveMigrationTotalSize == 0 && haveMigrationAppNum > 0 && haveMigrationSettingNum == 0)
            {
                return string.Format(oneItemFormat, haveMigrationAppNumStr);
            }
            else if (haveMigrationTotalSize == 0 && haveMigrationAppNum == 0 && haveMigrationSettingNum > 0)
            {
                return string.Format(oneItemFormat, haveMigrationSettingNumStr);
            }
            else if (haveMigrationTotalSize > 0 && haveMigrationAppNum > 0 && haveMigrationSettingNum == 0)
            {
                return string.Format(twoItemsFormat, haveMigrationDataSize, haveMigrationAppNumStr);
            }
            else if (haveMigrationTotalSize > 0 && haveMigrationAppNum == 0 && haveMigrationSettingNum > 0)
            {
                return string.Format(twoItemsFormat, haveMigrationDataSize, haveMigrationSettingNumStr);
            }
            else if (haveMigrationTotalSize == 0 && haveMigrationAppNum > 0 && haveMigrationSettingNum > 0)
            {
                return string.Format(twoItemsFormat, haveMigrationAppNumStr, haveMigrationSettingNumStr);
            }
            else if (haveMigrationTotalSize > 0 && haveMigrationAppNum > 0 && haveMigrationSettingNum > 0)
            {
                return string.Format(threeItemsFormat, haveMigrationDataSize, haveMigrationAppNumStr, haveMigrationSettingNumStr);
            }

            return "";
        }

        /// <summary>
        /// Uses the same branch rules as GetThisMigrationInfo, but with the "_NEW" templates. The
        /// model takes slot {0}, so every other argument moves up one slot, and each "_NEW"
        /// template must allow one extra slot.
        /// </summary>
        public static string GetThisMigrationInfoNew(int haveMigrationAppNum, long haveMigrationTotalSize, int haveMigrationSettingNum,
            string model)
        {

            string dataSizeStr = "";
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                dataSizeStr = CommonTools.BytesToKbEx(haveMigrationTotalSize);
            }
            else
            {
                dataSizeStr = CommonTools.BytesToKb(haveMigrationTotalSize);
            }

            string haveMigrationDataSize = string.Format(Application.Current.FindResource("IDS_PC_CLONE_DATA_ONLY").ToString(), dataSizeStr);

            string haveMigrationAppNumStr = string.Format(GetLanguageByNum("IDS_PC_CLONE_APPLICATION", haveMigrationAppNum), haveMigrationAppNum);

            string haveMigrationSettingNumStr = string.Format(GetLanguageByNum("IDS_PC_CLONE_SETTINGS", haveMigrationSettingNum), haveMigrationSettingNum);

            string threeItemsFormat = Application.Current.FindResource("IDS_PC_CLONE_HAVE_MIGRATION_THREE_NEW").ToString();
            string twoItemsFormat = Application.Current.FindResource("IDS_PC_CLONE_HAVE_MIGRATION_TWO_NEW").ToString();
            string oneItemFormat = Application.Current.FindResource("IDS_PC_CLONE_HAVE_MIGRATION_ONE_NEW").ToString();

            // The all-zero case still reports the model together with the data-size text.
            if (haveMigrationAppNum == 0 && haveMigrationTotalSize == 0 && haveMigrationSettingNum == 0)
            {
                return string.Format(oneItemFormat, model, haveMigrationDataSize);
            }

            else if (haveMigrationTotalSize > 0 && haveMigrationAppNum == 0 && haveMigrationSettingNum == 0)
            {
                return string.Format(oneItemFormat, model, haveMigrationDataSize);
            }
            else if (haveMigrationTotalSize == 0 && haveMigrationAppNum > 0 && haveMigrationSettingNum == 0)
            {
                return string.Format(oneItemFormat, model, haveMigrationAppNumStr);
            }
            else if (haveMigrationTotalSize == 0 && haveMigrationAppNum == 0 && haveMigrationSettingNum > 0)
            {
                return string.Format(oneItemFormat, model, haveMigrationSettingNumStr);
            }
            else if (haveMigrationTotalSize > 0 && haveMigrationAppNum > 0 && haveMigrationSettingNum == 0)
            {
                return string.Format(twoItemsFormat, model, haveMigrationDataSize, haveMigrationAppNumStr);
            }
            else if (haveMigrationTotalSize > 0 && haveMigrationAppNum == 0 && haveMigrationSettingNum > 0)
            {
                return string.Format(twoItemsFormat, model, haveMigrationDataSize, haveMigrationSettingNumStr);
            }
            else if (haveMigrationTotalSize == 0 && haveMigrationAppNum > 0 && haveMigrationSettingNum > 0)
            {
                return string.Format(twoItemsFormat, model, haveMigrationAppNumStr, haveMigrationSettingNumStr);
            }
            else if (haveMigrationTotalSize > 0 && haveMigrationAppNum > 0 && haveMigrationSettingNum > 0)
            {
                return string.Format(threeItemsFormat, model, haveMigrationDataSize, haveMigrationAppNumStr, haveMigrationSettingNumStr);
            }

            return "";
        }

        public static bool IsLanguageChinese()
        {
            // The comparison ignores case and accepts a hyphen or an underscore. So "zh-CN" and
            // "ZH_cn" return true, "zh-TW" returns false, and a null or empty language returns
            // false.
            var curLanguage = App.GetLanguage();
            if (!string.IsNullOrEmpty(curLanguage) && (curLanguage.ToLower() == "zh-cn" || curLanguage.ToLower() == "zh_cn"))
            {
                return true;
            }
            return false;
        }
    }
}
