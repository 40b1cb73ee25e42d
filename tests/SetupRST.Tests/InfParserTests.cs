/*
 * Tests the INF parser on a small in-memory INF: the text is split into lines and parsed as if it
 * were drivers/Legacy/iaAHCIC.inf, filling an InfDocument. One test reads every field back.
 * Another breaks one piece of the sample per case and expects that case's error code, and a third
 * covers an unloaded document and blank text.
 */
using System;
using System.IO;
using Core.Inf;
using Core.SystemApi;
using Interfaces.Core;
using Interfaces.Core.Inf;
using Xunit;

namespace SetupRST.Tests
{
    public class InfParserTests
    {
        /// <summary>
        /// The sample holds what the parser must cope with: a comment line, trailing ; comments, a
        /// quoted value, a %INTEL% reference and an ExcludeFromSelect line, which is expected not
        /// to add a device id.
        /// </summary>
        private const string Inf = @"; test driver
[Version]
Signature=""$WINDOWS NT$""
Class=SCSIAdapter ; storage
Provider=%INTEL%
CatalogFile=iaAHCIC.cat
DriverVer=07/15/2023,19.5.0.1037

[Manufacturer]
%INTEL% = INTEL, NTamd64.10.0

[INTEL.NTamd64.10.0]
%AHCI.DeviceDesc% = iaAHCIC_Inst, PCI\VEN_8086&CC_0106
%RAID.DeviceDesc% = iaAHCIC_Inst, PCI\VEN_8086&CC_0104 ; a comment
ExcludeFromSelect = *

[SourceDisksFiles.amd64]
iaStorAC.sys = 1,,

[Strings]
INTEL = ""Intel Corporation""
";

        private static readonly string Dir = Path.Combine("drivers", "Legacy");

        /// <summary>
        /// Relative names inside the INF, such as the catalog and .sys files, are expected to
        /// resolve against the folder of the path given here; for example, iaAHCIC.cat becomes
        /// drivers/Legacy/iaAHCIC.cat.
        /// </summary>
        private static IInfDocument Parse(string text) =>
            new InfParser(new FileSystem(), s => new InfTargetOsVersion(s))
                .Parse(text.Split('\n'), Path.Combine(Dir, "iaAHCIC.inf"), new InfDocument("iaAHCIC.inf"));

        [Fact]
        public void ParsesEveryField()
        {
            // Carriage returns are removed so that splitting on newline leaves none at line ends.
            var doc = Parse(Inf.Replace("\r", ""));

            Assert.True(doc.IsLoaded);
            Assert.Equal(new[] { @"PCI\VEN_8086&CC_0106", @"PCI\VEN_8086&CC_0104" }, doc.DeviceIds);
            Assert.Equal(new Version(19, 5, 0, 1037), doc.DriverVersion);
            // DriverVer=07/15/2023,19.5.0.1037 splits at the comma into this date and the version
            // above; NTamd64.10.0 gives amd64, 10 and 0, with no build.
            Assert.Equal(new DateTime(2023, 7, 15), doc.DriverDate);
            Assert.Equal("SCSIAdapter", doc.ClassName);
            Assert.Null(doc.ExtensionId);
            Assert.Equal(Path.Combine(Dir, "iaAHCIC.inf"), doc.Path);
            Assert.Equal(Path.Combine(Dir, "iaAHCIC.cat"), doc.CatFile);
            Assert.Equal(new[] { Path.Combine(Dir, "iaStorAC.sys") }, doc.DriverFiles);
            Assert.Equal(InfTargetOsArch.amd64, doc.TargetOsVersion.Architecture);
            Assert.Equal(10, doc.TargetOsVersion.MajorVersion);
            Assert.Equal(0, doc.TargetOsVersion.MinorVersion);
            Assert.Null(doc.TargetOsVersion.BuildNumber);
            // A space after the comma must leave the parsed version unchanged.
            Assert.Equal(doc.DriverVersion, Parse(Inf.Replace("\r", "").Replace("2023,", "2023, ")).DriverVersion);
        }

        /// <summary>
        /// Each row edits one spot. For example, 7/15/2023 without the leading zero is expected to
        /// fail as a date, and renaming Class= to ClassName= leaves no device class entry.
        /// </summary>
        [Theory]
        [InlineData("[Manufacturer]", "[Other]", InternalErrorCode.InfParser_SectionNotFound)]
        [InlineData("07/15/2023", "7/15/2023", InternalErrorCode.InfParser_DriverVersionDateParseFailed)]
        [InlineData("19.5.0.1037", "19.x", InternalErrorCode.InfParser_DriverVersionParseFailed)]
        [InlineData("NTamd64.10.0", "NTmips.10.0", InternalErrorCode.InfParser_TargetOsVersionNotRecognized)]
        [InlineData("Class=", "ClassName=", InternalErrorCode.InfParser_DeviceClassEntryNotFound)]
        [InlineData("CatalogFile=", "Catalog=", InternalErrorCode.InfParser_CatalogFileEntryNotFound)]
        public void BrokenInfFailsWithItsCode(string good, string bad, InternalErrorCode expected)
        {
            var e = Assert.Throws<InfParserException>(() => Parse(Inf.Replace("\r", "").Replace(good, bad)));
            Assert.Equal(expected, e.InternalErrorCode);
        }

        [Fact]
        public void UnloadedDocumentRefusesAccessAndBlankTextFails()
        {
            var doc = new InfDocument("x.inf");
            Assert.False(doc.IsLoaded);
            Assert.Equal(InternalErrorCode.InfDocument_InvalidAccess,
                Assert.Throws<InfDocumentException>(() => doc.DriverVersion).InternalErrorCode);
            Assert.Equal(InternalErrorCode.InfParser_TextToParseNullOrEmpty,
                Assert.Throws<InfParserException>(() => Parse(" \n\t")).InternalErrorCode);
        }
    }
}
