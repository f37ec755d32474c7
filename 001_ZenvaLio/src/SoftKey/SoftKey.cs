/*
 * Declares value types whose field order and widths follow the Windows HID and SetupAPI
 * structures, so they can be handed to native device-enumeration and HID calls through
 * marshalling. Fixed-length arrays are marked ByValArray, so the marshaller lays them out inline
 * at the stated sizes rather than as pointers. The nested GUID is embedded in the same inline way.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using System.Drawing;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;

namespace SoftKey
{
    /// <summary>
    /// Structs default to sequential layout, so reordering or retyping these fields changes the
    /// native layout the marshaller produces.
    /// </summary>
    public struct HIDD_ATTRIBUTES
    {
        public int Size;
        public ushort VendorID;
        public ushort ProductID;
        public ushort VersionNumber;
    }

    public struct HIDP_CAPS {
        public short Usage;
        public short UsagePage;
        public short InputReportByteLength;
        public short OutputReportByteLength;
        public short FeatureReportByteLength;
        /// <summary>
        /// The 16 reserved shorts are marshalled inline, so the array must be sized to that count
        /// to match the native structure.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16)] 
        public short[] Reserved;
        public short NumberLinkCollectionNodes;
        public short NumberInputButtonCaps;
        public short NumberInputValueCaps;
        public short NumberInputDataIndices;
        public short NumberOutputButtonCaps;
        public short NumberOutputValueCaps;
        public short NumberOutputDataIndices;
        public short NumberFeatureButtonCaps;
        public short NumberFeatureValueCaps;
        public short NumberFeatureDataIndices;
    }

    /// <summary>
    /// The four arrays add up to 4 + 2 + 2 + 8 = 16 bytes, the full size of a GUID, kept as raw
    /// bytes rather than as integer parts.
    /// </summary>
    public struct GUID
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 4)]
        public byte[] Data1;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Data2;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 2)]
        public byte[] Data3;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
        public byte[] Data4;
    }

    public struct SP_DEVICE_INTERFACE_DETAIL_DATA
    {
        public int cbSize;
        /// <summary>
        /// The marshaller reserves 255 bytes inline for the device path after cbSize.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
        public byte[] DevicePath;
    }

    public struct SP_DEVINFO_DATA
    {
        public int cbSize;
        public GUID ClassGuid;
        public int DevInst;
        /// <summary>
        /// Being an IntPtr, this field is 4 or 8 bytes depending on process bitness, so the struct
        /// size differs between 32-bit and 64-bit builds.
        /// </summary>
        public IntPtr Reserved;
    }

    public struct SP_INTERFACE_DEVICE_DATA
    {
        public int cbSize;
        public GUID InterfaceClassGuid;
        public int Flags;
        public IntPtr Reserved;
    }
}
