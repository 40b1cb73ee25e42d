// Stand-in for Microsoft.Management.Infrastructure (WMI on Windows): the CIM classes of the stand-in machine are
// folders under $STUBS_MACHINE/cim, one file per instance (see CimInstance).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Management.Infrastructure.Options;

namespace Microsoft.Management.Infrastructure
{
    public sealed class CimSession : IDisposable
    {
        private readonly string _machine;

        private CimSession(string machine)
        {
            _machine = machine;
        }

        /// <summary>
        /// Opens the machine named by the STUBS_MACHINE environment variable.
        /// </summary>
        public static CimSession Create(string computerName, DComSessionOptions sessionOptions)
        {
            // computerName serves only in the error text and sessionOptions is unused; the real
            // Create connects to the named computer.
            var machine = Environment.GetEnvironmentVariable("STUBS_MACHINE");
            if (string.IsNullOrEmpty(machine) || !Directory.Exists(machine))
            {
                throw new CimException($"No stand-in machine for {computerName}: STUBS_MACHINE names no folder.");
            }

            return new CimSession(machine);
        }

        public IEnumerable<CimInstance> EnumerateInstances(string namespaceName, string className)
        {
            var folder = Path.Combine(_machine, "cim", className);
            if (!Directory.Exists(folder))
            {
                return Enumerable.Empty<CimInstance>();
            }

            return Directory.GetFiles(folder).OrderBy(f => f, StringComparer.Ordinal).Select(f => new CimInstance(className, f)).ToList();
        }

        /// <summary>
        /// Answers the one WQL form that the setup uses: SELECT * FROM Class WHERE Property = 'value'.
        /// </summary>
        public IEnumerable<CimInstance> QueryInstances(string namespaceName, string queryDialect, string queryExpression)
        {
            // Only this one WQL shape is answered, with the value compared without regard to case;
            // the real session takes any WQL.
            var match = Regex.Match(queryExpression, @"^\s*SELECT\s+\*\s+FROM\s+(\w+)\s+WHERE\s+(\w+)\s*=\s*'([^']*)'\s*$", RegexOptions.IgnoreCase);
            if (queryDialect != "WQL" || !match.Success)
            {
                throw new CimException($"Query not supported: {queryDialect} {queryExpression}");
            }

            return EnumerateInstances(namespaceName, match.Groups[1].Value)
                .Where(i => string.Equals(i.CimInstanceProperties[match.Groups[2].Value]?.Value as string, match.Groups[3].Value, StringComparison.OrdinalIgnoreCase))
                .ToList();
        }

        public CimInstance GetInstance(string namespaceName, CimInstance instance)
        {
            return new CimInstance(instance.ClassName, instance.FilePath);
        }

        public CimMethodResult InvokeMethod(CimInstance instance, string methodName, CimMethodParametersCollection methodParameters)
        {
            var parameters = methodParameters.ToDictionary(p => p.Name, p => p.Value);
            var current = GetInstance(null, instance);
            uint result = 0;
            // Each method is imitated by editing instance files, and any other method throws,
            // where the real session passes the call to its provider.
            switch (methodName)
            {
                case "AddAccessPath":
                    var used = EnumerateInstances(null, instance.ClassName).Select(i => i.CimInstanceProperties["DriveLetter"]?.Value).ToList();
                    var free = Enumerable.Range('C', 24).Select(c => (char)c).Where(c => !used.Contains(c)).ToList();
                    if (!Equals(parameters["AssignDriveLetter"], true) || free.Count == 0)
                    {
                        result = 1;
                        break;
                    }

                    current.Set("DriveLetter", "char", free[0]);
                    break;
                case "RemoveAccessPath":
                    if (!Equals(current.CimInstanceProperties["DriveLetter"]?.Value + ":", parameters["AccessPath"]))
                    {
                        result = 1;
                        break;
                    }

                    current.Set("DriveLetter", "char", null);
                    break;
                case "SetAttributes":
                    foreach (var parameter in parameters)
                    {
                        current.Set(parameter.Key, "bool", parameter.Value);
                    }

                    break;
                case "Win32ShutdownTracker":
                    File.WriteAllLines(Path.Combine(_machine, "restart"), parameters.Select(p => $"{p.Key}={p.Value}"));
                    break;
                default:
                    throw new CimException($"Method {methodName} of {instance.ClassName} is not supported by the stand-in.");
            }

            return new CimMethodResult(result);
        }

        /// <summary>
        /// Close and Dispose do nothing here, unlike the real ones, which end the session.
        /// </summary>
        public void Close()
        {
        }

        public void Dispose()
        {
        }
    }
}
