#pragma warning disable 1591
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace Core.Dism
{
    /// <summary>
    /// Interops with DISM library.
    /// https://msdn.microsoft.com/en-us/library/windows/desktop/hh824851(v=vs.85).aspx
    /// </summary>
    public class DismApi
    {
        /// <summary>
        /// DISM functions report success as HRESULT zero; HandleResult treats every other value,
        /// including positive success codes, as a failure.
        /// </summary>
        private const int S_OK = 0x0;

        /// <summary>
        /// Contains definition of DISM method calls.
        /// </summary>
        public const string DismDllName = "dismapi.dll";

        /// <summary>
        /// Every import returns the raw HRESULT, so callers must pass it through HandleResult; the
        /// marshaller does not throw on failure.
        /// </summary>
        [DllImport(DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismAddDriver")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismAddDriver([In] DismSession session, string driverPath, [MarshalAs(UnmanagedType.Bool)] bool forceUnsigned);

        /// <summary>
        /// The returned message buffer belongs to DISM and is released with DismDelete once it has
        /// been read.
        /// </summary>
        [DllImport(DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismGetLastErrorMessage")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismGetLastErrorMessage(out IntPtr errorMessage);

        /// <summary>
        /// On success the output is one contiguous native array of count structures, released with
        /// a single DismDelete call.
        /// </summary>
        [DllImport(DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismGetMountedImageInfo")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismGetMountedImageInfo(out IntPtr mountedImageInfo, out uint count);

        /// <summary>
        /// A null scratch directory is passed by Initialize, leaving DISM to use its own default.
        /// </summary>
        [DllImport(DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismInitialize")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismInitialize(DismLogLevel logLevel, string logFilePath, string scratchDirectory);

        /// <summary>
        /// The image is chosen by index rather than by name, so imageName is passed as null and the
        /// identifier is ImageIndex.
        /// </summary>
        [DllImport(DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismMountImage")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismMountImage(
            string imageFilePath,
            string mountPath,
            uint imageIndex,
            string imageName,
            DismImageIdentifier imageIdentifier,
            DismMountMode flags,
            IntPtr cancelEvent,
            DismProgressCallback progress,
            IntPtr userData);

        /// <summary>
        /// Flags are 0 to commit changes and 1 to discard them, as UnmountImage maps commitChanges.
        /// </summary>
        [DllImport(DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismUnmountImage")]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismUnmountImage(
            string mountPath,
            uint flags,
            IntPtr cancelEvent,
            DismProgressCallback progress,
            IntPtr userData);

        /// <summary>
        /// Frees structures that DISM allocated; it is public so that other code holding DISM
        /// pointers can release them.
        /// </summary>
        [DllImport(DismDllName, CharSet = CharSet.Unicode, EntryPoint = "DismDelete")]
        [return: MarshalAs(UnmanagedType.Error)]
        public static extern int DismDelete(IntPtr dismStructure);

        /// <summary>
        /// Translates Dism result code into C# exception. Generates meaningful error messages.
        /// </summary>
        /// <param name="result">Result code returned by the DISM function.</param>
        private static void HandleResult(int result)
        {
            // The message is built before the check, so it is formatted even when the call
            // succeeded; for example 0x80070005 renders as "HResult: 0x80070005".
            string operationFailureMessage = string.Format("Error while executing DISM function. HResult: 0x{0:X}", result);
            if (result != S_OK)
            {
                var lastErrorMessage = string.Empty;
                IntPtr errorMessagePtr;
                // The failure of the original call still throws if this lookup itself fails; only
                // the detail text is lost.
                if (DismGetLastErrorMessage(out errorMessagePtr) == S_OK)
                {
                    try
                    {
                        // The pointer refers to a DismString whose only field is the Unicode text,
                        // so marshalling it yields the message.
                        var dismStr = Marshal.PtrToStructure<DismString>(errorMessagePtr);
                        if (!string.IsNullOrEmpty(dismStr.Value))
                        {
                            lastErrorMessage = dismStr.Value.Trim();
                        }
                    }
                    finally
                    {
                        // Runs even if marshalling throws, so the DISM buffer is never leaked.
                        DismDelete(errorMessagePtr);
                    }
                }

                // With no DISM text, the HRESULT is turned into a framework exception and kept as
                // the inner exception; with text, the text is appended after a colon and there is
                // no inner exception.
                if (string.IsNullOrEmpty(lastErrorMessage))
                {
                    throw new DismException(operationFailureMessage, Marshal.GetExceptionForHR(result));
                }
                else
                {
                    throw new DismException(operationFailureMessage + ":" + lastErrorMessage);
                }
            }
        }

        /// <summary>
        /// Add drivers to mounted image.
        /// </summary>
        /// <param name="session">DISM session handle.</param>
        /// <param name="driverPath">
        /// Either the full path to the .inf file for the driver to install,
        /// or a directory containing .inf files for all drivers to install.
        /// </param>
        /// <param name="forceUnsigned">
        /// If true, the driver will be forced to install,
        /// even if the driver fails signature validation.
        /// </param>
        public static void AddDriver(DismSession session, string driverPath, bool forceUnsigned)
        {
            HandleResult(DismAddDriver(session, driverPath, forceUnsigned));
        }

        /// <summary>
        /// Close DISM session.
        /// </summary>
        /// <param name="session">DISM session handle.</param>
        public static void CloseSession(DismSession session)
        {
            session.Close();
        }

        /// <summary>
        /// Gets information about the currently mounted images.
        /// </summary>
        /// <returns>List of mounted images.</returns>
        public static IEnumerable<DismMountedImageInfo> GetMountedImages()
        {
            // An empty list is returned, not an exception, when the call fails or reports no
            // images.
            var images = new List<DismMountedImageInfo>();

            IntPtr mountedImageInfo;
            uint count;
            var result = DismGetMountedImageInfo(out mountedImageInfo, out count);
            if (result == S_OK && mountedImageInfo != IntPtr.Zero && count > 0)
            {
                // Stride between elements, taken from the managed layout of DismMountedImageInfo,
                // which must match the native size; for example, with a size of 40, element 2
                // starts 80 bytes in.
                int size = Marshal.SizeOf(typeof(DismMountedImageInfo));
                for (int i = 0; i < count; i++)
                {
                    var imageInfo = Marshal.PtrToStructure<DismMountedImageInfo>(IntPtr.Add(mountedImageInfo, i * size));
                    images.Add(imageInfo);
                }

                // Freed only after every element has been copied out, because the copies must not
                // point into the native buffer.
                DismDelete(mountedImageInfo);
            }

            return images;
        }

        /// <summary>
        /// Initiates a DISM API session.
        /// </summary>
        /// <param name="logLevel">Minimum event level to log.</param>
        /// <param name="logFilePath">Path to log file.</param>
        public static void Initialize(DismLogLevel logLevel, string logFilePath)
        {
            HandleResult(DismInitialize(logLevel, logFilePath, null));
        }

        /// <summary>
        /// Mounts an .WIM image.
        /// </summary>
        /// <param name="imageFilePath">Path to image to mount.</param>
        /// <param name="mountPath">Path to directory where the image should be mounted.</param>
        /// <param name="imageIndex">Image index to mount to directory</param>
        /// <param name="progressCallback">Pointer to progress callback method.</param>
        public static void MountImage(string imageFilePath, string mountPath, uint imageIndex, DismProgressCallback progressCallback)
        {
            HandleResult(DismMountImage(
                imageFilePath,
                mountPath,
                imageIndex,
                null,
                DismImageIdentifier.ImageIndex,
                DismMountMode.DismReadWrite,
                IntPtr.Zero,
                progressCallback,
                IntPtr.Zero));
        }

        /// <summary>
        /// Opens a DISM session.
        /// </summary>
        /// <param name="mountPath">Path to mounted image.</param>
        /// <returns>DISM session handle.</returns>
        public static DismSession OpenSession(string mountPath)
        {
            return new DismSession(mountPath);
        }

        /// <summary>
        /// Unmounts an WIM image.
        /// </summary>
        /// <param name="mountPath">Path to directory where the image is mounted.</param>
        /// <param name="commitChanges">Commits changes made to mounted image.</param>
        public static void UnmountImage(string mountPath, bool commitChanges)
        {
            UnmountImage(mountPath, commitChanges, null);
        }

        /// <summary>
        /// Unmounts an .WIM image.
        /// </summary>
        /// <param name="mountPath">Path to directory where the image is mounted.</param>
        /// <param name="commitChanges">Commits changes made to mounted image.</param>
        /// <param name="progressCallback">Pointer to progress callback method.</param>
        public static void UnmountImage(string mountPath, bool commitChanges, DismProgressCallback progressCallback)
        {
            // commitChanges true gives 0, false gives 1.
            uint flags = (uint)(commitChanges ? 0 : 1);
            HandleResult(DismUnmountImage(mountPath, flags, IntPtr.Zero, progressCallback, IntPtr.Zero));
        }

        /// <summary>
        /// Pack = 4 and Unicode must match the native string struct so that PtrToStructure reads
        /// the pointer as a UTF-16 string.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4, CharSet = CharSet.Unicode)]
        private struct DismString
        {
            /// <summary>
            /// UNICODE string.
            /// </summary>
#pragma warning disable CS0649
            public string Value;
#pragma warning restore CS0649
        }
    }
}
