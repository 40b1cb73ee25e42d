/*
 * Reports whether any present storage port exposes a device whose vendor and device IDs equal the
 * two ID constants. It lists storage-port device interfaces through CfgMgr32, opens each path and
 * sends miniport requests whose SRB_IO_CONTROL header is built by PrepareSrbIoControl. One request
 * returns a 32-bit mask of implemented path IDs; for each set bit, another returns a mask of
 * target IDs, and each set target is then queried for its IDs. The search stops at the first
 * match. Any failed call counts as an empty mask or zeroed device info rather than an error.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;

namespace Core.Hardware
{
    public class DiscreteNgsaChecker : Interfaces.Core.Hardware.IDiscreteNgsaChecker
    {
        #region Constants

        //Device interface to enumerate storage ports
        //https://msdn.microsoft.com/en-us/library/windows/hardware/ff562721(v=vs.85).aspx
        private static Guid GUID_DEVINTERFACE_STORAGEPORT = new Guid("2ACCFE60-C130-11D2-B082-00A0C91EFB8B");

        private const string INTELRMP_SIGNATURE = "IntelRmp";

        //REMAPPORT IOCTLs
        private const uint IOCTL_REMAPPORT_GET_DEVICE_INFO = 0x80000D04;

        //https://msdn.microsoft.com/en-us/library/Bb786557.aspx
        private const uint IOCTL_REMAPPORT_GET_PATHIDS_IMPLEMENTED = 0x80000D02;
        private const uint IOCTL_REMAPPORT_GET_TARGETIDS_IMPLEMENTED = 0x80000D03;

        private const int IOCTL_SCSI_MINIPORT = 0x0004D008;

        private const uint FILE_ANY_ACCESS = 0x00000000;
        private const uint OPEN_EXISTING = 0x00000003;
        private const uint GENERIC_READ = 0x80000000;
        private const uint GENERIC_WRITE = 0x40000000;

        private const int IntelVendorId = 0x8086;

        private const int StonyBeachDeviceId = 0x2522;

        private const uint CR_SUCCESS = 0;
        private const uint CM_GET_DEVICE_INTERFACE_LIST_PRESENT = 0x00000000;

        #endregion Constants

        #region Dlls

        [DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 CM_Get_Device_Interface_List(ref Guid interfaceClassGuid, string deviceID, byte[] buffer, UInt32 bufferLength, UInt32 flags);

        [DllImport("CfgMgr32.dll", CharSet = CharSet.Unicode)]
        private static extern UInt32 CM_Get_Device_Interface_List_Size(out UInt32 size, ref Guid interfaceClassGuid, string deviceID, UInt32 flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern SafeFileHandle CreateFile(string lpFileName,
            uint dwDesiredAccess, uint dwShareMode, uint lpSecurityAttributes,
            uint dwCreationDisposition, uint dwFlagsAndAttributes, uint hTemplateFile);

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(
            SafeFileHandle hDevice,
            int IoControlCode,
            [In] ref REMAPPORT_IOCTL_GET_DEVICE_INFO InBuffer,
            int nInBufferSize,
            [Out] out REMAPPORT_IOCTL_GET_DEVICE_INFO OutBuffer,
            int nOutBufferSize,
            out int pBytesReturned,
            IntPtr Overlapped
        );

        [DllImport("Kernel32.dll", SetLastError = true)]
        private static extern bool DeviceIoControl(
            SafeFileHandle hDevice,
            int IoControlCode,
            [In] ref SRB_IO_CONTROL InBuffer,
            int nInBufferSize,
            [Out] out SRB_IO_CONTROL OutBuffer,
            int nOutBufferSize,
            out int pBytesReturned,
            IntPtr Overlapped
        );

        #endregion Dlls

        #region Structures

        /// <summary>
        /// Managed result of GetDeviceInfo; its default value has every ID at zero, which never
        /// equals the vendor constant.
        /// </summary>
        private struct DeviceInfo
        {
            public UInt16 VendorID;
            public UInt16 DeviceID;
            public UInt16 SubSystemID;
            public byte SubClass;
        }

        /// <summary>
        /// Request and reply buffer: the SRB header comes first and the driver fills the ID fields
        /// after it. As a C# struct it uses sequential layout, so Marshal.SizeOf counts the 28-byte
        /// header plus seven bytes of IDs, padded to 36.
        /// </summary>
        private struct REMAPPORT_IOCTL_GET_DEVICE_INFO
        {
            public SRB_IO_CONTROL srbIoControl;
            public UInt16 mVendorID;
            public UInt16 mDeviceID;
            public UInt16 mSubSystemID;
            public byte mSubClass;
        }

        //https://msdn.microsoft.com/en-us/library/ff563633.aspx
        private struct SRB_IO_CONTROL
        {
            public UInt32 HeaderLength;

            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] Signature;

            public UInt32 Timeout;
            public UInt32 ControlCode;
            /// <summary>
            /// These requests also use ReturnCode to carry an input value, such as the path ID or
            /// SCSI ID, as well as the driver's reply.
            /// </summary>
            public UInt32 ReturnCode;
            /// <summary>
            /// Number of bytes that follow the header in the buffer.
            /// </summary>
            public UInt32 Length;
        }

        #endregion Structures

        #region Device functions wrappers

        /// <summary>
        /// Packs path, target and LUN into bits 16-23, 8-15 and 0-7. Each value is masked to one
        /// byte, so Bus 1, Tgt 2, Lun 3 gives 0x00010203, and a Bus of 0x101 keeps only 0x01.
        /// </summary>
        private UInt32 CreatePtl(UInt32 Bus, UInt32 Tgt, UInt32 Lun)
        {
            Bus = (Bus << 16) & (0x00FF0000);
            Tgt = (Tgt << 8) & (0x0000FF00);
            Lun = (Lun) & (0x000000FF);

            return Bus | Tgt | Lun;
        }

        /// <summary>
        /// Same packing with the port number added in bits 24-31; IsDiscreteNgsaPresent passes port
        /// 0 and LUN 0, so path 2 and target 5 give 0x00020500.
        /// </summary>
        private UInt32 CreateScsiId(UInt32 Prt, UInt32 Bus, UInt32 Tgt, UInt32 Lun)
        {
            Prt = (Prt << 24) & (0xFF000000);
            Bus = (Bus << 16) & (0x00FF0000);
            Tgt = (Tgt << 8) & (0x0000FF00);
            Lun = (Lun) & (0x000000FF);

            return Prt | Bus | Tgt | Lun;
        }

        /// <summary>
        /// Input and output are both a bare SRB header. The driver's ReturnCode is read as a
        /// bitmask of implemented path IDs. An invalid handle, a failed call or a short reply
        /// returns 0, which makes the caller skip every path on that port.
        /// </summary>
        private UInt32 GetPathIdsImplemented(SafeFileHandle handle)
        {
            if (!handle.IsInvalid)
            {
                var inSrbControl = PrepareSrbIoControl(IOCTL_REMAPPORT_GET_PATHIDS_IMPLEMENTED);

                var outSrbSize = Marshal.SizeOf(typeof(SRB_IO_CONTROL));
                var bRes = DeviceIoControl(handle, IOCTL_SCSI_MINIPORT, ref inSrbControl, outSrbSize, out SRB_IO_CONTROL outSrbControl, outSrbSize, out int retcount, IntPtr.Zero);
                if (bRes && retcount == outSrbSize)
                    return outSrbControl.ReturnCode;
            }
            return 0;
        }

        private IEnumerable<string> GetStoragePorts()
        {
            uint deviceListSize;

            // The size is counted in characters; a size of zero means no interfaces, so the method
            // returns an empty sequence.
            if (CM_Get_Device_Interface_List_Size(out deviceListSize, ref GUID_DEVINTERFACE_STORAGEPORT, null, CM_GET_DEVICE_INTERFACE_LIST_PRESENT) == CR_SUCCESS && deviceListSize > 0)
            {
                //utf16->byte so the buffer takes deviceListSize * 2 bytes; its length is passed in characters
                var deviceList = new byte[deviceListSize * 2];
                if (CM_Get_Device_Interface_List(ref GUID_DEVINTERFACE_STORAGEPORT, null, deviceList, deviceListSize, CM_GET_DEVICE_INTERFACE_LIST_PRESENT) == CR_SUCCESS)
                {
                    // The buffer holds a multi-string of paths separated by nulls and ended by an
                    // extra null, so "A\0B\0\0" splits into "A", "B" and empty strings that the
                    // filter drops.
                    var pathsStr = Encoding.Unicode.GetString(deviceList);
                    var paths = pathsStr.Split('\0').Where(l => !string.IsNullOrEmpty(l));

                    return paths;
                }
            }
            // Every CfgMgr32 failure lands here, so callers cannot tell an error apart from having
            // no ports.
            return Enumerable.Empty<string>();
        }

        private uint GetTargetsIdsImplemented(SafeFileHandle handle, byte pathIdIndex)
        {
            if (!handle.IsInvalid)
            {
                // The path ID travels in ReturnCode, packed into bits 16-23, so path 3 is sent as
                // 0x00030000. The reply's ReturnCode is the target-ID bitmask for that path, or 0
                // on any failure.
                var inSrbControl = PrepareSrbIoControl(IOCTL_REMAPPORT_GET_TARGETIDS_IMPLEMENTED, CreatePtl(pathIdIndex, 0, 0));

                var outSrbSize = Marshal.SizeOf(typeof(SRB_IO_CONTROL));
                var bRes = DeviceIoControl(handle, IOCTL_SCSI_MINIPORT, ref inSrbControl, outSrbSize, out SRB_IO_CONTROL outSrbControl, outSrbSize, out int retcount, IntPtr.Zero);
                if (bRes && retcount == outSrbSize)
                    return outSrbControl.ReturnCode;
            }
            return 0;
        }

        /// <summary>
        /// ReturnCode and Length default to 0 for requests that need neither, and HeaderLength is
        /// the marshalled header size of 28 bytes.
        /// </summary>
        private SRB_IO_CONTROL PrepareSrbIoControl(uint controlCode, uint returnCode = 0, uint length = 0)
        {
            // The signature constant is exactly eight ASCII characters, which fills the eight-byte
            // by-value array in the header.
            byte[] sig = System.Text.Encoding.ASCII.GetBytes(INTELRMP_SIGNATURE);

            return new SRB_IO_CONTROL()
            {
                HeaderLength = (uint)Marshal.SizeOf(typeof(SRB_IO_CONTROL)),
                Signature = sig,
                Timeout = 10,
                ControlCode = controlCode,
                ReturnCode = returnCode,
                Length = length
            };
        }

        private DeviceInfo GetDeviceInfo(SafeFileHandle portHandle, uint scsiId)
        {
            // Length covers only the bytes after the header, 36 minus 28 giving 8, and the SCSI ID
            // goes in ReturnCode.
            var dataSize = Marshal.SizeOf(typeof(REMAPPORT_IOCTL_GET_DEVICE_INFO)) - Marshal.SizeOf(typeof(SRB_IO_CONTROL));
            var inSrbControl = PrepareSrbIoControl(IOCTL_REMAPPORT_GET_DEVICE_INFO, scsiId, (uint)dataSize);

            var inBuf = new REMAPPORT_IOCTL_GET_DEVICE_INFO()
            {
                srbIoControl = inSrbControl
            };

            var size = Marshal.SizeOf(typeof(REMAPPORT_IOCTL_GET_DEVICE_INFO));
            // The reply is accepted only if it fills the whole struct. Anything else, including an
            // invalid handle, yields a default DeviceInfo with zero IDs.
            if (!portHandle.IsInvalid && DeviceIoControl(portHandle, IOCTL_SCSI_MINIPORT, ref inBuf, size, out REMAPPORT_IOCTL_GET_DEVICE_INFO outBuf, size, out int count, IntPtr.Zero) && count == size)
            {
                return new DeviceInfo()
                {
                    DeviceID = outBuf.mDeviceID,
                    SubClass = outBuf.mSubClass,
                    SubSystemID = outBuf.mSubSystemID,
                    VendorID = outBuf.mVendorID
                };
            }
            return default(DeviceInfo);
        }

        #endregion Device functions wrappers

        /// <summary>
        /// Returns on the first match; the using block disposes each port handle, including on that
        /// early return.
        /// </summary>
        public bool IsDiscreteNgsaPresent()
        {
            var storagePorts = GetStoragePorts();
            foreach (var storagePort in storagePorts)
            {
                // Each port is opened for read and write with no sharing allowed, and a port that
                // fails to open is skipped.
                using (var portHandle = CreateFile(storagePort, GENERIC_READ | GENERIC_WRITE, 0, 0, OPEN_EXISTING, FILE_ANY_ACCESS, 0))
                {
                    if (portHandle.IsInvalid)
                        continue;

                    var pathIds = GetPathIdsImplemented(portHandle);

                    //pathIdIndex bits 0-31
                    for (byte pathIdIndex = 0; pathIdIndex < 32; pathIdIndex++)
                    {
                        // Bit n of the mask means path n is implemented, so a mask of 0x5 visits
                        // paths 0 and 2.
                        if (((pathIds >> pathIdIndex) & 0x01) == 0x01)
                        {
                            var tgtIds = GetTargetsIdsImplemented(portHandle, pathIdIndex);

                            //tgtIdIndex bits 0-31
                            for (byte tgtIdIndex = 0; tgtIdIndex < 32; tgtIdIndex++)
                            {
                                // Target bits are tested the same way, each set bit giving one
                                // target to query.
                                if (((tgtIds >> tgtIdIndex) & 0x01) == 0x01)
                                {
                                    //calc scsiID from pathId, tgtId & assume that LUN id is 0
                                    var scsiId = CreateScsiId(0, pathIdIndex, tgtIdIndex, 0);

                                    var deviceInfo = GetDeviceInfo(portHandle, scsiId);

                                    if (deviceInfo.VendorID == IntelVendorId && deviceInfo.DeviceID == StonyBeachDeviceId)
                                    {
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return false;
        }
    }
}
