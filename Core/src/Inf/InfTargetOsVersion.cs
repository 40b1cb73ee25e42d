/*
 * Parses an inf target OS string of the form NT, architecture, then dot-separated major, minor,
 * product, suite and build number, into an architecture and five optional numbers. The regex
 * captures each part; the constructor maps the architecture text to InfTargetOsArch and parses
 * each non-empty numeric part, leaving absent parts null. An unrecognized architecture or a
 * non-numeric part throws InfParserException.
 */
using System;
using System.Text.RegularExpressions;
using Interfaces.Core;
using Interfaces.Core.Inf;

namespace Core.Inf
{
    public class InfTargetOsVersion : IInfTargetOsVersion
    {
        /// <summary>
        /// Matching ignores case and is not anchored, so "nt" may appear anywhere in the input. For
        /// "NTamd64.10.0...16299" it gives arch "amd64", major "10", minor "0", empty product and
        /// suite, and buildnumber "16299".
        /// </summary>
        private static Regex _osVerRegex = new Regex("nt(?<arch>[^.]+)?(.(?<major>[^.]*)(.(?<minor>[^.]*)(.(?<product>[^.]*)(.(?<suite>[^.]*)(.(?<buildnumber>[^.]*))?)?)?)?)?", RegexOptions.IgnoreCase);

        public InfTargetOsVersion(string sourceString)
        {
            var match = _osVerRegex.Match(sourceString);
            if (!match.Success)
            {
                throw new InfParserException(InternalErrorCode.InfParser_TargetOsVersionNotRecognized, "Failed to match inf target os version. Input was: " + sourceString);
            }

            // The arch group needs at least one character, so for "NT.6.1" it fails and
            // Architecture keeps its default value, while major becomes 6 and minor 1.
            if (match.Groups["arch"].Success)
            {
                switch (match.Groups["arch"].Value.ToLower().Trim())
                {
                    case "x86":
                        Architecture = InfTargetOsArch.x86;
                        break;
                    case "ia64":
                        Architecture = InfTargetOsArch.ia64;
                        break;
                    case "amd64":
                        Architecture = InfTargetOsArch.amd64;
                        break;
                    case "arm":
                        Architecture = InfTargetOsArch.arm;
                        break;
                    case "arm64":
                        Architecture = InfTargetOsArch.arm64;
                        break;
                    default:
                        throw new InfParserException(InternalErrorCode.InfParser_TargetOsVersionNotRecognized, "Failed to match inf architecture. Input was: " + sourceString);
                }
            }

            try
            { 
                // Empty or whitespace parts, like the product and suite in the example above, are
                // skipped and stay null instead of being parsed.
                if (match.Groups["major"].Success && match.Groups["major"].Value.Trim().Length > 0)
                {
                    MajorVersion = int.Parse(match.Groups["major"].Value.Trim());
                }

                if (match.Groups["minor"].Success && match.Groups["minor"].Value.Trim().Length > 0)
                {
                    MinorVersion = int.Parse(match.Groups["minor"].Value.Trim());
                }

                if (match.Groups["product"].Success && match.Groups["product"].Value.Trim().Length > 0)
                {
                    ProductType = int.Parse(match.Groups["product"].Value.Trim());
                }

                if (match.Groups["suite"].Success && match.Groups["suite"].Value.Trim().Length > 0)
                {
                    SuiteMask = int.Parse(match.Groups["suite"].Value.Trim());
                }

                if (match.Groups["buildnumber"].Success && match.Groups["buildnumber"].Value.Trim().Length > 0)
                {
                    BuildNumber = int.Parse(match.Groups["buildnumber"].Value.Trim());
                }
            }
            catch(FormatException ex)
            {
                // Only FormatException is wrapped; a number too large for int raises
                // OverflowException from int.Parse as is.
                throw new InfParserException(InternalErrorCode.InfParser_TargetOsVersionNotRecognized, "Failed to parse part of target version string. Input was: " + sourceString, ex);
            }
        }

        public InfTargetOsArch Architecture { get; private set; }

        public int? MajorVersion { get; private set; }

        public int? MinorVersion { get; private set; }

        public int? ProductType { get; private set; }

        public int? SuiteMask { get; private set; }

        public int? BuildNumber { get; private set; }
    }
}
