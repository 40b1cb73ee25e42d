/*
 * Wraps one local CIM session to query and change Windows management objects: Plug and Play
 * devices and signed drivers, partitions whose GptType matches GptRecoveryType, partition drive
 * letters and attributes, and a forced restart. Every operation goes through the CimSession
 * property, which creates the session on first use and then reuses it, so all calls share that
 * session, including the Task.Run wrappers on pool threads. Failures to create the session,
 * enumerate classes or restart are thrown as SetupException. Partition method calls report success
 * as a bool from a zero return value.
 */
namespace Core.Cim
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using Interfaces.Core;
    using Interfaces.Core.Cim;
    using Interfaces.Logging;
    using Microsoft.Management.Infrastructure;
    using Microsoft.Management.Infrastructure.Options;

    public class CimHelper : ICimHelper, IDisposable
    {
        /// <summary>
        /// These are public so callers can use the same namespaces; partition work uses
        /// StorageNamespace, while class enumeration and restart use Cimv2Namespace.
        /// </summary>
        public const string Cimv2Namespace = @"root\CIMV2";
        public const string StorageNamespace = @"root\Microsoft\Windows\Storage";

        private const string ComputerName = "localhost";

        private const string GptRecoveryType =
            "{de94bba4-06d1-4d40-a16a-bfd50179d6ac}";

        private static readonly string OsClassName =
            "Win32_OperatingSystem";

        private static readonly string RebootMethodName =
            "Win32ShutdownTracker";

        private const string DriveLetterPropertyName =
            "DriveLetter";

        private readonly ILogger _logger;

        /// <summary>
        /// Stays null until first use, so Dispose can skip closing a session that was never
        /// created.
        /// </summary>
        private CimSession _cimSession;

        /// <summary>
        /// The first call creates the session through CreateLocalSession, so a creation failure
        /// surfaces as SetupException from whichever method touched the session first.
        /// </summary>
        private CimSession CimSession
        {
            get
            {
                if (_cimSession == null)
                {
                    _cimSession = CreateLocalSession();
                }

                return _cimSession;
            }
        }

        /// <summary>
        /// Built once per instance by interpolating GptRecoveryType into a WQL filter on
        /// MSFT_Partition, which is run in StorageNamespace.
        /// </summary>
        private readonly string RecoveryPartitionsQuery =
            $"SELECT * FROM MSFT_Partition WHERE GptType ='{GptRecoveryType}'";

        public CimHelper(ILogger logger)
        {
            this._logger = logger;
        }

        public IEnumerable<CimInstance> EnumeratePnPEntity()
        {
            return this.EnumerateCimInstances("Win32_PnPEntity");
        }

        /// <summary>
        /// Runs the synchronous enumeration on a pool thread, retries and sleeps included; a
        /// SetupException after the last attempt faults the returned task.
        /// </summary>
        public Task<IEnumerable<CimInstance>> EnumeratePnPEntityAsync()
        {
            return Task.Run(
                () =>
            {
                return this.EnumeratePnPEntity();
            });
        }

        public IEnumerable<CimInstance> EnumeratePnPSignedDrivers()
        {
            return this.EnumerateCimInstances("Win32_PnPSignedDriver");
        }

        public Task<IEnumerable<CimInstance>> EnumeratePnPSignedDriversAsync()
        {
            return Task.Run(
                () =>
            {
                return this.EnumeratePnPSignedDrivers();
            });
        }

        /// <summary>
        /// Each call creates a new session, unlike the cached CimSession property. It has a 15
        /// second DCOM timeout, and any creation exception is wrapped in SetupException as the
        /// inner exception.
        /// </summary>
        public CimSession CreateLocalSession()
        {
            var sessionOptions = new DComSessionOptions
            {
                Timeout = TimeSpan.FromSeconds(15)
            };

            try
            {
                return CimSession.Create(ComputerName, sessionOptions);
            }
            catch (Exception ex)
            {
                throw new SetupException(
                    InternalErrorCode.CimHelper_CreatingCimSessionFailed,
                    "Creating CIM session for localhost failed.",
                    ex);
            }
        }

        /// <summary>
        /// Unlike EnumerateCimInstances, this has no retry. ToList fetches all results on the
        /// worker thread before the task completes, so a CimException faults the task.
        /// </summary>
        public Task<IEnumerable<CimInstance>> EnumerateRecoveryPartitionsAsync()
        {
            return Task.Run(
                () =>
            {
                return this.CimSession
                    .QueryInstances(
                    StorageNamespace,
                    "WQL",
                    this.RecoveryPartitionsQuery)
                    .ToList() as IEnumerable<CimInstance>;
            });
        }

        /// <summary>
        /// A missing or null DriveLetter reads as '\0', which triggers AddAccessPath. The instance
        /// is then fetched again because the passed object is a snapshot taken before the change.
        /// Example: a partition with no letter is assigned one, and the refreshed copy shows 'R',
        /// so 'R' is returned with driveLetterToRemove true. If assignment fails, the result may
        /// still be '\0'.
        /// </summary>
        public char GetPartitionLetter(
            CimInstance partition,
            out bool driveLetterToRemove)
        {
            driveLetterToRemove = false;
            char letter = partition.CimInstanceProperties
                .GetPropertyValueAs<char>(DriveLetterPropertyName);

            if (letter == 0x00)
            {
                if (AssignDriveLetter(partition))
                {
                    // The flag is set only when this call assigned the letter, so a letter that
                    // already existed is never marked for the caller to remove.
                    driveLetterToRemove = true;
                }

                var refreshedPartition = this.CimSession
                    .GetInstance(CimHelper.StorageNamespace, partition);
                letter = refreshedPartition.CimInstanceProperties
                    .GetPropertyValueAs<char>(DriveLetterPropertyName);
            }

            return letter;
        }

        /// <summary>
        /// Passes no letter, only AssignDriveLetter set to true, so the chosen letter is not
        /// returned and GetPartitionLetter has to re-read the instance.
        /// </summary>
        public bool AssignDriveLetter(CimInstance partition)
        {
            var parameters = new CimMethodParametersCollection
                {
                    CimMethodParameter.Create(
                        "AssignDriveLetter",
                        true,
                        CimType.Boolean,
                        CimFlags.In)
                };

            var result = this.CimSession.InvokeMethod(
                partition,
                "AddAccessPath",
                parameters);

            // Setting drive letter was successful
            if (Convert.ToInt32(result.ReturnValue.Value) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The letter is turned into an access path, so 'R' becomes "R:"; the method returns true
        /// only for a zero return value.
        /// </summary>
        public bool RemoveDriveLetter(
            CimInstance partition,
            char driveLetter)
        {
            var parameters = new CimMethodParametersCollection
                {
                    CimMethodParameter.Create(
                        "AccessPath",
                        $"{driveLetter}:",
                        CimType.String,
                        CimFlags.In)
                };

            var result = this.CimSession.InvokeMethod(
                partition,
                "RemoveAccessPath",
                parameters);

            // Removing drive letter was successfull
            if (Convert.ToInt32(result.ReturnValue.Value) == 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets NoDefaultDriveLetter with two SetAttributes calls that also resend the current
        /// IsReadOnly and IsActive values. The first call inverts IsHidden and the second restores
        /// it; for example, false is sent as true, then as false. A null result, a null return
        /// value or a nonzero code returns false at once, so if only the second call fails,
        /// IsHidden stays inverted.
        /// </summary>
        public bool SetPartitionsNoDefaultDriveLetter(
            CimInstance partition,
            bool newValue)
        {
            // The flags are read first because SetAttributes receives all four; an absent or null
            // property reads as false and is written back as false.
            var isHidden = partition.CimInstanceProperties
                .GetPropertyValueAs<bool>("IsHidden");
            var isReadOnly = partition.CimInstanceProperties
                .GetPropertyValueAs<bool>("IsReadOnly");
            var isActive = partition.CimInstanceProperties
                .GetPropertyValueAs<bool>("IsActive");

            // Apply NoDefaultDriveLetter with IsHidden toggled
            var parameters = new CimMethodParametersCollection
            {
                CimMethodParameter.Create(
                    "IsReadOnly",
                    isReadOnly,
                    CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create(
                    "NoDefaultDriveLetter",
                    newValue,
                    CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create(
                    "IsActive",
                    isActive,
                    CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create(
                    "IsHidden",
                    !isHidden,
                    CimType.Boolean,
                    CimFlags.In),
            };

            var result = this.CimSession.InvokeMethod(
                partition,
                "SetAttributes",
                parameters);

            if (result == null)
            {
                return false;
            }

            if (result.ReturnValue == null)
            {
                return false;
            }

            if (result.ReturnValue.Value == null)
            {
                return false;
            }

            // Setting no drive letter was successfull
            if (Convert.ToInt32(result.ReturnValue.Value) != 0)
            {
                return false;
            }

            // Apply the same NoDefaultDriveLetter parameter
            // with the old IsHidden value
            var parameters2 = new CimMethodParametersCollection
            {
                CimMethodParameter.Create(
                    "IsReadOnly",
                    isReadOnly,
                    CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create(
                    "NoDefaultDriveLetter",
                    newValue,
                    CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create(
                    "IsActive",
                    isActive,
                    CimType.Boolean,
                    CimFlags.In),
                CimMethodParameter.Create(
                    "IsHidden",
                    isHidden,
                    CimType.Boolean,
                    CimFlags.In),
            };

            var result2 = this.CimSession.InvokeMethod(
                partition,
                "SetAttributes",
                parameters2);

            if (result2 == null)
            {
                return false;
            }

            if (result2.ReturnValue == null)
            {
                return false;
            }

            if (result2.ReturnValue.Value == null)
            {
                return false;
            }

            // Setting no drive letter was successfull
            if (Convert.ToInt32(result2.ReturnValue.Value) != 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Invokes Win32ShutdownTracker on the first Win32_OperatingSystem instance with Flags
        /// restart | force = 0x02 | 0x04 = 0x06, ReasonCode planned, Timeout 5 and an empty
        /// comment. First throws if no instance is returned. A nonzero result is thrown with the
        /// code in hex, so 1191 appears as 4A7.
        /// </summary>
        public void RestartSystem()
        {
            const int planned = 0x02;
            const int force = 0x04;
            const int restart = 0x02;
            CimMethodParametersCollection parameters =
                new CimMethodParametersCollection
            {
                CimMethodParameter.Create(
                   "Timeout",
                   5,
                   CimType.UInt32,
                   CimFlags.In),
                CimMethodParameter.Create(
                   "Comment",
                   string.Empty,
                   CimType.String,
                   CimFlags.In),
                CimMethodParameter.Create(
                   "ReasonCode",
                   planned,
                   CimType.UInt32,
                   CimFlags.In),
                CimMethodParameter.Create(
                   "Flags",
                   restart | force,
                   CimType.SInt32,
                   CimFlags.In)
            };

            IEnumerable<CimInstance> enumerable =
                this.CimSession.EnumerateInstances(Cimv2Namespace, OsClassName);

            CimMethodResult restartResult = this.CimSession.InvokeMethod(
                enumerable.First(),
                RebootMethodName,
                parameters);

            int returnValue = Convert.ToInt32(restartResult.ReturnValue.Value);
            if (returnValue != 0)
            {
                throw new SetupException(
                    InternalErrorCode.CimHelper_RestartFailed,
                    $"Invoking restart failed with code {returnValue:X}");
            }
        }

        /// <summary>
        /// Makes up to three attempts, calling ToList inside the try so errors raised while reading
        /// results are caught as well. Only CimException is logged and retried; any other exception
        /// propagates at once. The 5000 ms sleep follows every failure, including the last, so
        /// three failures wait about 15 seconds before SetupException is thrown.
        /// </summary>
        private IEnumerable<CimInstance> EnumerateCimInstances(
            string className)
        {
            const int attempts = 3;
            const int timeOut = 5000;
            for (var i = attempts; i > 0; i--)
            {
                try
                {
                    return this.CimSession.EnumerateInstances(
                        Cimv2Namespace,
                        className).ToList();
                }
                catch (CimException cimEx)
                {
                    this._logger.Warn(
                        $"Enumerating {className} failed with error: " +
                        $"{cimEx.Message}. Retrying...");
                }

                Thread.Sleep(timeOut);
            }

            throw new SetupException(
                InternalErrorCode.CimHelper_EnumerationFailed,
                $"Failed to enumerate {className} classes");
        }

        /// <summary>
        /// Makes repeated Dispose calls do nothing.
        /// </summary>
        private bool disposedValue;

        /// <summary>
        /// There is no finalizer, so disposing is false only for a subclass call; the flag is set
        /// in both cases.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    if (this._cimSession != null)
                    {
                        this.CimSession.Close();
                        this.CimSession.Dispose();
                    }
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(true);
        }
    }
}
