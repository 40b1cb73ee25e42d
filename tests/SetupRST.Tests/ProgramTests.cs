/*
 * Runs Program.Main inside the test process with Console.Out redirected, and offers Run and
 * NewFolderName to the other test classes. Its own tests cover the help text, command-line errors,
 * where the log file goes and unpacking the embedded driver bundles. That last part includes a
 * failing unpack built by hand from ExtractDriversSetupProcedure.
 */
using System;
using System.IO;
using System.Linq;
using Core.Driver;
using Core.EmbeddedResources;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using SetupRST.SetupProcedures;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SetupRST.Tests
{
    public class ProgramTests
    {
        /// <summary>
        /// Runs the program's start and returns its exit code and what it printed.
        /// </summary>
        public static (WindowsError code, string output) Run(params string[] args)
        {
            var output = new StringWriter();
            var console = Console.Out;
            // Restoring the old writer in finally keeps the console usable for later tests even
            // when Main throws.
            Console.SetOut(output);
            try
            {
                return ((WindowsError)Program.Main(args), output.ToString());
            }
            finally
            {
                Console.SetOut(console);
            }
        }

        /// <summary>
        /// The N format gives 32 hex digits without dashes, so each call names a new folder
        /// relative to the current directory.
        /// </summary>
        public static string NewFolderName() => "run-" + Guid.NewGuid().ToString("N");

        [Fact]
        public void HelpPrintsThePublicOptionsOnly()
        {
            foreach (var help in new[] { "/?", "/help" })
            {
                var (code, output) = Run(help);

                Assert.Equal(WindowsError.SUCCESS, code);
                Assert.Contains("/help, /?", output);
                Assert.Contains("/report, /r <path>", output);
                Assert.Contains("Changes the default log directory path.", output);
                Assert.Contains("/accepteula", output);
                Assert.DoesNotContain("/reportfile", output);
                Assert.DoesNotContain("/launcherpath", output);
                Assert.DoesNotContain("/RaidSwitchResult", output);
            }
        }

        [Theory]
        [InlineData("The /nodrv and /onlydriver options cannot be specified together", "/nodrv", "/onlydriver")]
        [InlineData("requires confirmation of End User License Agreement", "/s")]
        [InlineData("Insufficient number of parameters", "/report")]
        public void BadCommandLinePrintsEachProblem(string problem, params string[] args)
        {
            var (code, output) = Run(args);

            Assert.Equal(WindowsError.INVALID_COMMAND_LINE, code);
            Assert.Contains(problem, output);
        }

        [Fact]
        public void LogGoesToTempReportDirOrReportFile()
        {
            var defaultLog = Path.Combine(Path.GetTempPath(), "SetupRST.log");
            // Deleting the default log first makes its existence afterwards proof that this run
            // wrote it.
            File.Delete(defaultLog);
            Run("/?");
            Assert.True(File.Exists(defaultLog));

            var dir = NewFolderName();
            Run("/?", "/report", dir);
            Assert.Contains("Log file:", File.ReadAllText(Path.Combine(dir, "SetupRST.log")));

            var file = Path.Combine(NewFolderName(), "my.log");
            Run("/reportfile", file, "/?");
            Assert.Contains("(/reportfile)", File.ReadAllText(file));
        }

        [Fact]
        public void ExtractDriversUnpacksEveryBundle()
        {
            var dir = NewFolderName();

            var (code, _) = Run("/extractdrivers", dir);

            Assert.Equal(WindowsError.SUCCESS, code);
            // Cutting off the folder name and its separator, and turning backslashes into slashes,
            // gives paths like VMD/iaStorVD.inf on any platform.
            var infs = Directory.GetFiles(dir, "*.inf", SearchOption.AllDirectories)
                .Select(f => f.Substring(dir.Length + 1).Replace('\\', '/')).OrderBy(f => f);
            Assert.Equal(new[]
            {
                "HsaComponent/iaStorHsaComponent.inf", "HsaExtension/iaStorHsa_Ext.inf", "Legacy/iaAHCIC.inf",
                "Legacy/iaStorAC.inf", "PinningComponent/iaStorPinningComponent.inf", "VMD/iaStorVD.inf",
            }, infs);
        }

        [Fact]
        public void ExtractDriversFailsWhenAResourceIsMissing()
        {
            var logger = new TestLogger();
            var fileSystem = new Core.SystemApi.FileSystem();
            // The extractor reads the assembly of Core.SetupException rather than the Program
            // assembly that PlatformTests uses, so the bundle resources are not found there.
            var extractor = new EmbeddedResourceExtractor(logger, typeof(Core.SetupException).Assembly);
            var procedure = new ExtractDriversSetupProcedure(logger, new DriverRepository(logger, extractor, fileSystem), d => new Core.SecureDirectory(fileSystem, d))
            {
                DestinationRootDirectory = Path.GetFullPath(NewFolderName()),
            };

            // Result blocks until the procedure's task finishes.
            var result = procedure.RunSetup(new Progress<int>()).Result;

            Assert.False(result.IsSuccessful);
            // Exactly one error, the extraction code, is expected.
            Assert.Equal(InternalErrorCode.EmbeddedResourceExtractor_ExtractingEmbeddedResourceFailed, Assert.Single(result.Errors));
        }
    }
}
