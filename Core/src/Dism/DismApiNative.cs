/*
 * Wraps the native DISM API. Each instance method forwards to a P/Invoke declaration and passes
 * the returned HRESULT to HandleResult. HandleResult turns any non-zero code into a DismException,
 * carrying DISM's own error text when it can get it. The DISM API expects DismInitialize, reached
 * through Initialize, before the other calls. OpenSession returns a DismSessionNative handle that
 * AddDriver uses and CloseSession releases. Mount and unmount work on paths rather than sessions,
 * and GetMountedImages copies DISM's native array into managed structs before freeing it.
 */
using Core;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Core.Dism
{
    class DismApiNative
    {
        private const int S_OK = 0;
        public const string DismDllName = "dismapi.dll";

        [DllImport(DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismAddDriver(DismSessionNative session, string driverPath,
            [MarshalAs(UnmanagedType.Bool)] bool forceUnsigned);

        [DllImport(DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismGetLastErrorMessage(out IntPtr errorMessage);

        [DllImport(DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismGetMountedImageInfo(out IntPtr mountedImageInfo, out uint count);

        [DllImport(DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismInitialize(Interfaces.Dism.DismLogLevel logLevel, string logFilePath, string scratchDirectory);

        [DllImport(DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismMountImage(string imageFilePath, string mountPath,
            uint imageIndex, string imageName, DismImageIdentifier imageIdentifier,
            DismMountMode flags, IntPtr cancelEvent, Interfaces.Dism.DismProgressCallback progress, IntPtr userData);

        [DllImport(DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        private static extern int DismUnmountImage(string mountPath, uint flags,
            IntPtr cancelEvent, Interfaces.Dism.DismProgressCallback progress, IntPtr userData);

        [DllImport(DismDllName, CallingConvention = CallingConvention.Winapi, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Error)]
        public static extern int DismDelete(IntPtr dismStructure);

        /// <summary>
        /// Mirrors DISM's string structure, whose one member points to a UTF-16 string; with
        /// CharSet.Unicode the marshaller reads that pointer into a managed string when the struct
        /// is copied out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode, Pack = 4)]
        private struct DismString
        {
            public string Value;
        }

        /// <summary>
        /// Returns silently only for S_OK; any other code throws. The message is built first so
        /// both throw paths share it; a code of -2147024891 formats as "HResult: 0x80070005".
        /// </summary>
        internal static void HandleResult(int result)
        {
            string message = $"Error while executing DISM function. HResult: 0x{result:X}";

            if (result != S_OK)
            {
                string dismMessage = string.Empty;

                IntPtr pMessage;
                // DISM's error text is read only if this call itself succeeds, and the finally
                // frees the native buffer with DismDelete even when reading the string throws.
                if (DismGetLastErrorMessage(out pMessage) == S_OK)
                {
                    try
                    {
                        string msg = Marshal.PtrToStructure<DismString>(pMessage).Value;
                        if (!string.IsNullOrEmpty(msg))
                        {
                            dismMessage = msg.Trim();
                        }
                    }
                    finally
                    {
                        DismDelete(pMessage);
                    }
                }

                // Without DISM text, the exception from GetExceptionForHR becomes the inner
                // exception; with text, the text is appended after a colon instead.
                if (string.IsNullOrEmpty(dismMessage))
                {
                    throw new DismException(message, Marshal.GetExceptionForHR(result));
                }
                else
                {
                    throw new DismException(message + ":" + dismMessage);
                }
            }
        }

        public void AddDriver(DismSessionNative session, string driverPath, bool forceUnsigned)
        {
            HandleResult(DismAddDriver(session, driverPath, forceUnsigned));
        }

        public void CloseSession(DismSessionNative session)
        {
            session.Close();
        }

        /// <summary>
        /// Unlike the other wrappers this never throws: a failed call, a null pointer or a zero
        /// count yields an empty list. The native result is a contiguous array, so element i is
        /// read at offset i times the struct size, for example 0, S and 2S for three entries. The
        /// buffer is freed only after every entry has been copied.
        /// </summary>
        public static IEnumerable<DismMountedImageInfo> GetMountedImages()
        {
            IntPtr pMountedImageInfo;
            uint count;

            var lstImages = new List<DismMountedImageInfo>();

            if (DismGetMountedImageInfo(out pMountedImageInfo, out count) == S_OK && pMountedImageInfo != IntPtr.Zero && count > 0)
            {
                var size = Marshal.SizeOf(typeof(DismMountedImageInfo));
                for (var i = 0; i < count; i++)
                {
                    var mountedImageInfo = Marshal.PtrToStructure<DismMountedImageInfo>(pMountedImageInfo + i * size);
                    lstImages.Add(mountedImageInfo);
                }
                DismDelete(pMountedImageInfo);
            }

            return lstImages;
        }

        public void Initialize(Interfaces.Dism.DismLogLevel logLevel, string logFilePath)
        {
            // No scratch directory is passed; null goes to DISM in its place.
            HandleResult(DismInitialize(logLevel, logFilePath, null));
        }

        public void MountImage(string imageFilePath, string mountPath, uint imageIndex, Interfaces.Dism.DismProgressCallback progressCallback)
        {
            // The image is chosen by index, so the name is null. It is mounted read-write, with no
            // cancel event and no user data.
            HandleResult(DismMountImage(imageFilePath, mountPath, imageIndex, null, DismImageIdentifier.ImageIndex, DismMountMode.DismReadWrite, IntPtr.Zero, progressCallback, IntPtr.Zero));
        }

        public DismSessionNative OpenSession(string mountPath)
        {
            return new DismSessionNative(mountPath);
        }

        public void UnmountImage(string mountPath, bool commitChanges)
        {
            UnmountImage(mountPath, commitChanges, null);
        }

        public void UnmountImage(string mountPath, bool commitChanges, Interfaces.Dism.DismProgressCallback progressCallback)
        {
            // DISM's unmount flags use 0 to commit changes and 1 to discard them.
            var flags = (uint)(commitChanges ? 0 : 1);
            
            HandleResult(DismUnmountImage(mountPath, flags, IntPtr.Zero, progressCallback, IntPtr.Zero));
        }
    }
}
