/*
 * Runs the location consent round trip on the real registry: GetLocationSwitch reads the current
 * values, SetLocationSwitchAllow opens them, and SetLocationSwitchOriginal must bring back exactly
 * what was read.
 */
namespace PCMigration.Tests
{
    using Microsoft.Win32;
    using PCMigration.Tools;
    using Xunit;

    public class LocationSwitchTests
    {
        private const string LocationPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\CapabilityAccessManager\ConsentStore\location\";
        private const string DesktopPath = LocationPath + @"\NonPackaged";

        [Fact]
        public void StartAllowsLocationAndExitRestoresTheUsersValues()
        {
            // Machine and desktop-app values start at Deny and the user value at Allow, so the
            // restored values can be told apart from what the allow step writes.
            SetValue(Registry.LocalMachine, LocationPath, "Deny");
            SetValue(Registry.CurrentUser, LocationPath, "Allow");
            SetValue(Registry.CurrentUser, DesktopPath, "Deny");

            CommonTools.GetLocationSwitch();
            CommonTools.SetLocationSwitchAllow();
            Assert.Equal("Allow", GetValue(Registry.LocalMachine, LocationPath));
            Assert.Equal("Allow", GetValue(Registry.CurrentUser, DesktopPath));

            CommonTools.SetLocationSwitchOriginal();
            Assert.Equal("Deny", GetValue(Registry.LocalMachine, LocationPath));
            Assert.Equal("Allow", GetValue(Registry.CurrentUser, LocationPath));
            Assert.Equal("Deny", GetValue(Registry.CurrentUser, DesktopPath));
        }

        private static void SetValue(RegistryKey root, string path, string value)
        {
            // CreateSubKey opens the key when it already exists, so a rerun overwrites the value
            // rather than failing.
            using (RegistryKey key = root.CreateSubKey(path))
            {
                key.SetValue("Value", value);
            }
        }

        private static object GetValue(RegistryKey root, string path)
        {
            // OpenSubKey gives null for a missing key, so this relies on the keys SetValue
            // created.
            using (RegistryKey key = root.OpenSubKey(path))
            {
                return key.GetValue("Value");
            }
        }
    }
}
