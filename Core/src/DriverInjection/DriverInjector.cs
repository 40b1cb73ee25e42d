/*
 * Adds driver packages to Windows recovery images with the DISM API. The constructor prepares a
 * fixed mount folder under the temp directory and initializes DISM logging.
 * InjectDriverToRecoveryPartitionsAsync collects the winre.wim on the system drive plus each
 * recovery partition that holds one. For each image it then mounts the image, opens a session,
 * adds every driver, closes the session and unmounts with changes committed. Partitions are
 * wrapped in Partition objects that may give them a drive letter and are disposed after their
 * image is done.
 */
namespace Core.DriverInjection
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.ExceptionServices;
    using System.Text;
    using System.Threading.Tasks;
    using Core.Cim;
    using Core.Dism;
    using Interfaces.Core;
    using Interfaces.Core.Cim;
    using Interfaces.Core.DriverInjection;
    using Interfaces.Core.SystemApi;
    using Interfaces.Logging;
    using Microsoft.Management.Infrastructure;

    /// <summary>
    /// Injects driver to recovery partition.
    /// </summary>
    public class DriverInjector : IDriverInjector
    {
        private const string WinReFilePath = @"Recovery\Windowsre\winre.wim";
        private const string MountPathFolderName = "SetupRST_RecoveryImage";
        private readonly string _recoveryImageMountPath;
        private readonly ICimHelper _cimHelper;
        private readonly ILogger _logger;
        private readonly Func<string, ISecureDirectory> _secureDirectoryCreator;
        private readonly IFileSystem _fileSystem;

        /// <summary>
        /// Initializes a new instance of the <see cref="DriverInjector"/> class.
        /// </summary>
        /// <param name="logger">Logger instance.</param>
        /// <param name="fileSystem">System file API.</param>
        /// <param name="cimHelper">CimHelper instance.</param>
        /// <param name="secureDirectoryCreator">SecureDirectory instance creator function.</param>
        public DriverInjector(ILogger logger, IFileSystem fileSystem, ICimHelper cimHelper, Func<string, ISecureDirectory> secureDirectoryCreator)
        {
            _logger = logger;
            _secureDirectoryCreator = secureDirectoryCreator;
            _fileSystem = fileSystem;
            _cimHelper = cimHelper;

            // Every image is mounted at this same folder under the temp path, which is why
            // anything still mounted there is cleared before each mount.
            _recoveryImageMountPath = _fileSystem.Path.Combine(_fileSystem.Path.GetTempPath(), MountPathFolderName);

            var dismLogPath = _fileSystem.Path.Combine(logger.LogPath, "IntelSetupRstDism.log");
            // A symbolic link at the DISM log location is removed before DISM is told to log
            // there.
            _fileSystem.DeleteIfSymlink(dismLogPath);

            // DISM must be initialized before the other DismApi calls this class makes; only
            // errors and warnings are logged.
            DismApi.Initialize(DismLogLevel.LogErrorsWarnings, dismLogPath);
        }

        /// <summary>
        /// Injects driver in all recovery images on the recovery partitions found.
        /// </summary>
        /// <param name="driversPaths">Paths of the drivers to add to each image.</param>
        /// <param name="progress">Progress reporting.</param>
        public async Task InjectDriverToRecoveryPartitionsAsync(IEnumerable<string> driversPaths, IProgress<int> progress)
        {
            var recoveryPartitions = await _cimHelper.EnumerateRecoveryPartitionsAsync();
            _logger.Info($"{recoveryPartitions.Count()} recovery partition found");
            var partitionsWithImage = new List<Partition>();
            foreach (CimInstance partitionEntry in recoveryPartitions)
            {
                var accessPaths = partitionEntry.CimInstanceProperties.GetPropertyValueAs<IEnumerable<string>>("AccessPaths");
                if (!this.CheckIfContainsRecoveryImage(accessPaths))
                {
                    // Partitions whose access paths hold no winre.wim are logged with their disk
                    // id and paths and skipped.
                    _logger.Warn("The partition does not contain recovery image: {value1} ", GetPartitionInfoString(partitionEntry));
                    continue;
                }

                // Creating a Partition may assign a drive letter, which its Dispose removes once
                // the injection below finishes.
                var partition = new Partition(partitionEntry, _cimHelper, _logger);
                partitionsWithImage.Add(partition);
            }

            // Count starts at the number of partitions with an image and grows by one below when
            // the system-drive image exists, so it equals the number of images injected.
            var totalDismOperations = partitionsWithImage.Count;
            var cumulatedProgress = new CumulatedProgress(totalDismOperations, (p) => { progress.Report(p); });

            // For example, with Windows in C:\Windows this is C:\Recovery\Windowsre\winre.wim.
            var systemDriveImagePath = GetImageInSystemDirectoryPath();
            if (_fileSystem.File.Exists(systemDriveImagePath))
            {
                cumulatedProgress.Count += 1;
                // The secure mount directory is disposed when this block ends, after the image has
                // been unmounted or the injection has thrown.
                using var mountPath = _secureDirectoryCreator.Invoke(_recoveryImageMountPath);
                await this.InjectDriverToImageAsync(systemDriveImagePath, mountPath.SecurePath, driversPaths, cumulatedProgress.Get());
            }
            else
            {
                _logger.Info("Recovery image on the system partition, not found. Path: " + systemDriveImagePath);
            }

            // Images are processed one at a time, and each reuses the single mount folder.
            foreach (var partition in partitionsWithImage)
            {
                using (partition)
                {
                    _logger.Info($"Injection initiated to partition: {partition.DiskId}");
                    // With drive letter R this builds R:\Recovery\Windowsre\winre.wim.
                    var fullImagePath = _fileSystem.Path.Combine($"{partition.DriveLetter}:\\", WinReFilePath);
                    using var mountPath = _secureDirectoryCreator.Invoke(_recoveryImageMountPath);
                    await this.InjectDriverToImageAsync(fullImagePath, mountPath.SecurePath, driversPaths, cumulatedProgress.Get());
                }
            }
        }

        private string GetImageInSystemDirectoryPath()
        {
            var systemDriveLetter = _fileSystem.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.Windows));
            return _fileSystem.Path.Combine(systemDriveLetter, WinReFilePath);
        }

        private async Task InjectDriverToImageAsync(string imagePath, string mountPath, IEnumerable<string> driversPaths, IProgress<int> progress)
        {
            // Two equal parts of this image's progress: one for mounting and one for unmounting.
            var mountProgress = new CumulatedProgress(2, i => { progress.Report(i); });

            try
            {
                // Clears anything still mounted at the mount folder before this image is mounted
                // there.
                await this.UnmountIfMountedImageInMountPath(mountPath);

                var session = await this.CreateDismSessionAsync(imagePath, mountPath, mountProgress.Get());
                using (session)
                {
                    _logger.Info($"Session for {imagePath} opened in {mountPath}");
                    _logger.Info("Adding driver to recovery image");
                    try
                    {
                        await Task.Run(() =>
                        {
                            foreach (var driverPath in driversPaths)
                            {
                                // Drivers are added in the order given; false means unsigned
                                // drivers are not forced in.
                                DismApi.AddDriver(session, driverPath, false);
                            }
                        });

                        _logger.Info("Driver successfully added");
                    }
                    finally
                    {
                        // The finally runs even when adding a driver failed, so the session is
                        // closed and the image unmounted in every case. Changes are committed
                        // either way, keeping drivers added before the failure.
                        await Task.Run(() =>
                        {
                            DismApi.CloseSession(session);
                        });

                        var unmountProgress = mountProgress.Get();

                        DismProgressCallback unmountImageCallback = (current, total, ud) =>
                        {
                            // E.g. current 30 of total 60 reports 50 to the unmount share of this
                            // image's progress.
                            unmountProgress.Report((int)((double)current / total * 100));
                        };

                        _logger.Info($"Unmounting image");
                        await Task.Run(() =>
                        {
                            DismApi.UnmountImage(mountPath, commitChanges: true, unmountImageCallback);
                        });
                    }
                }
            }
            catch (DriverInjectorException ex)
            {
                // An injector exception, such as one from session creation, is rethrown as is with
                // its original stack trace; any other exception is wrapped as
                // DriverInjectionFailed.
                ExceptionDispatchInfo.Capture(ex).Throw();
            }
            catch (Exception ex)
            {
                throw new DriverInjectorException(InternalErrorCode.DriverInjector_DriverInjectionFailed, "Driver injection failed", ex);
            }

            // Reached only when injection and unmount succeeded.
            progress.Report(100);
        }

        private bool CheckIfContainsRecoveryImage(IEnumerable<string> accessPaths)
        {
            foreach (var accessPath in accessPaths)
            {
                // Turns a volume path such as \\?\Volume{...}\ into the \\.\ form before winre.wim
                // is looked for under it; the first access path where the file exists returns
                // true.
                var convertedPath = accessPath.Replace("?", ".");
                var fullImagePath = _fileSystem.Path.Combine(convertedPath, WinReFilePath);

                if (_fileSystem.File.Exists(fullImagePath))
                {
                    return true;
                }
            }

            return false;
        }

        private async Task<DismSession> CreateDismSessionAsync(string imagePath, string mountPath, IProgress<int> progress)
        {
            DismSession session;
            try
            {
                DismProgressCallback callback = (current, total, ud) =>
                {
                    var imageMountPercentage = (int)((double)current / total * 100);
                    progress.Report(imageMountPercentage);
                };

                await Task.Run(() =>
                {
                    // Index 1 selects the first image inside the WIM file.
                    DismApi.MountImage(imagePath, mountPath, 1U, callback);
                });

                _logger.Info($"Image {imagePath} mounted in: {mountPath}");

                // The session is opened on the mounted folder, not on the WIM file.
                session = await Task.Run(() =>
                {
                    return DismApi.OpenSession(mountPath);
                });

                _logger.Info("DISM session opened");
            }
            catch (Exception e)
            {
                // Both mount and session failures surface as
                // DriverInjector_CreatingDismSessionFailed, which the caller passes through
                // unchanged.
                throw new DriverInjectorException(InternalErrorCode.DriverInjector_CreatingDismSessionFailed, "Creating DISM session failed", e);
            }

            return session;
        }

        private string GetPartitionInfoString(CimInstance partition)
        {
            var builder = new StringBuilder();

            // Produces text like "diskid|path1,path2" for log messages.
            builder.Append(partition.CimInstanceProperties.GetPropertyValueAs<string>("DiskId"));
            builder.Append("|");
            var accessPaths = partition.CimInstanceProperties.GetPropertyValueAs<string[]>("AccessPaths");
            builder.Append(string.Join(",", accessPaths));

            return builder.ToString();
        }

        /// <summary>
        /// Checks if there is a mounted image in the mountpath and unmounts it.
        /// </summary>
        /// <param name="mountPath">mount folder path.</param>
        private async Task UnmountIfMountedImageInMountPath(string mountPath)
        {
            var mountedImages = DismApi.GetMountedImages();

            // Matching is an exact string comparison of mount paths.
            var mountedInMountPath = mountedImages.Where(i => i.MountPath == mountPath).ToList();
            if (mountedInMountPath.Any())
            {
                _logger.Info($"{mountedInMountPath.Count} mounted image(s) were found in {mountPath} folder.");
                await Task.Run(() =>
                {
                    foreach (var mountedImage in mountedInMountPath)
                    {
                        _logger.Info($"Unmounting image: {mountedImage.ImageFilePath}");
                        // Changes are committed only for images whose mount status is Ok; others
                        // are unmounted with their changes discarded.
                        DismApi.UnmountImage(mountedImage.MountPath, mountedImage.MountStatus == DismMountStatus.Ok);
                    }
                });
            }
        }
    }
}
