/*
 * Wraps the Windows Installer functions from msi.dll for installing, uninstalling and enumerating
 * MSI products. Construction turns on verbose logging to a file under the user profile and turns
 * off the installer's own UI, so later calls run quietly and write to that log. Each public
 * operation runs its blocking native call on a thread-pool task, and any result code outside the
 * accepted set becomes a SystemApiException. FindRelatedPackages reads each related product's
 * name, local package path and version through GetInstalledProduct and
 * GetInstalledProductProperty.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Interfaces.Core;
using Interfaces.Core.SystemApi;
using Interfaces.Logging;
using SetupRST.Tools;

namespace Core.SystemApi
{
    public class MsiApi : IMsiApi
    {
        /// <summary>
        /// These flag values are passed straight to msi.dll, and their names follow the Windows
        /// Installer headers.
        /// </summary>
        private const uint INSTALLLOGMODE_VERBOSE = 4096;
        private const uint INSTALLLOGATTRIBUTES_APPEND = 1;
        private const uint INSTALLLOGATTRIBUTES_FLUSHEACHLINE = 2;
        private const uint INSTALLUILEVEL_NONE = 2;

        private const string INSTALLPROPERTY_INSTALLEDPRODUCTNAME = "InstalledProductName";
        private const string INSTALLPROPERTY_LOCALPACKAGE = "LocalPackage";
        private const string INSTALLPROPERTY_VERSIONSTRING = "VersionString";
        private const int INSTALLLEVEL_DEFAULT = 0; /* product default installation level */
        private const int INSTALLSTATE_ABSENT = 2;
        
        private readonly ILogger _logger;

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiEnableLog(uint dwLogMode, string szLogFile, uint dwLogAttributes);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiSetInternalUI(uint dwUILevel, IntPtr phWnd);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiConfigureProductEx(string szProduct, int iInstallLevel, int eInstallState, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiInstallProduct(string szPackagePath, string szCommandLine);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiEnumRelatedProducts(string upgradeCode, uint dwReserved, uint iProductIndex, StringBuilder lpProductBuf);

        [DllImport("msi.dll", CharSet = CharSet.Unicode)]
        private static extern uint MsiGetProductInfo(string product, string property, [Out] StringBuilder valueBuf, ref int len);

        public MsiApi(ILogger logger,
            IFileSystem fileSystem)
        {
            _logger = logger;

            var logPath = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + @"\Intel\Logs\IntelSetupRstMsi.log";
            // Any symbolic link at the log path is removed before MsiEnableLog starts appending,
            // so the log is written to that path itself and not to a link's target.
            fileSystem.DeleteIfSymlink(logPath);
            SetLogPath(logPath);

            // This effectively sets MSI in silent mode. Error messages are still displayed.
            MsiSetInternalUI(INSTALLUILEVEL_NONE, IntPtr.Zero);
        }

        /// <summary>
        /// Enables verbose logging that is appended to logFilePath and flushed after every line;
        /// the two attribute flags are OR-ed together, giving 3.
        /// </summary>
        public void SetLogPath(string logFilePath)
        {
            _logger.Info("MSI API. Using log path: " + logFilePath);
            MsiEnableLog(INSTALLLOGMODE_VERBOSE, logFilePath,
                INSTALLLOGATTRIBUTES_APPEND | INSTALLLOGATTRIBUTES_FLUSHEACHLINE);
        }

        /// <summary>
        /// This function finds all relations in form of MsiPackage-s based on upgradecode.
        /// </summary>
        /// <param name="upgradeCode"> Upgrade code. </param>
        /// <returns> A Task containing list of MsiPackage-s having user's input upgradeCode. </returns>
        public async Task<List<MsiPackage>> FindRelatedPackages(string upgradeCode)
        {
            // The enumeration runs on a thread-pool task because each MSI call blocks until it
            // returns.
            return await Task.Run(() =>
            {
                var result = new List<MsiPackage>();
                var error = WindowsError.SUCCESS;
                uint index = 0;
                // The index starts at 0 and rises by one per call, and the loop stops at the first
                // code other than SUCCESS.
                while (error == WindowsError.SUCCESS)
                {
                    // 40 characters hold a braced product GUID plus its terminating null.
                    var productCode = new StringBuilder(40);
                    error = (WindowsError)MsiEnumRelatedProducts(upgradeCode, 0, index, productCode);

                    if (error == WindowsError.SUCCESS)
                    {
                        // Each product is read as soon as it is found, so a failed property lookup
                        // throws and ends the whole enumeration.
                        var msiPackage = GetInstalledProduct(productCode.ToString());
                        result.Add(msiPackage);
                    }

                    ++index;
                }
                switch (error)
                {
                    case WindowsError.SUCCESS:
                    // NO_MORE_ITEMS is the normal end of the enumeration, so the packages gathered
                    // so far are returned; an upgrade code with no related products gives an empty
                    // list.
                    case WindowsError.NO_MORE_ITEMS:
                        return (result);

                    // Any other code throws, and the packages already collected are dropped.
                    default:
                        throw new SystemApiException(InternalErrorCode.SystemApi_UnexpectedErrorCodeReturned, string.Format("MSI API. Error returned when enumerating related packages. Upgrade code: {0}, Error: {1}", upgradeCode, error));
                }
            });
        }

        /// <summary>
        /// Uninstall the specified product code.
        /// </summary>
        /// <param name="package"> MsiPackage class object.</param>
        /// <returns> A Task representing the completion of the product uninstallation</returns>
        public async Task UninstallPackage(MsiPackage package)
        {
            package.ThrowOnNull(nameof(package));

            await Task.Run(() =>
            {
                // Removal works by setting the product's install state to absent at the default
                // install level, while REBOOT=ReallySuppress stops the installer from restarting
                // the machine.
                var error = (WindowsError)MsiConfigureProductEx(package.ProductCode, 
                    INSTALLLEVEL_DEFAULT,
                    INSTALLSTATE_ABSENT,
                    "REBOOT=ReallySuppress");  //suppress rebot request

                // Check for reboot requested
                switch (error)
                {
                    case WindowsError.SUCCESS:
                    // Both reboot results count as success; the code itself is not passed back, so
                    // any restart is left to the caller.
                    case WindowsError.SUCCESS_REBOOT_REQUIRED:
                    case WindowsError.SUCCESS_REBOOT_INITIATED:
                        break;

                    default:
                        throw new SystemApiException(InternalErrorCode.SystemApi_UnexpectedErrorCodeReturned,
                            string.Format(
                                "MSI API. Uninstalling package failed. Package {0}, {1}. Error {2} ", 
                                package.Name,
                                package.ProductCode,
                                error));
                }
            });
        }

        /// <summary>
        /// This functions installs the product in the system.
        /// </summary>
        /// <param name="packagePath"> packagePath parameter is a path to the .msi file in Setup RST. </param>
        /// <returns> A Task representing the completion of the installation of input package. </returns>
        public async Task InstallPackage(string packagePath)
        {
            await Task.Run(() =>
            {
                _logger.Info("Installing MSI package " + Path.GetFileName(packagePath));

                // The path is passed as given, with the same reboot suppression as uninstall; the
                // result is logged by name and number before it is checked.
                var error = (WindowsError)MsiInstallProduct(packagePath, szCommandLine: "REBOOT=ReallySuppress");//suppress rebot request

                _logger.Info($"Installation finished with result code: {error} ({(int)error})");

                // As in UninstallPackage, both reboot results are accepted, and any other code
                // throws with the package path.
                switch (error)
                {
                    case WindowsError.SUCCESS:
                    case WindowsError.SUCCESS_REBOOT_REQUIRED:
                    case WindowsError.SUCCESS_REBOOT_INITIATED:
                        break;

                    default:
                        throw new SystemApiException(InternalErrorCode.SystemApi_UnexpectedErrorCodeReturned, string.Format("MSI API. Installing package failed. Package {0}. Error {1} ", packagePath, error));
                }
            });
        }

        /// <summary>
        /// Makes three separate property queries; the version string must parse as a
        /// System.Version, such as "17.11.0.1000", or the Version constructor throws.
        /// </summary>
        private MsiPackage GetInstalledProduct(string productCode)
        {
            var productName = GetInstalledProductProperty(productCode, INSTALLPROPERTY_INSTALLEDPRODUCTNAME);
            var packagePath = GetInstalledProductProperty(productCode, INSTALLPROPERTY_LOCALPACKAGE);
            var version = new Version(GetInstalledProductProperty(productCode, INSTALLPROPERTY_VERSIONSTRING));

            return new MsiPackage(productName, productCode, packagePath, version);
        }

        private string GetInstalledProductProperty(string productCode, string property)
        {
            // Capacity counts characters, and MsiGetProductInfo writes the value's length back
            // into it.
            int capacity = 512;  //initial capacity
            var value = new StringBuilder(capacity);
            
            var error = (WindowsError)MsiGetProductInfo(productCode, property, value, ref capacity);
            // MORE_DATA means 512 characters were too few and capacity now holds the needed
            // length; for example, a 700-character path leads to a 702-character buffer and a
            // single retry.
            if (error == WindowsError.MORE_DATA)
            {
                capacity += 2; //make room for the terminating null character
                value = new StringBuilder(capacity); //prepares for more data in buffer
                error = (WindowsError)MsiGetProductInfo(productCode, property, value, ref capacity);
            }

            // Any failure, including a retry that still fails, throws with the product code and
            // the property name.
            if (error != WindowsError.SUCCESS)
                throw new SystemApiException(InternalErrorCode.SystemApi_UnexpectedErrorCodeReturned,
                    $"MSI API. Retrieving product ({productCode}) property ({property}) returned win32 error {error}");

            return value.ToString();
        }
    }
}
