/*
 * Static helpers for the migration UI. They save, open up and restore the Windows location-consent
 * registry values. They turn executable or .ico icon paths into WPF images or 256-pixel PNG files,
 * and format byte counts, durations and second counts as localized text. They also lay out tagged
 * strings in a TextBlock. GetLocationSwitch fills three static fields that
 * SetLocationSwitchOriginal later writes back, so it must run before SetLocationSwitchAllow
 * changes the keys. Icon paths go through TrimStr and a comma split before GetIconFromExe,
 * IconToPng or IconHelper.GetJumboIcon see them, and SetHTMLLanguage depends on
 * HTMLLanguageConvert.GetHTMLFromString for its styled runs.
 */
using Microsoft.Win32;
using PCMigration.Common;
using PCMigration.Tools;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using PCMigration.Converter;

namespace PCMigration.Tools
{
    public class CommonTools
    {
        /// <summary>
        /// Divisor for 1024-based units, and the one BytesToKbEx switches to for every step past
        /// transTb.
        /// </summary>
        public const double byteToKb = 1024;
        /// <summary>
        /// Divisor for 1000-based units; BytesToKbEx uses it by default, and BytesToKb picks it in
        /// NEW_PC_HMOS clone mode.
        /// </summary>
        public const double byteToKbNew = 1000;
        /// <summary>
        /// Unit index in BytesToKbEx (0 = B, 1 = KB, 2 = MB) after which divisions use byteToKb.
        /// With ratio 1000, the B to KB, KB to MB and MB to GB steps divide by 1000, while GB to TB
        /// and TB to PB divide by 1024.
        /// </summary>
        public const int transTb = 0x2;

        /// <summary>
        /// These hold the values saved by GetLocationSwitch and written back by
        /// SetLocationSwitchOriginal: the machine-wide location value, the current user's value and
        /// the user's NonPackaged value, in that order.
        /// </summary>
        public static string locationService = "";
        public static string usrAppPermission = "";
        public static string desktopAppPermission = "";


        /// <summary>
        /// Reads the "Value" entry of the three location consent keys into the static fields; a
        /// missing key or entry leaves its field unchanged. All reads share one try, so an
        /// exception on an earlier key skips the later keys and is only logged. For example, a key
        /// that can't be opened with the requested write access throws.
        /// </summary>
        public static void GetLocationSwitch()
        {
            try
            {
                string configPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\location\\";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(configPath, true))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("Value");
                        if (value != null)
                        {
                            locationService = value.ToString();
                        }
                    }
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(configPath, true))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("Value");
                        if (value != null)
                        {
                            usrAppPermission = value.ToString();
                        }
                    }
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(configPath + "\\NonPackaged", true))
                {
                    if (key != null)
                    {
                        object value = key.GetValue("Value");
                        if (value != null)
                        {
                            desktopAppPermission = value.ToString();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogTools.LOGGER_ERROR($"get location error, errorInfo:{e.Message}");
            }
        }

        /// <summary>
        /// Writes "Allow" to the same three keys, skipping any that don't exist. GetLocationSwitch
        /// has to run first, since this overwrites the values SetLocationSwitchOriginal puts back.
        /// As in the reader, one failure stops the remaining writes and is logged.
        /// </summary>
        public static void SetLocationSwitchAllow()
        {
            try
            {
                string configPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\location\\";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(configPath, true))
                {
                    if (key != null)
                    {
                        key.SetValue("Value", "Allow");
                    }
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(configPath, true))
                {
                    if (key != null)
                    {
                        key.SetValue("Value", "Allow");
                    }
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(configPath + "\\NonPackaged", true))
                {
                    if (key != null)
                    {
                        key.SetValue("Value", "Allow");
                    }
                }
            }
            catch (Exception e)
            {
                LogTools.LOGGER_ERROR($"set location error, errorInfo:{e.Message}");
            }

        }

        /// <summary>
        /// Writes the static fields back to the three keys. The values are whatever
        /// GetLocationSwitch last read, or the fields' initial values if it never ran or found no
        /// entry.
        /// </summary>
        public static void SetLocationSwitchOriginal()
        {
            try
            {
                string configPath = "SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\CapabilityAccessManager\\ConsentStore\\location\\";
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(configPath, true))
                {
                    if (key != null)
                    {
                        key.SetValue("Value", locationService);
                    }
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(configPath, true))
                {
                    if (key != null)
                    {
                        key.SetValue("Value", usrAppPermission);
                    }
                }
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(configPath + "\\NonPackaged", true))
                {
                    if (key != null)
                    {
                        key.SetValue("Value", desktopAppPermission);
                    }
                }
            }
            catch (Exception e)
            {
                LogTools.LOGGER_ERROR($"set location error, errorInfo:{e.Message}");
            }
        }

        /// <summary>
        /// Frees the GDI bitmap handle that Bitmap.GetHbitmap creates in GetIconFromExe.
        /// </summary>
        [DllImport("gdi32.dll")]
        private static extern bool DeleteObject(IntPtr hObject);

        /// <summary>
        /// Builds a WPF image from the first icon in an executable, or returns null when the file
        /// yields none.
        /// </summary>
        static ImageSource GetIconFromExe(string exePath)
        {
            System.IntPtr[] large = new System.IntPtr[1] { IntPtr.Zero };
            System.IntPtr[] small = new System.IntPtr[1] { IntPtr.Zero };

            // Asks for one icon starting at index 0, filling one slot each of the large and small
            // arrays. The returned count and a non-zero large handle decide whether there is
            // anything to convert.
            uint icon_count = Common.CommonData.ExtractIconEx(exePath, 0, large, small, 1);
            // The small icon is extracted too but not used.
            IconHelper.DestroyIcon(small[0]);

            if (icon_count > 0 && large[0] != IntPtr.Zero)
            {
                // Icon.FromHandle does not take ownership of the handle, so the clone gives a
                // separate icon to convert while the handle itself is destroyed explicitly below.
                System.Drawing.Icon clonedIcon = (System.Drawing.Icon)System.Drawing.Icon.FromHandle(large[0]).Clone();
                System.Drawing.Bitmap bmp = clonedIcon.ToBitmap();
                IntPtr hBitmap = bmp.GetHbitmap();
                // The image source copies the pixels, so the HBITMAP, the bitmap, the cloned icon
                // and the extracted icon handle are freed once it is made.
                ImageSource imgData = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                DeleteObject(hBitmap);
                bmp.Dispose();
                clonedIcon.Dispose();
                IconHelper.DestroyIcon(large[0]);

                return imgData;
            }
            return null;
        }

        /// <summary>
        /// Strips whitespace and then double quotes, repeated trimCount times, so nested wrappers
        /// come off layer by layer. For example, ` " C:\a.exe " ` loses its outer spaces and quotes
        /// in pass one, leaving ` C:\a.exe `, and its inner spaces in pass two. A null path throws.
        /// </summary>
        public static string TrimStr(string iconPath, int trimCount)
        {
            for (int i = 1; i <= trimCount; i++)
            {
                iconPath = iconPath.Trim();
                iconPath = iconPath.Trim('"');
            }
            return iconPath;
        }

        /// <summary>
        /// Turns an icon location string into an image. The text is trimmed, anything from the
        /// first comma on is dropped, and the path is lower-cased before the extension test. Paths
        /// ending in .exe go to GetIconFromExe, paths containing .ico anywhere go to
        /// ImgPathToSourceConveter.GetImage, and anything else gives null.
        /// </summary>
        public static ImageSource GetIcon(string iconPath)
        {
            iconPath = TrimStr(iconPath, 10);
            if (iconPath.Contains(','))
            {
                iconPath = iconPath.Split(',')[0];
                // The first trim of `"C:\a.exe",0` removes only the leading quote, because the
                // string ends in 0. The split then leaves `C:\a.exe"`, and this second trim
                // removes the closing quote.
                iconPath = TrimStr(iconPath, 10);
            }
            iconPath = iconPath.ToLower();
            if (iconPath.EndsWith(".exe") || iconPath.EndsWith(".EXE"))
            {
                return GetIconFromExe(iconPath);
            }
            else if (iconPath.LastIndexOf(".ico") != -1 || iconPath.LastIndexOf(".ICO") != -1)
            {
                return ImgPathToSourceConveter.GetImage(iconPath);
            }
            return null;
        }

        /// <summary>
        /// Saves the icon file as a PNG of exactly pixel by pixel. The Icon constructor picks the
        /// closest size the file holds, and the bicubic redraw scales that image to the requested
        /// size. Any exception is swallowed, so a failure leaves no PNG and no log entry.
        /// </summary>
        public static void IconToPng(string iconFilePath, string pngFilePath, int pixel)
        {
            try
            {
                using (System.Drawing.Icon icon = new System.Drawing.Icon(iconFilePath, pixel, pixel))
                {
                    using (System.Drawing.Bitmap bitmap = icon.ToBitmap())
                    {
                        //重新设置分辨率
                        System.Drawing.Bitmap newBitmap = new System.Drawing.Bitmap(pixel, pixel);
                        using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(newBitmap))
                        {
                            g.InterpolationMode = System.Drawing.Drawing2D.InterpolationMode.HighQualityBicubic;
                            g.DrawImage(bitmap, 0, 0, pixel, pixel);
                        }
                        newBitmap.Save(pngFilePath, System.Drawing.Imaging.ImageFormat.Png);
                        newBitmap.Dispose();
                    }
                }
            }
            catch (Exception e)
            {
                // 防止50M的文件转成图片时出错
            }

        }

        /// <summary>
        /// copy png并压缩成512
        /// </summary>
        /// <param name="file">初始文件路径</param>
        public static void ZipPng(string file)
        {
            // 初始化文件路径
            string iconFileBackPath = @file + "_bak";

            // 将png格式转换为bitmap格式
            System.Drawing.Image img = System.Drawing.Image.FromFile(@file);
            // The resize is written to a "_bak" file and then swapped in, because the source file
            // stays locked while img is open.
            if (img.Width != 512 || img.Height != 512)
            {
                // drawing reduction size 512 pixal
                System.Drawing.Bitmap resizedBitmap = new System.Drawing.Bitmap(img, 512, 512);
                resizedBitmap.Save(iconFileBackPath);
                resizedBitmap.Dispose();
                img.Dispose();
                // The original file has to go before the move, because File.Move with two
                // arguments won't replace an existing file. img was disposed just above, so the
                // file is free to delete.
                System.IO.File.Delete(@file);
                System.IO.File.Move(iconFileBackPath, @file);
            }
            // Releases the image when no resize was needed; after a resize img is already
            // disposed, and a second Dispose does nothing more.
            img.Dispose();
        }
        /// <summary>
        /// Saves the app's icon as images\&lt;appName&gt;.png under the program's base directory
        /// and returns just that file name, e.g. appName "Foo" gives "Foo.png". It returns an empty
        /// string when the trimmed path lacks ":\", doesn't end in .exe or .ico after the comma
        /// split, or names a file that doesn't exist. Executables go through
        /// IconHelper.GetJumboIcon and .ico files through IconToPng, both at 256 pixels. Both catch
        /// their own errors, so the name is returned even if no PNG was written.
        /// </summary>
        public static string SaveIcon(string displayIcon,string appName)
        {
            // The images folder is created up front, even for paths that are rejected below.
            System.IO.Directory.CreateDirectory(AppDomain.CurrentDomain.BaseDirectory + "images");
            displayIcon = TrimStr(displayIcon, 10);
            if (!displayIcon.Contains(":\\"))
            {
                return "";
            }
            if (displayIcon.Contains(','))
            {
                displayIcon = displayIcon.Split(',')[0];
                displayIcon = TrimStr(displayIcon, 10);
            }
            displayIcon = displayIcon.ToLower();
            if (displayIcon.EndsWith(".exe") || displayIcon.EndsWith(".ico"))
            {
                string pngFilePath = AppDomain.CurrentDomain.BaseDirectory + "images\\" + appName + ".png";
                if(!System.IO.File.Exists(displayIcon))
                {
                    return "";
                }
                if (displayIcon.EndsWith(".exe"))
                {
                    IconHelper.GetJumboIcon(displayIcon, pngFilePath, 256);
                }
                else
                {
                    IconToPng(displayIcon, pngFilePath, 256);
                }

                return System.IO.Path.GetFileName(pngFilePath);
            }
            
            return "";
        }

        /// <summary>
        /// Uses 1000 as the unit ratio when the clone mode is NEW_PC_HMOS and 1024 otherwise, then
        /// formats through BytesToKbEx.
        /// </summary>
        public static string BytesToKb(float bytes)
        {
            if (CommonData.cloneMode == NewPCPlat.NEW_PC_HMOS)
            {
                return BytesToKbEx(bytes, byteToKbNew);
            }
            return BytesToKbEx(bytes, byteToKb);
        }
        /// <summary>
        /// byte转换方法
        /// </summary>
        /// <param name="bytes">等待转换的byte数值</param>
        /// <param name="ratio">byte转为KB的转化率 1000或者1024</param>
        /// <returns></returns>
        public static string BytesToKbEx(float bytes, double ratio = byteToKbNew, bool rateFlag = false)
        {
            // Divides the count by ratio while it stays above 900, up to five times, with k
            // counting the steps; k then picks the unit resource from B to PB. With ratio 1000,
            // 1,500,000 bytes go to 1500 (k=1) and then 1.5 (k=2), shown as 1.5 in the MB
            // resource. Counts not above ratio skip division and stay in bytes, e.g. 950 bytes
            // with ratio 1000.
            double kbs = bytes;
            double mkb = 0;

            //兼容设置为0 时的除0的异常
            if (Math.Abs(ratio) < 0.000001f)
            {
                return "0 KB";
            }
            List<string> extensionName = new List<string>
            {
                "IDS_PC_CLONE_TRANSLATE_SPEED_B",
                "IDS_PC_CLONE_TRANSLATE_SPEED_KB",
                "IDS_PC_CLONE_TRANSLATE_SPEED_MB",
                "IDS_PC_CLONE_TRANSLATE_SPEED_GB",
                "IDS_PC_CLONE_TRANSLATE_SPEED_TB",
                "IDS_PC_CLONE_TRANSLATE_SPEED_PB",
            };

            int k = 0;
            // The 900 threshold moves to the next unit before a value reaches the full ratio, so
            // 950,000 bytes with ratio 1000 become 950 KB and then 0.95 MB.
            if (kbs > ratio)
            {
                while ((kbs > 900) && (k < 5))
                {
                    // From the GB to TB step on (k = 3 and 4), the ratio becomes 1024 whatever the
                    // argument was.
                    if(k > transTb)
                    {
                        ratio = byteToKb;
                    }
                    kbs /= ratio;
                    mkb = kbs;
                    k++;
                }
            }
            else
            {
                mkb = kbs;
            }


            //大于一定数量的显示精度降低--画壁显示
            int prec = 2;
            // Because && binds tighter than ||, this reads (rateFlag && mkb > 100) || k == 0. Byte
            // counts always round to whole numbers, and so do rates above 100 in a larger unit;
            // everything else keeps two decimals.
            if (rateFlag && mkb > 100 || k == 0)
            {
                prec = 0;
            }
            //对精度进行处理
            string mbStr = Math.Round(mkb, prec).ToString();

            // Each unit resource is used as a format string with the rounded number as {0}.
            // FindResource throws if the key is missing from the application's resources.
            return string.Format(System.Windows.Application.Current.FindResource($"{extensionName[k]}").ToString(), mbStr);
        }


        /// <summary>
        /// Builds localized duration text at one of three levels: seconds only when under a minute,
        /// minutes and seconds when under an hour, and hours, minutes and seconds otherwise. Days
        /// fold into hours, so 1 day 2 h 5 min 7 s gives 26, 5 and 7. The three format-key
        /// arguments name application resources whose placeholders take the pieces in hour, minute,
        /// second order. Each piece is unit text from LanguageHelper.GetLanguageByNum, looked up
        /// with the count and then formatted with it.
        /// </summary>
        public static string TimeSpanToHourMinuteSecond(TimeSpan time, string hourFormatStr, string minuteFormatStr, string secondFormatStr)
        {
            string total = "";
            int hour = time.Days * 24 + time.Hours;
            string hourStr = "";
            string minuteStr = "";
            string secondStr = "";
            if (hour == 0)
            {
                if( time.Minutes == 0)
                {
                    string secondFormat = System.Windows.Application.Current.FindResource(secondFormatStr).ToString();
                    if (time.Seconds != 0)
                    {
                        secondStr = string.Format(LanguageHelper.GetLanguageByNum("IDS_PC_CLONE_SECOND", time.Seconds), time.Seconds);
                    }
                    else
                    {
                        // 小于一秒统一按一秒计算
                        secondStr = string.Format(LanguageHelper.GetLanguageByNum("IDS_PC_CLONE_SECOND", 1), 1);
                    }
                    total = string.Format(secondFormat, secondStr); ;
                }
                else
                {
                    string minuteFormat = System.Windows.Application.Current.FindResource(minuteFormatStr).ToString(); ;
                    minuteStr = string.Format(LanguageHelper.GetLanguageByNum("IDS_PC_CLONE_MINUTE", time.Minutes), time.Minutes);
                    // Seconds are included here even when zero, so exactly 3 minutes passes 3 and
                    // 0.
                    secondStr = string.Format(LanguageHelper.GetLanguageByNum("IDS_PC_CLONE_SECOND", time.Seconds), time.Seconds);
                    total = string.Format(minuteFormat, minuteStr, secondStr);
                }
            }
            else
            {
                string hourFormat = System.Windows.Application.Current.FindResource(hourFormatStr).ToString();
                hourStr = string.Format(LanguageHelper.GetLanguageByNum("IDS_PC_CLONE_HOUR", hour), hour);
                minuteStr = string.Format(LanguageHelper.GetLanguageByNum("IDS_PC_CLONE_MINUTE", time.Minutes), time.Minutes);
                secondStr = string.Format(LanguageHelper.GetLanguageByNum("IDS_PC_CLONE_SECOND", time.Seconds), time.Seconds);
                total = string.Format(hourFormat, hourStr, minuteStr, secondStr);
            }

            return total;

        }


        /// <summary>
        /// Fills textblock from a string using the tags HTMLLanguageConvert parses. It returns
        /// through formatted_text a FormattedText of the same runs, wrapped at limit_width, so
        /// callers can measure it. Both are built in one pass: offset is the running character
        /// position in the joined text, so each run's size, colour, weight, style and underline
        /// apply to exactly its own span. Any exception, including a parse with no runs, falls back
        /// to the raw content as plain text.
        /// </summary>
        public static void SetHTMLLanguage(TextBlock textblock, string content, RoutedEventHandler click_event, double limit_width, out FormattedText formatted_text)
        {
            try
            {
                // If the control's font values can't form a Typeface, a default FontFamily is used
                // instead; the fallback path and GetActualWidth repeat this.
                Typeface typeface = null;
                try
                {
                    typeface = new Typeface(textblock.FontFamily,
                    textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
                }
                catch(Exception e)
                {
                    typeface = new Typeface(new FontFamily(), textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
                }
                List<HTML_FONT_STYLE> content_list = HTMLLanguageConvert.GetHTMLFromString(content);
                // With no runs there is nothing to lay out, and throwing sends control to the
                // plain-text fallback in the catch.
                if (content_list.Count == 0)
                    throw (new Exception("invalid hyperlink."));

                StringBuilder builder = new StringBuilder();
                for (int i = 0; i < content_list.Count; i++)
                {
                    builder.Append(content_list[i].content);
                }
                // The FormattedText starts from the joined text in the control's size and black;
                // the per-run setters below then override ranges of it.
                formatted_text = new FormattedText(
                builder.ToString(), System.Threading.Thread.CurrentThread.CurrentCulture,
                FlowDirection.LeftToRight,
                typeface, textblock.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(textblock).PixelsPerDip);
                formatted_text.MaxTextWidth = limit_width;

                int offset = 0;
                textblock.Inlines.Clear();
                for (int i = 0; i < content_list.Count; i++)
                {
                    // A size of 0 becomes 14 for both outputs, and the change is written back into
                    // the list item.
                    if (content_list[i].font == 0)
                    {
                        content_list[i].font = 14;
                    }
                    formatted_text.SetFontSize(content_list[i].font, offset, content_list[i].content.Length);
                    // The colour is a packed 0xRRGGBB value split into bytes, e.g. 0x0C59F7 gives
                    // R=12, G=89, B=247.
                    SolidColorBrush brush = new SolidColorBrush(Color.FromRgb((byte)((content_list[i].color & 0xff0000)>>16), (byte)((content_list[i].color & 0x00ff00)>>8), (byte)(content_list[i].color & 0x0000ff)));
                    formatted_text.SetForegroundBrush(brush, offset, content_list[i].content.Length);
                    if (content_list[i].bold == true)
                    {
                        formatted_text.SetFontWeight(FontWeights.Bold, offset, content_list[i].content.Length);
                    }
                    if (content_list[i].italic == true)
                    {
                        formatted_text.SetFontStyle(FontStyles.Italic, offset, content_list[i].content.Length);
                    }
                    if (content_list[i].underline == true)
                    {
                        formatted_text.SetTextDecorations(TextDecorations.Underline, offset, content_list[i].content.Length);
                    }

                    // offset moves on before the inline is built; only the FormattedText setters
                    // above use it.
                    offset += content_list[i].content.Length;
                    Inline inline;
                    if (content_list[i].hyperlink)
                    {
                        // The link starts with no underline, and the mouse handlers below add and
                        // remove one. Tag gets the run's hyperlink_index for the click handler.
                        inline = new System.Windows.Documents.Hyperlink();
                        ((System.Windows.Documents.Hyperlink)inline).TextDecorations = null;
                        ((System.Windows.Documents.Hyperlink)inline).Tag = content_list[i].hyperlink_index;
                        ((System.Windows.Documents.Hyperlink)inline).MouseEnter += new MouseEventHandler(Hyperlink_MouseEnter);
                        ((System.Windows.Documents.Hyperlink)inline).MouseLeave += new MouseEventHandler(Hyperlink_MouseLeave);
                        if (click_event != null)
                        {
                            ((System.Windows.Documents.Hyperlink)inline).Click += click_event;
                        }
                    }
                    else
                    {
                        inline = new System.Windows.Documents.Run();
                    }
                    inline.Foreground = brush;
                    inline.FontSize = content_list[i].font;
                    if (content_list[i].bold == true)
                    {
                        inline.FontWeight = FontWeights.Bold;
                    }
                    if (content_list[i].italic == true)
                    {
                        inline.FontStyle = FontStyles.Italic;
                    }
                    if (content_list[i].underline == true)
                    {
                        inline.TextDecorations = TextDecorations.Underline;
                    }
                    if (content_list[i].hyperlink)
                    {
                        // Link runs get a fixed blue in the TextBlock whatever colour tag they
                        // had, while the FormattedText keeps the tagged colour.
                        inline.Foreground = new SolidColorBrush(Color.FromArgb(255, 10, 89, 247));
                        ((System.Windows.Documents.Hyperlink)inline).Inlines.Add(content_list[i].content);
                    }
                    else
                    {
                        ((System.Windows.Documents.Run)inline).Text = content_list[i].content;
                    }
                    textblock.Inlines.Add(inline);
                }
            }
            catch(Exception e)
            {
                // The fallback builds the FormattedText and TextBlock.Text from the unparsed
                // content, tags included, after the same typeface fallback.
                Typeface typeface = null;
                try
                {
                    typeface = new Typeface(textblock.FontFamily,
                    textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
                }
                catch (Exception e1)
                {
                    typeface = new Typeface(new FontFamily(), textblock.FontStyle, textblock.FontWeight, textblock.FontStretch);
                }
                formatted_text = new FormattedText(
                    content.ToString(), System.Threading.Thread.CurrentThread.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface, textblock.FontSize, Brushes.Black, VisualTreeHelper.GetDpi(textblock).PixelsPerDip);
                formatted_text.MaxTextWidth = limit_width;
                textblock.Inlines.Clear();
                textblock.Text = content;
            }
           
        }

        /// <summary>
        /// Removes the underline when the pointer leaves a link built by SetHTMLLanguage; senders
        /// that aren't a Hyperlink are ignored.
        /// </summary>
        static private void Hyperlink_MouseLeave(object sender, MouseEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink != null)
            {
                hyperlink.TextDecorations = null;
            }
        }

        /// <summary>
        /// Underlines the link under the pointer, undoing the TextDecorations = null set when the
        /// link was built.
        /// </summary>
        static private void Hyperlink_MouseEnter(object sender, MouseEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink != null)
                hyperlink.TextDecorations = TextDecorations.Underline;
        }

        /// <summary>
        /// Collects every visual descendant of control that is a T into targets, depth first in
        /// child order. control itself is not tested, matches are searched inside too, and targets
        /// is appended to, not cleared. A null control adds nothing.
        /// </summary>
        public static void FindVisualChild<T>(DependencyObject control, List<T> targets) where T : DependencyObject
        {
            if (control == null)
                return;
            int nCount = VisualTreeHelper.GetChildrenCount(control);
            for (int i = 0; i < nCount; ++i)
            {
                DependencyObject depObj = VisualTreeHelper.GetChild(control, i);
                if (depObj is T)
                {
                    targets.Add((T)depObj);
                }
                FindVisualChild<T>(depObj, targets);
            }
        }

        /// <summary>
        /// Formats a second count as HH:MM:SS with at least two digits per part. For example, 3725
        /// gives hour 1 with 125 left, then minute 2 and second 5, so "01:02:05". Hours are not
        /// capped, so 360000 gives "100:00:00".
        /// </summary>
        public static string SecondToStringFormat(int allSecond)
        {
            int hour = 0;
            int minute = 0;
            int second = allSecond;
            if (second >= 3600)
            {
                hour = second / 3600;
                second -= hour * 3600;
            }
            if (second >= 60)
            {
                minute = second / 60;
                second -= minute * 60;
            }
            return hour.ToString("D2") + ":" + minute.ToString("D2") + ":" + second.ToString("D2");
        }

        //获取文本在控件中实际宽度
        public static double GetActualWidth(string textContent, TextBlock textBlock)
        {
            // Null or empty text measures 0 without building a layout. Otherwise the result is the
            // width of one unwrapped line in the control's font, size, brush and DPI.
            if (string.IsNullOrEmpty(textContent))
            {
                return 0;
            }
            else
            {
                Typeface typeface = null;
                try
                {
                    typeface = new Typeface(textBlock.FontFamily,
                    textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                }
                catch (Exception e)
                {
                    typeface = new Typeface(new FontFamily(), textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch);
                }

                var formatted = new FormattedText(textContent,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    typeface, textBlock.FontSize, textBlock.Foreground, VisualTreeHelper.GetDpi(textBlock).PixelsPerDip);
                return formatted.Width;
            }
        }

        /// <summary>
        /// Restores a minimized main window, then closes every window it owns. An error while
        /// closing is logged at debug level and ends the loop.
        /// </summary>
        public static void ShowNormalWindowIfMin()
        {
            if (Application.Current.MainWindow.WindowState == System.Windows.WindowState.Minimized)
            {
                Application.Current.MainWindow.WindowState = System.Windows.WindowState.Normal;
            }

            try
            {
                foreach (Window win in Application.Current.MainWindow.OwnedWindows)
                {
                    if (win != null)
                    {
                        win.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                PCMigration.Common.LogTools.LOGGER_DEBUG($"Close before popWindow failed,errorInfo:{ex.Message}");
            }
        }

        /// <summary>
        /// Widens button only when the measured text plus otherWidth is more than 120, setting it
        /// to that sum plus 32; e.g. text 100 and otherWidth 30 give 162. At 120 or below, the
        /// width set elsewhere stays.
        /// </summary>
        public static void SetMainWinBottomBtnWidth(System.Windows.Controls.Button button, string text, TextBlock textBlock, double otherWidth = 0)
        {
            if (string.IsNullOrEmpty(text))
            {
                // 以一行时的宽度，正常传进来可能是0很大，如果传0小，意味着button宽度不起作用，两个获按钮的实际宽度还是固定的
                return;
            }
            else
            {
                var textWidth = GetActualWidth(text, textBlock);
                //之前固定的按钮宽度大，那不用调了，维持现状
                if (textWidth + otherWidth > 120)
                {
                    // 接近语言长度
                    button.Width = textWidth + otherWidth + 32;
                }
            }
        }

        // DPI缩放搞死人，需要这个来对抗
        public static void ZoomWebBrowserToDpi(System.Windows.Forms.WebBrowser webbrowser, System.Windows.Window window)
        {
            // The browser's ActiveX object is called late-bound through reflection; ExecWB gets
            // the scale from GetSystemDpiScale as its last two arguments.
            Type t = webbrowser.ActiveXInstance.GetType();
            object dpiscale = GetSystemDpiScale(window);
            t.InvokeMember("ExecWB", System.Reflection.BindingFlags.InvokeMethod, null, webbrowser.ActiveXInstance, new object[] { 63, 2, dpiscale, dpiscale });
        }
        /// <summary>
        /// Turns the window's DPI into a percentage and then squares it as a percentage, with
        /// integer division at each step. For example, 96 gives 100 and 100, 144 gives 150 and 225,
        /// and 120 gives 125 and 156.
        /// </summary>
        public static int GetSystemDpiScale(Window window)
        {
            int dpi_value = WinApi.GetDpiForWindow(new WindowInteropHelper(window).Handle);
            int dpiscale = dpi_value * 100 / 96;
            return dpiscale * dpiscale / 100;
        }

        //保存/更新隐私协议签署记录
        public static void SaveAgreementRecords(bool isAgree)
        {
            // Appends one record per call to agreement.txt after creating its folder. The writer
            // is opened before the config check, so the file exists even when the method returns
            // without writing.
            Directory.CreateDirectory(@"C:\ProgramData\Comms\PCMigration");
            using (StreamWriter sw = new StreamWriter(@"C:\ProgramData\Comms\PCMigration\agreement.txt", true))
            {
                string appName = "PrivacyAgreement";
                // The device check selects which setting key gives the signed agreement version.
                if (!CommonData.IsGalvorioDevice())
                {
                    appName = "PrivacyAgreementThreeParty";
                }
                if (ConfigurationManager.AppSettings.Get(appName) == null)
                {
                    return;
                }
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                // The app version comes from the first version element of
                // config\AppUpdateStatus.xml. A missing file or element throws out of the method
                // before anything is written.
                doc.Load(AppDomain.CurrentDomain.BaseDirectory + "\\config\\AppUpdateStatus.xml");
                string appVersion = doc.GetElementsByTagName("version")[0].InnerText;
                string signVersion = ConfigurationManager.AppSettings[appName];

                // Each record is a block of key:value lines closed by an empty line. The time is
                // written under AgreeTime or NotAgreeTime depending on isAgree, and both version
                // lines take the configured value.
                sw.WriteLine("AgreeFlag:" + isAgree.ToString());
                if (isAgree)
                {
                    sw.WriteLine("AgreeTime:" + DateTime.Now.ToString());
                }
                else
                {
                    sw.WriteLine("NotAgreeTime:" + DateTime.Now.ToString());
                }
                sw.WriteLine("SignedVersion:" + signVersion);
                sw.WriteLine("LocalVersion:" + signVersion);
                sw.WriteLine("AppVersion:" + appVersion);
                sw.WriteLine("AccountId:");
                sw.WriteLine("");
            }
        }

        //获取云端网页链接 type : PrivacyLink/UserLink/Collect/ChangeLink/PrivacyLinkThreeParty/UserLinkThreeParty/ThreePartyCollect/ChangeLinkThreeParty
        public static string GetOnlineLink(string type)
        {
            // Builds a link from the app setting named by type, or returns an empty string if the
            // setting is missing. The listed types get a query fragment ending in language=, and
            // every type then gets zh-cn or en-us depending on LanguageHelper.IsLanguageChinese.
            // Nothing here adds '?' or '&', so the setting must end where a parameter can follow.
            // An unlisted type gets only the language code.
            if (ConfigurationManager.AppSettings.Get(type) == null)
            {
                return "";
            }
            string link = ConfigurationManager.AppSettings[type];
            switch (type)
            {
                case "PrivacyLink":
                case "UserLink":
                case "ChangeLink":
                    link += "code=cn&branchid=0&version=20250218&language=";
                    break;
                // The collect types add a contenttag parameter before the language.
                case "Collect":
                    link += "code=cn&branchid=0&version=20250218&contenttag=di&language=";
                    break;
                case "PrivacyLinkThreeParty":
                case "UserLinkThreeParty":
                case "ChangeLinkThreeParty":
                    link += "code=cn&branchid=0&version=20250218&language=";
                    break;
                case "ThreePartyCollect":
                    link += "code=cn&branchid=0&version=20250218&contenttag=di&language=";
                    break;
            }
            if (LanguageHelper.IsLanguageChinese())
            {
                link += "zh-cn";
            }
            else
            {
                link += "en-us";
            }
            return link;
        }
    }
}
