/*
 * Describes one user data folder. The constructor stores its tag, resource key and folder GUID,
 * InitUserData then resolves the display name from application resources and the path through
 * WinApi, and GenerateSvgPath derives the icon resource name from the key.
 */
using System;
using System.Net.Cache;
using PCMigration.Common;

namespace PCMigration.Model
{
    public class UserData
    {
        public string Tag {
            get;
            private set;
        }

        public string UserDataIds
        {
            get;
            private set;
        }

        public string UserDataName
        {
            get;
            private set;
        }

        public Guid UserDataGuid
        {
            get;
            private set;
        }

        public string UserDataPath
        {
            get;
            private set;
        }
        
        public UserData(string tag, string ids, Guid guid) {
            Tag = tag;
            UserDataIds = ids;
            UserDataGuid = guid;
        }

        /// <summary>
        /// Must run after the Application exists and before UserDataName or UserDataPath are read;
        /// both stay null until then, and FindResource throws if the key is absent.
        /// </summary>
        public void InitUserData() {
            UserDataName = System.Windows.Application.Current.FindResource(UserDataIds).ToString();
            UserDataPath = WinApi.GetKnownFolderPath(UserDataGuid);
        }

        /// <summary>
        /// 由资源中id生成该将要展示到Ui layout中svg的path名
        /// </summary>
        public string GenerateSvgPath() {
            string svgPath = string.Empty;

            // 判断资源ID是否合法
            if (string.IsNullOrEmpty(UserDataIds))
            {
                return svgPath;
            }
            
            // 根据约定，分割出最后的通用ID字段
            int lastIndexOfUnderscore = UserDataIds.LastIndexOf('_');
            if (lastIndexOfUnderscore != -1)
            {
                string commonId = UserDataIds.Substring(lastIndexOfUnderscore + 1);

                if (!string.IsNullOrEmpty(commonId))
                {
                    // 规则调整为对应使用
                    svgPath = "svg:" + commonId.ToLowerInvariant() + "DrawingImage";
                }
                
            }

            return svgPath;
        }
        
    }
}
