/*
 * Runs the whole program through ProgramTests.Run on a TestMachine, whose cim folder holds
 * instance files read by CimInstance. The tests check the exit code, the printed text, the files
 * that reach the driverstore and msi folders, and registry values. Each test builds its
 * TestMachine first and then edits it into one case, such as a removed controller, a newer Intel
 * driver, or a RAID or VMD device. Device and SignedDriver write instance text that PlatformTests
 * reuses.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Xunit;

namespace SetupRST.Tests
{
    public class InstallTests
    {
        /// <summary>
        /// Device id written as DeviceID into sata.txt instance files by these tests and
        /// PlatformTests.
        /// </summary>
        public const string SataDevice = @"PCI\VEN_8086&DEV_A352&SUBSYS_86941043&REV_10\3&11583659&0&B8";

        /// <summary>
        /// Writes one line per property in the Name:type=value form. HardwareID and CompatibleID
        /// are string[] with one item each, and a further HardwareID line appended later adds a
        /// second item.
        /// </summary>
        public static string Device(string deviceId, string hardwareId, string compatibleId) =>
            $"DeviceID:string={deviceId}\nHardwareID:string[]={hardwareId}\nCompatibleID:string[]={compatibleId}\n";

        public static string SignedDriver(string deviceId, string provider, string version) =>
            $"DeviceID:string={deviceId}\nDriverVersion:string={version}\nDriverProviderName:string={provider}\n";

        /// <summary>
        /// Returns the installed file names in ordinal order, or an empty array when no run created
        /// the folder, so tests can compare against an exact array.
        /// </summary>
        private static string[] DriverStore(TestMachine machine) =>
            machine.Exists("driverstore") ? Directory.GetFiles(machine.Path("driverstore")).Select(Path.GetFileName).OrderBy(f => f, StringComparer.Ordinal).ToArray() : new string[0];

        [Fact]
        public void InstallsOnTheSampleMachine()
        {
            var machine = new TestMachine();

            var (code, output) = ProgramTests.Run("/s", "/acceptEULA");

            Assert.Equal(WindowsError.SUCCESS, code);
            // The sample run is expected to print SetupProcedure_DriverInjectionFailed and still
            // end with SUCCESS.
            Assert.Contains("SetupProcedure_DriverInjectionFailed", output);
            Assert.Equal(new[] { "iaAHCIC.inf", "iaStorHsaComponent.inf", "iaStorHsa_Ext.inf" }, DriverStore(machine));
            var registry = new RegistryApi();
            Assert.Equal("17.5", registry.GetValue(RegistryRootKeyName.LocalMachine, @"SOFTWARE\Intel\RST", "DowngradeAllowedVersion"));
            Assert.Equal(0, registry.GetValue(RegistryRootKeyName.LocalMachine, @"SOFTWARE\Intel\RST", "DowngradeRequiredFeatures"));
            Assert.True(machine.Exists(@"msi\RstDowngradeGuard.msi"));
            Assert.True(machine.Exists(@"msi\OptaneDowngradeGuard.msi"));
            var log = File.ReadAllText(Path.Combine(Path.GetTempPath(), "SetupRST.log"));
            Assert.Contains("AHCI supported True", log);
            Assert.Contains("version change Reinstall", log);
            var rebootPending = new RebootPendingApi(new TestLogger(), new GlobalAtomApi(new TestLogger()));
            Assert.False(rebootPending.IsRebootPending);

            // Appending a line makes the stored iaAHCIC.inf differ from the bundled one. The
            // second run is then expected to ask for a reboot and leave the reboot-pending flag
            // set.
            File.AppendAllText(machine.Path(@"driverstore\iaAHCIC.inf"), "; an older build\n");
            Assert.Equal(WindowsError.SUCCESS_REBOOT_REQUIRED, ProgramTests.Run("/s", "/acceptEULA").code);
            Assert.True(rebootPending.IsRebootPending);
            // Clearing the flag through its setter is checked as well, and it leaves no pending
            // reboot for later tests.
            rebootPending.IsRebootPending = false;
            Assert.False(rebootPending.IsRebootPending);
        }

        [Theory]
        [InlineData("/nodrv", new[] { "iaStorHsaComponent.inf", "iaStorHsa_Ext.inf" })]
        [InlineData("/onlydriver", new[] { "iaAHCIC.inf" })]
        public void NoDriverAndOnlyDriverInstallTheirPart(string option, string[] installed)
        {
            var machine = new TestMachine();

            Assert.Equal(WindowsError.SUCCESS, ProgramTests.Run("/s", "/acceptEULA", option).code);

            Assert.Equal(installed, DriverStore(machine));
            // The msi folder is expected with /onlydriver and not with /nodrv.
            Assert.Equal(option == "/onlydriver", machine.Exists("msi"));
        }

        [Theory]
        [InlineData("no controller", InternalErrorCode.Setup_PlatformNotSupported)]
        [InlineData("newer Intel driver", InternalErrorCode.Setup_DowngradeNotAllowed)]
        [InlineData("no EULA", InternalErrorCode.Setup_Eula_Not_Accepted)]
        public void RefusedInstallChangesNothing(string machineCase, InternalErrorCode expected)
        {
            var machine = new TestMachine();
            var args = new[] { "/s", "/acceptEULA" };
            // Deleting sata.txt leaves no controller. A signed Intel driver at 20.1.0.1000, with
            // an allowed downgrade version of 19.6, is a refused downgrade. Running with no
            // arguments at all leaves the EULA unaccepted.
            switch (machineCase)
            {
                case "no controller":
                    File.Delete(machine.Path(@"cim\Win32_PnPEntity\sata.txt"));
                    break;
                case "newer Intel driver":
                    machine.Write(@"cim\Win32_PnPSignedDriver\sata.txt", SignedDriver(SataDevice, "Intel Corporation", "20.1.0.1000"));
                    new RegistryApi().SetValue(RegistryRootKeyName.LocalMachine, @"SOFTWARE\Intel\RST", "DowngradeAllowedVersion", "19.6");
                    break;
                default:
                    args = new string[0];
                    break;
            }

            var (code, output) = ProgramTests.Run(args);

            Assert.Equal(WindowsError.INSTALL_FAILURE, code);
            // The trimmed output must be only the error code's name.
            Assert.Equal(expected.ToString(), output.Trim());
            Assert.False(machine.Exists("driverstore"));
            Assert.False(machine.Exists("msi"));
        }

        /// <summary>
        /// other.txt sits beside the sample's AHCI controller: a VMD device wins over it, while
        /// AHCI wins over a RAID device.
        /// </summary>
        [Theory]
        [InlineData(@"PCI\VEN_8086&DEV_9A0B", @"PCI\VEN_8086&DEV_9A0B&CC_0104", "iaStorVD.inf")]
        [InlineData(@"PCI\VEN_8086&DEV_2822&CC_0104", @"PCI\VEN_8086&CC_0104", "iaAHCIC.inf")]
        public void VmdGoesBeforeAhciAndAhciBeforeRaid(string hardwareId, string compatibleId, string baseInf)
        {
            var machine = new TestMachine();
            machine.Write(@"cim\Win32_PnPEntity\other.txt", Device(@"PCI\OTHER\1", hardwareId, compatibleId));

            Assert.Equal(WindowsError.SUCCESS, ProgramTests.Run("/s", "/acceptEULA", "/onlydriver").code);

            Assert.Equal(new[] { baseInf }, DriverStore(machine));
        }

        [Fact]
        public void RaidDriverOnlyForAnIntelRaidController()
        {
            var machine = new TestMachine();
            // Overwriting sata.txt replaces the sample's AHCI controller with an Intel RAID one,
            // so iaStorAC.inf alone is expected.
            machine.Write(@"cim\Win32_PnPEntity\sata.txt", Device(SataDevice, @"PCI\VEN_8086&DEV_2822&CC_0104", @"PCI\VEN_8086&CC_0104"));

            Assert.Equal(WindowsError.SUCCESS, ProgramTests.Run("/s", "/acceptEULA", "/onlydriver").code);

            Assert.Equal(new[] { "iaStorAC.inf" }, DriverStore(machine));
        }
    }
}
