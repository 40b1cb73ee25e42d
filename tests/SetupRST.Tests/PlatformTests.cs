/*
 * Runs platform detection directly instead of through Program.Main. DetectPlatform unpacks the
 * embedded driver bundles, loads their INF files, builds the configuration through
 * Program.CreatePlatformConfiguration and detects against the current TestMachine. The tests edit
 * that machine's CIM files to check how the installed driver's version is compared with the
 * package, and how HardwareChecker matches devices.
 */
using System.IO;
using System.Linq;
using Core;
using Core.Cim;
using Core.Driver;
using Core.EmbeddedResources;
using Core.Hardware;
using Core.Inf;
using Core.Platform;
using Core.SystemApi;
using Core.Uefi;
using Interfaces.Core.Hardware;
using Interfaces.SetupProcedures;
using Xunit;

namespace SetupRST.Tests
{
    public class PlatformTests
    {
        private static PlatformConfiguration DetectPlatform()
        {
            var logger = new TestLogger();
            var fileSystem = new FileSystem();
            var drivers = new DriverRepository(logger, new EmbeddedResourceExtractor(logger, typeof(Program).Assembly), fileSystem);
            var infRepository = new InfRepository(name => new InfDocument(name), new InfParser(fileSystem, s => new InfTargetOsVersion(s)), fileSystem);
            // The bundles are unpacked into the temporary directory and their INFs are loaded
            // before the using block disposes it.
            using (var temp = new SecureDirectory(fileSystem))
            {
                drivers.LoadBundles(temp);
                infRepository.Load(drivers);
            }

            var platform = Program.CreatePlatformConfiguration(
                logger, new CimHelper(logger), infRepository, new Core.RaidSwitch.RaidSwitch(logger, new UefiManager(), fileSystem));
            platform.DetectPlatformConfiguration();
            return platform;
        }

        /// <summary>
        /// With 19.5.0.1037 giving Reinstall, an older Intel driver means Upgrade and a newer one
        /// Downgrade. A Microsoft driver gives Reinstall whatever its version, and with no
        /// controller at all the result is Clean.
        /// </summary>
        [Theory]
        [InlineData("Intel Corporation", "19.0.0.1", VersionChange.Upgrade)]
        [InlineData("Intel Corporation", "20.1.0.1000", VersionChange.Downgrade)]
        [InlineData("Intel Corporation", "19.5.0.1037", VersionChange.Reinstall)]
        [InlineData("Microsoft", "20.1.0.1000", VersionChange.Reinstall)]
        [InlineData(null, null, VersionChange.Clean)]
        public void VersionChangeComparesTheIntelDriverWithThePackage(string provider, string version, VersionChange expected)
        {
            var machine = new TestMachine();
            if (provider == null)
            {
                File.Delete(machine.Path(@"cim\Win32_PnPEntity\sata.txt"));
            }
            else
            {
                machine.Write(@"cim\Win32_PnPSignedDriver\sata.txt", InstallTests.SignedDriver(InstallTests.SataDevice, provider, version));
            }

            Assert.Equal(expected, DetectPlatform().VersionChange);
        }

        [Fact]
        public void TwoAhciControllersTakeTheFirst()
        {
            var machine = new TestMachine();
            // CimSession lists instance files in ordinal order, so sata.txt comes before sata2.txt
            // ('.' sorts before '2'). The result stays Reinstall, so the sample's controller
            // remains the one compared.
            machine.Write(@"cim\Win32_PnPEntity\sata2.txt", InstallTests.Device(@"PCI\SATA\2", @"PCI\VEN_8086&DEV_A352&CC_0106", @"PCI\VEN_8086&CC_0106"));

            Assert.Equal(VersionChange.Reinstall, DetectPlatform().VersionChange);
        }

        [Fact]
        public void HardwareCheckerMatchesHardwareAndCompatibleIds()
        {
            var machine = new TestMachine();
            // The appended line gives raid.txt a second hardware id, since CimInstance gathers
            // repeated string[] lines into one array.
            machine.Write(@"cim\Win32_PnPEntity\raid.txt", InstallTests.Device(@"PCI\RAID\1", @"PCI\VEN_8086&DEV_2822&CC_0104", @"PCI\VEN_8086&CC_0104")
                + @"HardwareID:string[]=PCI\VEN_8086&DEV_2822&CC_010400");
            var logger = new TestLogger();
            var checker = new HardwareChecker(logger, new CimHelper(logger));

            var byHardwareId = checker.GetMatchedDevices(new[] { @"PCI\VEN_8086&DEV_A352&CC_0106" }).Single();
            // The first id matches raid.txt by its compatible id; the second id matches nothing
            // and must not add a device.
            var byCompatibleId = checker.GetMatchedDevices(new[] { @"PCI\VEN_8086&CC_0104", @"PCI\VEN_1234" }).Single();

            Assert.Equal(InstallTests.SataDevice, byHardwareId.DeviceId);
            Assert.Equal("Microsoft", byHardwareId.Driver.DriverProviderName);
            Assert.False(byHardwareId.Driver.IsIntel);
            Assert.Equal(@"PCI\RAID\1", byCompatibleId.DeviceId);
            Assert.False(byCompatibleId.HasDriver);
            // A lower-case id is expected to match nothing, so matching heeds case.
            Assert.Empty(checker.GetMatchedDevices(new[] { @"pci\ven_8086&cc_0106" }));
            Assert.Equal(new[] { byCompatibleId }, checker.GetRaidControllers(checker.GetDevices()));
            // With an Intel RAID controller present, the SATA mode is expected to be Raid.
            Assert.Equal(SataControllerMode.Raid, checker.GetSataControllerMode());
        }
    }
}
