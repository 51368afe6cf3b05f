/*
 * Checks CommonData's version comparison and its device check, which reads the BIOS manufacturer
 * from the machine registry.
 */
namespace PCMigration.Tests
{
    using Microsoft.Win32;
    using PCMigration.Common;
    using Xunit;

    public class CommonDataTests
    {
        [Theory]
        [InlineData("1.10", "1.9", 1)]
        [InlineData("2.0.1", "2.0.3", -1)]
        [InlineData("3.1", "3.1.0", 0)]
        public void CompareVersionComparesDottedPartsAsNumbers(string a, string b, int expected)
        {
            Assert.Equal(expected, CommonData.CompareVersion(a, b));
        }

        [Fact]
        public void IsGalvorioDeviceReadsTheBiosManufacturer()
        {
            // CreateSubKey under LocalMachine needs write access, so this test has to run
            // elevated.
            using (RegistryKey bios = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
            {
                object saved = bios.GetValue("SystemManufacturer");
                try
                {
                    bios.SetValue("SystemManufacturer", "GALVORIO TECHNOLOGIES");
                    Assert.True(CommonData.IsGalvorioDevice());
                    bios.SetValue("SystemManufacturer", "Other Maker");
                    Assert.False(CommonData.IsGalvorioDevice());
                }
                finally
                {
                    // Puts the machine back; passing false lets DeleteValue do nothing when the
                    // value was never there.
                    if (saved == null)
                    {
                        bios.DeleteValue("SystemManufacturer", false);
                    }
                    else
                    {
                        bios.SetValue("SystemManufacturer", saved);
                    }
                }
            }
        }
    }
}
