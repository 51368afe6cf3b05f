/*
 * Notifies the user that the privacy statement, the terms, or both have changed, choosing title,
 * details and link text from the PrivacySignResult passed in. Each link click is mapped to an
 * index. Index 0 opens the change page in the external browser, and any other index opens a modal
 * WebWindow owned by this window. Agreeing records the signed versions and app version in the
 * registry and closes with DialogResult true; cancel and close both return false.
 */
using Microsoft.Win32;
using PCMigration.Common;
using System;
using System.Configuration;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Xml;
using PCMigration.Tools;

namespace PCMigration
{
    /// <summary>
    /// ChangeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ChangeWindow : Window
{
        /// <summary>
        /// The kind of change being announced. InitTexts uses it to pick the texts, and
        /// Hyperlink_Click uses it to remap link indices.
        /// </summary>
        private PrivacySignResult sign;
        private const int TEXT_WIDTH = 352;
        public ChangeWindow(PrivacySignResult signResult)
        {
            InitializeComponent();

            this.sign = signResult;

            InitTexts();
        }

        private void InitTexts()
        {
            // Any value other than PRIVARY_CHANGE and USER_CHANGE falls through to the combined
            // notice.
            if (this.sign.Equals(PrivacySignResult.PRIVARY_CHANGE))
            {
                tbTitle.Text = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_CHANGE_NOTICE").ToString();
                tbChangeDetails.Text = Application.Current.FindResource("IDS_PC_CLONE_PRIVACY_CHANGE_DETAILS").ToString();
                tbChangeLinks.Text = Application.Current.FindResource("IDS_PC_CLONE_CURRENT_PRIVACY_LINK").ToString();
            }
            else if (this.sign.Equals(PrivacySignResult.USER_CHANGE))
            {
                tbTitle.Text = Application.Current.FindResource("IDS_PC_CLONE_TERMS_CHANGE_NOTICE").ToString();
                tbChangeDetails.Text = Application.Current.FindResource("IDS_PC_CLONE_TERMS_CHANGE_DETAILS").ToString();
                tbChangeLinks.Text = Application.Current.FindResource("IDS_PC_CLONE_CURRENT_TERMS_LINK").ToString();
            }
            else
            {
                tbTitle.Text = Application.Current.FindResource("IDS_PC_CLONE_CHANGE_NOTICE").ToString();
                tbChangeDetails.Text = Application.Current.FindResource("IDS_PC_CLONE_CHANGE_DETAILS").ToString();
                tbChangeLinks.Text = Application.Current.FindResource("IDS_PC_CLONE_CURRENT_LINK").ToString();
            }

            FormattedText formatTo = null;
            // The chosen link text is rebuilt in place at width 352, with Hyperlink_Click passed
            // as the click handler.
            CommonTools.SetHTMLLanguage(tbChangeLinks, tbChangeLinks.Text, Hyperlink_Click, TEXT_WIDTH, out formatTo);
        }

        /// <summary>
        /// textblock inline控件中超链接点击事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Hyperlink hyperlink = sender as Hyperlink;
            if (hyperlink == null || hyperlink.Tag == null)
            {
                return;
            }

            TextBlock tbParent = hyperlink.Parent as TextBlock;
            if (tbParent == null)
            {
                return;
            }
            string hyperIndex = string.Empty;
            int index = 0;
            // A Tag that is not an integer leaves index at 0 and hyperIndex empty.
            if (int.TryParse(hyperlink.Tag.ToString(), out index))
            {
                hyperIndex = index.ToString();
            }

            // In the terms-only notice the second link is the terms document, so 1 becomes 2,
            // which WebWindow maps to the user terms instead of the privacy statement.
            if (this.sign.Equals(PrivacySignResult.USER_CHANGE) && index == 1)
            {
                index++;
                hyperIndex = index.ToString();
            }

            SwitchView(hyperIndex);
        }

        private void SwitchView(string hyperIndex)
        {
            if (hyperIndex == "0") // 查看隐私声明变更详情，跳转浏览器打开隐私声明网页
            {
                String url = CommonTools.GetOnlineLink("ChangeLink");
                if (!CommonData.IsGalvorioDevice())
                {
                    // Devices for which IsGalvorioDevice is false use the ThreeParty variant of
                    // the change link.
                    url = CommonTools.GetOnlineLink("ChangeLinkThreeParty");
                }
                System.Diagnostics.Process.Start(url);
            }
            else
            {
                // The web window is shown modally with this window as owner, so the notice is
                // blocked until it closes.
                WebWindow webWin = new WebWindow(hyperIndex);
                webWin.Owner = this;
                webWin.ShowDialog();
            }
        }

        /// <summary>
        /// 点击同意按钮后的处理
        /// </summary>

        private void BtnAgree_Click(object sender, RoutedEventArgs e)
        {
            // Performs the same registry writes as the first-run agreement, except that the
            // user-experience flag is not touched and no install report is sent.
            string msSoftWareKey = "SOFTWARE\\PCMigration\\Agreement\\";
            using (RegistryKey hKey = Registry.CurrentUser.OpenSubKey(msSoftWareKey, true))
            {
                if (hKey != null)
                {
                    // If any setting is missing, the method ends without closing the dialog.
                    if (ConfigurationManager.AppSettings.Get("PrivacyAgreement") == null ||
                        ConfigurationManager.AppSettings.Get("UserAgreement") == null ||
                        ConfigurationManager.AppSettings.Get("PrivacyAgreementThreeParty") == null ||
                        ConfigurationManager.AppSettings.Get("UserAgreementThreeParty") == null)
                    {
                        return;
                    }
                    string galvorioPrivacyVersion = ConfigurationManager.AppSettings["PrivacyAgreement"];
                    string galvorioUserVersion = ConfigurationManager.AppSettings["UserAgreement"];
                    string threePrivacyVersion = ConfigurationManager.AppSettings["PrivacyAgreementThreeParty"];
                    string threeUserVersion = ConfigurationManager.AppSettings["UserAgreementThreeParty"];
                    if (CommonData.IsGalvorioDevice())
                    {
                        hKey.SetValue("LocalVersion", galvorioPrivacyVersion);
                        hKey.SetValue("SignedVersion", galvorioPrivacyVersion);
                        hKey.SetValue("UserVersion", galvorioUserVersion);
                    }
                    else
                    {
                        hKey.SetValue("LocalVersion", threePrivacyVersion);
                        hKey.SetValue("SignedVersion", threePrivacyVersion);
                        hKey.SetValue("UserVersion", threeUserVersion);
                    }
                    hKey.SetValue("AgreeFlag", "1");

                    // AppVersion is written as an empty string if the status file cannot be read.
                    string appVersion = "";
                    try
                    {
                        XmlDocument appxml = new XmlDocument();
                        appxml.Load(AppDomain.CurrentDomain.BaseDirectory + "\\config\\AppUpdateStatus.xml");
                        appVersion = appxml.GetElementsByTagName("version")[0].InnerText;
                    }
                    catch (Exception)
                    {
                        LogTools.LOGGER_WARN("appVersion load error");
                    }
                    hKey.SetValue("AppVersion", appVersion);
                    CommonTools.SaveAgreementRecords(isAgree: true);
                }
            }

            this.DialogResult = true;
        }

        /// <summary>
        /// 点击不同意按钮后的处理
        /// </summary>

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        //窗口关闭按钮的单击事件
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }

        /// <summary>
        /// 窗口拖动
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Only a press inside the top 48-pixel band, across the window's width, starts a drag.
            Point currentPosition = e.MouseDevice.GetPosition(this);
            if (currentPosition.X <= Width && currentPosition.X > 0 && currentPosition.Y <= 48 && currentPosition.Y > 0)
            {
                if (e.ButtonState == MouseButtonState.Pressed)
                {
                    this.DragMove();
                }
            }
        }
    }
}
