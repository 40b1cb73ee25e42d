using System.IO;
using Core.SystemApi;
using Core.Uefi;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Microsoft.Win32;
using Xunit;

namespace SetupRST.Tests
{
    public class RaidSwitchTests
    {
        private const string EfiGlobal = "{8BE4DF61-93CA-11D2-AA0D-00E098032B8C}";
        private const string RstConfigVariable = @"uefi\RstOptaneConfig-{4DA4F952-2516-4D06-8975-65036403A8C7}";
        private const string Winlogon = @"SOFTWARE\Microsoft\Windows NT\CurrentVersion\Winlogon";

        private static string Shell
        {
            get => (string)new RegistryApi().GetValue(RegistryRootKeyName.LocalMachine, Winlogon, "Shell");
            set => new RegistryApi().SetValue(RegistryRootKeyName.LocalMachine, Winlogon, "Shell", value);
        }

        private static string Read(TestMachine machine, string part) => File.ReadAllText(machine.Path(part)).Trim();

        [Fact]
        public void SwitchSchedulesTheSafeModeInstallerAndRestarts()
        {
            var machine = new TestMachine();
            var launcher = Path.Combine(ProgramTests.NewFolderName(), "launcher.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(launcher));
            File.WriteAllText(launcher, string.Empty);

            var (code, _) = ProgramTests.Run("/s", "/acceptEULA", "/raidswitch", "/launcherpath", launcher);

            Assert.Equal(WindowsError.SUCCESS_REBOOT_REQUIRED, code);
            Assert.StartsWith("explorer.exe, \"", Shell);
            var smoiLauncher = Shell.Split('"')[1];
            Assert.EndsWith("\"" + launcher + "\"", Shell);
            Assert.Equal("SmoiLauncher.exe", Path.GetFileName(smoiLauncher));
            Assert.True(File.Exists(Path.Combine(Path.GetDirectoryName(smoiLauncher), "Smoi.exe")));
            Assert.Equal("00 00 01 00 02 00", Read(machine, @"uefi\BootOrder-" + EfiGlobal));
            Assert.Equal("02", Read(machine, RstConfigVariable));
            Assert.Equal("safeboot minimal", Read(machine, "bcd"));
            Assert.Contains("Flags=6", Read(machine, "restart"));
        }

        [Theory]
        [InlineData("0", WindowsError.SUCCESS)]
        [InlineData("1603", WindowsError.INSTALL_FAILURE)]
        public void ResultRunCleansUpAndReportsTheSafeModeResult(string returnCode, WindowsError expected)
        {
            var machine = new TestMachine();
            Assert.Equal(WindowsError.SUCCESS_REBOOT_REQUIRED, ProgramTests.Run("/s", "/acceptEULA", "/raidswitch").code);
            var dir = ProgramTests.NewFolderName();

            var (code, output) = ProgramTests.Run("/RaidSwitchResult", returnCode, dir);

            Assert.Equal(expected, code);
            Assert.Equal(expected == WindowsError.SUCCESS ? string.Empty : "Setup_RaidSwitchFailed", output.Trim());
            Assert.Equal("explorer.exe", Shell);
            Assert.Equal(string.Empty, Read(machine, "bcd"));
            Assert.Equal("00", Read(machine, RstConfigVariable));
            Assert.False(Directory.Exists(dir));
        }

        [Theory]
        [InlineData("uefi", InternalErrorCode.RaidSwitch_BiosNotSupported)]
        [InlineData(@"uefi\Boot0000-" + EfiGlobal, InternalErrorCode.UefiManager_WindowsBootManagerNotFound)]
        public void FailedSwitchLeavesOrUndoesTheMachine(string removed, InternalErrorCode expected)
        {
            var machine = new TestMachine();
            if (Directory.Exists(machine.Path(removed)))
            {
                Directory.Delete(machine.Path(removed), true);
            }
            else
            {
                File.Delete(machine.Path(removed));
            }

            var tempFolders = Directory.GetDirectories(Path.GetTempPath()).Length;

            var (code, output) = ProgramTests.Run("/s", "/acceptEULA", "/raidswitch");

            Assert.Equal(WindowsError.INSTALL_FAILURE, code);
            Assert.Equal(expected.ToString(), output.Trim());
            Assert.Equal("explorer.exe", Shell);
            Assert.False(machine.Exists("restart"));
            Assert.True(!machine.Exists("bcd") || Read(machine, "bcd") == string.Empty);
            Assert.Equal(tempFolders, Directory.GetDirectories(Path.GetTempPath()).Length);
        }

        [Fact]
        public void UefiManagerFindsWindowsBootManagerAndPutsItFirst()
        {
            var machine = new TestMachine();
            machine.Write(@"uefi\BootOrder-" + EfiGlobal, "02 00 01 00 00 00 01 00");
            var uefi = new UefiManager();

            Assert.True(uefi.CheckIfUefiBasedSystem());
            Assert.True(uefi.CheckIfRstConfigVariablePresent());
            Assert.False(uefi.IsWindowsManagerAtBoot0());
            Assert.True(uefi.SetWindowsBootManagerAtBoot0());
            Assert.True(uefi.IsWindowsManagerAtBoot0());
            Assert.Equal("00 00 02 00 01 00 01 00", Read(machine, @"uefi\BootOrder-" + EfiGlobal));

            File.Delete(machine.Path(RstConfigVariable));
            Assert.False(uefi.CheckIfRstConfigVariablePresent());
            Directory.Delete(machine.Path("uefi"), true);
            Assert.False(uefi.CheckIfUefiBasedSystem());
        }

        [Fact]
        public void RstConfigKeepsTheOtherBits()
        {
            var config = new RstConfig(0xFD);
            Assert.True(config.RemapEnable);
            Assert.False(config.ModeSwitch);

            config.ModeSwitch = true;
            config.RemapEnable = false;

            Assert.Equal(0xFE, config.Value);
        }

        [Fact]
        public void CleanUpRemovesOnlyTheSmoiShellEntries()
        {
            new TestMachine();
            var raidSwitch = new Core.RaidSwitch.RaidSwitch(new TestLogger(), new UefiManager(), new FileSystem());

            Shell = "explorer.exe, \"C:\\Temp\\x\\SmoiLauncher.exe\" \"C:\\SetupRST.exe\", custom.exe";
            raidSwitch.CleanUpScheduledSafeModeInstaller();
            Assert.Equal("explorer.exe, custom.exe", Shell);

            raidSwitch.SetUpSafeModeInstaller(@"C:\Temp\y", @"C:\SetupRST.exe");
            Assert.Equal("explorer.exe, custom.exe, \"C:\\Temp\\y/SmoiLauncher.exe\" \"C:\\SetupRST.exe\"", Shell);
        }
    }
}
