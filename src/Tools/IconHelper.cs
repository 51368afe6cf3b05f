using Microsoft.Win32;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace PCMigration.Tools
{
/// <summary>
/// 获取Icon图片帮助类
/// </summary>
public static class IconHelper
    {
        [DllImport("User32.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall, EntryPoint = "PrivateExtractIcons")]
        private static extern int PrivateExtractIcons
            (
                string lpszFile,//file name
                int nIconIndex,//The zero-based index of the first icon to extract.
                int cxIcon,//The horizontal icon size wanted.
                int cyIcon,//The vertical icon size wanted.
                IntPtr[] phicon,//(out) A pointer to the returned array of icon handles.
                int[] piconid,//(out) A pointer to a returned resource identifier.
                int nIcons,//The number of icons to extract from the file.
                int flags //Specifies flags that control this function.
            );
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        internal static extern bool DestroyIcon(IntPtr hIcon);
        /// <summary>
        /// 获得最大最清晰的图片内容
        /// </summary>
        /// <param name="filePath">文件路径</param>
        /// <param name="pngFilePath">图片存储链接,以.bmp .png结尾</param>
        /// <param name="pixel">需要获得图片维度</param>
        public static void GetJumboIcon(string filePath, string pngFilePath, int pixel)
        {
            try
            {
                //获得图片数量，同时第二个参数为null,第三个为0则只获得数量
                int iconCount = PrivateExtractIcons(filePath, 0, 0, 0, null, null, 0, 0);
                IntPtr[] iconHandle = new IntPtr[iconCount];
                int[] iconId = new int[iconCount];
                //只需要获得size的图片
                int resultsSize = PrivateExtractIcons(filePath, 0, pixel, pixel, iconHandle, iconId, iconCount, 0);
                bool bHasGetTargetIcon = false;
                //查看获取的对应的image是否是需要的大小
                for (int i = 0; i < resultsSize; i++)
                {
                    if (iconHandle[i] != IntPtr.Zero)
                    {
                        if (!bHasGetTargetIcon)
                        {
                            bHasGetTargetIcon = true;
                            // Clone copies the icon so it can be disposed on its own; the
                            // extracted handle is still released below.
                            System.Drawing.Icon icon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(iconHandle[i]).Clone();
                            System.Drawing.Bitmap iconBmp = icon.ToBitmap();
                            // Only the first valid handle is saved; every handle, used or not, is
                            // passed to DestroyIcon so none stay open.
                            iconBmp.Save(pngFilePath, System.Drawing.Imaging.ImageFormat.Png);
                            iconBmp.Dispose();
                            icon.Dispose();
                        }
                     
                    }
                    DestroyIcon(iconHandle[i]);
                }
            }
            catch(Exception e)
            {
                // Failures are only logged, so callers must check that the png file exists.
                Common.LogTools.LOGGER_ERROR($"get jumbo icon error, errorInfo:{e.Message}");
            }
        }
        
    }
}
