using System;
using System.IO;
using System.Linq;
using Core.Driver;
using Core.DowngradeGuard;
using Core.Inf;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Xunit;

namespace SetupRST.Tests
{
    public class SystemApiTests
    {
        private static string NewFile(string name, string text)
        {
            var path = Path.GetFullPath(Path.Combine(ProgramTests.NewFolderName(), name));
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void DriverInstallerTellsNewAlreadyInstalledReplacedAndFailed()
        {
            var machine = new TestMachine();
            var installer = new DriverInstaller(new TestLogger(), new NewdevLibWrapper());
            InfDocument Inf(string path)
            {
                var document = new InfDocument(Path.GetFileName(path));
                document.InitDocument(new string[0], new Version(1, 0), DateTime.Today, "SCSIAdapter", null, path, new string[0], "x.cat", null);
                return document;
            }

            var inf = Inf(NewFile("x.inf", "[Version]\n"));

            Assert.False(installer.InstallDriverAsync(inf, false).Result);
            Assert.False(installer.InstallDriverAsync(inf, false).Result);
            File.AppendAllText(inf.Path, "; changed\n");
            Assert.True(installer.InstallDriverAsync(inf, true).Result);
            Assert.Equal(File.ReadAllText(inf.Path), File.ReadAllText(machine.Path(@"driverstore\x.inf")));
            var e = Assert.Throws<AggregateException>(() => installer.InstallDriverAsync(Inf(inf.Path + ".missing"), false).Result);
            Assert.Equal(InternalErrorCode.DriverInstaller_DriverInstallFailed, Assert.IsType<DriverInstallerException>(e.InnerException).InternalErrorCode);
        }

        [Theory]
        [InlineData(null, null, true)]
        [InlineData("17.5", null, true)]
        [InlineData("19.6", null, false)]
        [InlineData("not a version", null, true)]
        [InlineData(null, 1, false)]
        public void RegDowngradeGuardChecksVersionAndFeatures(string allowedVersion, object requiredFeatures, bool allowed)
        {
            new TestMachine();
            var registry = new RegistryApi();
            if (allowedVersion != null)
            {
                registry.SetValue(RegistryRootKeyName.LocalMachine, @"SOFTWARE\Intel\RST", "DowngradeAllowedVersion", allowedVersion);
            }

            if (requiredFeatures != null)
            {
                registry.SetValue(RegistryRootKeyName.LocalMachine, @"SOFTWARE\Intel\RST", "DowngradeRequiredFeatures", requiredFeatures, RegistryApiValueKind.DWord);
            }

            Assert.Equal(allowed, new RegDowngradeGuard(new TestLogger(), registry).IsAllowed(new Version(19, 5, 0, 1037)));
        }

        [Fact]
        public void GlobalAtomApiReturnsNullForAMissingAtom()
        {
            new TestMachine();
            var atoms = new GlobalAtomApi(new TestLogger());

            Assert.Null(atoms.FindAtom("missing"));
            var atom = atoms.SetAtom("missing");
            Assert.Equal(atom.Id, atoms.FindAtom("MISSING").Id);
            atoms.DeleteAtom("missing");
            Assert.Null(atoms.FindAtom("missing"));
            atoms.DeleteAtom("missing");
        }

        [Fact]
        public void MsiApiEnumeratesRelatedProductsToTheirEnd()
        {
            new TestMachine();
            var msi = new MsiApi(new TestLogger(), new FileSystem());
            string Package(string code, string upgradeCode, string version) => NewFile(code + ".msi",
                $"ProductName=Product {code}\nProductCode={code}\nUpgradeCode={upgradeCode}\nProductVersion={version}\n");

            msi.InstallPackage(Package("{B}", "{U}", "2.0")).Wait();
            msi.InstallPackage(Package("{A}", "{U}", "1.0.5")).Wait();
            msi.InstallPackage(Package("{C}", "{V}", "3.0")).Wait();
            var related = msi.FindRelatedPackages("{U}").Result;

            Assert.Equal(new[] { "{A}", "{B}" }, related.Select(p => p.ProductCode));
            Assert.Equal(new[] { "Product {A}", "Product {B}" }, related.Select(p => p.Name));
            Assert.Equal(new[] { new Version(1, 0, 5), new Version(2, 0) }, related.Select(p => p.Version));
            Assert.Empty(msi.FindRelatedPackages("{W}").Result);
            msi.UninstallPackage(related[0]).Wait();
            Assert.Equal("{B}", msi.FindRelatedPackages("{U}").Result.Single().ProductCode);
        }
    }
}
