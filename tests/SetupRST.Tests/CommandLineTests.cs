/*
 * Checks the command-line parser and Config.Validate together: parsing fills a fresh Config, and
 * Validate then checks how the options combine. A missing option value fails during parsing, while
 * rule failures surface only from Validate. Both arrive as one AggregateException, and the tests
 * compare the codes of its inner SetupExceptions in order.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using Core.CommandLine;
using Core.SystemApi;
using Interfaces.Core;
using Xunit;
using Config = Core.Config.Config;

namespace SetupRST.Tests
{
    public class CommandLineTests
    {
        private static Config Parse(params string[] args)
        {
            var config = new Config();
            new CommandLineParser(new TestLogger(), new FileSystem()).Parse(args, config);
            return config;
        }

        /// <summary>
        /// Each inner exception is cast to SetupException, so an inner exception of any other type
        /// fails the test with an InvalidCastException.
        /// </summary>
        private static InternalErrorCode[] Codes(AggregateException e) =>
            e.InnerExceptions.Select(i => ((SetupException)i).InternalErrorCode).ToArray();

        [Fact]
        public void GoodLineSetsTheFieldsAndValidates()
        {
            // The prefixes /, - and -- and any letter case are expected to work, and report takes
            // the next token as its value. The stray tokens unknown and /notanoption must not make
            // parsing or validation fail.
            var config = Parse("/s", "/ACCEPTEULA", "--nodrv", "-report", "logs", "unknown", "/notanoption");
            config.Validate();

            Assert.True(config.SilentMode);
            Assert.True(config.EulaAccepted);
            Assert.True(config.NoDriver);
            Assert.False(config.OnlyDriver);
            Assert.Equal("logs", config.LogDirPath);
            Assert.Equal(SetupMode.Default, config.SetupMode);

            var extract = Parse("/extractdrivers", "out");
            extract.Validate();
            Assert.Equal(SetupMode.ExtractDrivers, extract.SetupMode);
            // The relative folder out is expected back as a full path under the current directory.
            Assert.Equal(Path.GetFullPath("out"), extract.ExtractDriversRootPath);
        }

        [Theory]
        [InlineData(new[] { "/nodrv", "/onlydriver", "/raidswitch" },
            new[] { InternalErrorCode.CommandLineParser_ValidationFailed, InternalErrorCode.CommandLineParser_ValidationFailed })]
        [InlineData(new[] { "/s", "/raidswitch", "/onlydriver", "/nodriver" },
            new[] { InternalErrorCode.CommandLineParser_ValidationFailed, InternalErrorCode.Setup_Eula_Not_Accepted })]
        public void RuleFailuresComeBackTogether(string[] args, InternalErrorCode[] expected)
        {
            var config = Parse(args);

            var e = Assert.Throws<AggregateException>(() => config.Validate());
            Assert.Equal(expected, Codes(e));
        }

        /// <summary>
        /// The second row shows that a following option is not taken as the missing value.
        /// </summary>
        [Theory]
        [InlineData("/report")]
        [InlineData("/report", "/s")]
        [InlineData("/RaidSwitchResult", "0")]
        public void MissingParameterFails(params string[] args)
        {
            var e = Assert.Throws<AggregateException>(() => Parse(args));
            Assert.Equal(new[] { InternalErrorCode.CommandLineParser_InsufficientNumberOfParameters }, Codes(e));
        }
    }
}
