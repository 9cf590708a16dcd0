/*
 * Declares two Windows display APIs for managed code. The older GDI path is EnumDisplayDevices,
 * EnumDisplaySettings and ChangeDisplaySettingsEx with DEVMODE; the display-configuration path is
 * GetDisplayConfigBufferSizes, QueryDisplayConfig, DisplayConfigGetDeviceInfo and SetDisplayConfig
 * with path and mode arrays. Nothing here holds state, and each structure's field order and sizes
 * are exactly what the marshaller sends, so adding, removing or resizing a field shifts every
 * later field Windows reads. In the configuration structures, a path's source and target carry an
 * index into the mode array, plus an adapter LUID and an id that DisplayConfigGetDeviceInfo uses
 * to name them.
 */
using System;
using System.Runtime.InteropServices;

namespace SolvaVex.Model.SystemSettings
{
    /// <summary>
    /// The user32 display functions, structures and constants that DisplayHelperFunctions uses,
    /// with Windows' own layouts and values. Strings are UTF-16 (the W entry points).
    /// </summary>
    internal static class WinApiDisplayFunctions
    {
        /// <summary>
        /// Passed to GetDisplayConfigBufferSizes and QueryDisplayConfig to list every path, active
        /// or not. Both calls must use the same flags so that the sizes fit.
        /// </summary>
        public const UInt32 QDC_ALL_PATHS = 0x00000001;
        public const Int32 ERROR_SUCCESS = 0;

        /// <summary>
        /// Request types for a header's type field; each pairs with the structure that
        /// DisplayConfigGetDeviceInfo fills for it.
        /// </summary>
        public const UInt32 DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME = 1;
        public const UInt32 DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME = 2;
        public const UInt32 DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE = 3;

        /// <summary>
        /// Passed as dwFlags to EnumDisplayDevices so that DeviceID holds the device interface path
        /// instead of the hardware ID.
        /// </summary>
        public const UInt32 EDD_GET_DEVICE_INTERFACE_NAME = 0x00000001;

        /// <summary>
        /// Used as iModeNum in EnumDisplaySettings in place of a mode index, to get either the mode
        /// in use now or the one stored in the registry.
        /// </summary>
        public const UInt32 ENUM_CURRENT_SETTINGS = 0xFFFFFFFF;
        public const UInt32 ENUM_REGISTRY_SETTINGS = 0xFFFFFFFE;

        /// <summary>
        /// Values for dmDisplayOrientation, counting 90-degree steps of rotation. Moving between
        /// landscape and portrait also needs dmPelsWidth and dmPelsHeight swapped.
        /// </summary>
        public const UInt32 DMDO_DEFAULT = 0;
        public const UInt32 DMDO_90 = 1;
        public const UInt32 DMDO_180 = 2;
        public const UInt32 DMDO_270 = 3;

        /// <summary>
        /// Bits for dmFields that tell ChangeDisplaySettingsEx which DEVMODE fields to apply; a
        /// field not marked in dmFields is ignored.
        /// </summary>
        public const UInt32 DM_POSITION = 0x00000020;
        public const UInt32 DM_DISPLAYORIENTATION = 0x00000080;
        public const UInt32 DM_PELSWIDTH = 0x00080000;
        public const UInt32 DM_PELSHEIGHT = 0x00100000;

        /// <summary>
        /// With CDS_NORESET, changes are written to the registry without taking effect. A later
        /// ChangeDisplaySettingsEx call with a null device and a null mode applies them all at
        /// once.
        /// </summary>
        public const UInt32 CDS_UPDATEREGISTRY = 0x00000001;
        public const UInt32 CDS_SET_PRIMARY = 0x00000010;
        public const UInt32 CDS_NORESET = 0x10000000;

        /// <summary>
        /// For SetDisplayConfig, SDC_APPLY with SDC_TOPOLOGY_INTERNAL switches to the internal
        /// display only, using the topology Windows has stored; no path or mode arrays are passed.
        /// </summary>
        public const UInt32 SDC_TOPOLOGY_INTERNAL = 0x00000001;
        public const UInt32 SDC_APPLY = 0x00000080;

        /// <summary>
        /// The success result of ChangeDisplaySettingsEx; any other value is a failure or a request
        /// to restart.
        /// </summary>
        public const Int32 DISP_CHANGE_SUCCESSFUL = 0;

        /// <summary>
        /// Backed by UInt32 so the two large values keep their exact bits. It is read from path
        /// targets and from target device names.
        /// </summary>
        public enum DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY : UInt32
        {
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_OTHER = 0xFFFFFFFF,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HD15 = 0,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SVIDEO = 1,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_COMPOSITE_VIDEO = 2,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_COMPONENT_VIDEO = 3,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DVI = 4,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_HDMI = 5,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_LVDS = 6,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_D_JPN = 8,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SDI = 9,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EXTERNAL = 10,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EMBEDDED = 11,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EXTERNAL = 12,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_UDI_EMBEDDED = 13,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_SDTVDONGLE = 14,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_MIRACAST = 15,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INDIRECT_WIRED = 16,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INDIRECT_VIRTUAL = 17,
            DISPLAYCONFIG_OUTPUT_TECHNOLOGY_INTERNAL = 0x80000000
        }

        /// <summary>
        /// Identifies an adapter; together with an id, it names one source or target in the
        /// display-configuration calls.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct LUID
        {
            public UInt32 LowPart;
            public Int32 HighPart;
        }

        /// <summary>
        /// As dmPosition, this is the display's top-left corner in desktop coordinates, and the
        /// primary display sits at 0,0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct POINTL
        {
            public Int32 x;
            public Int32 y;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAY_DEVICE
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf(DISPLAY_DEVICE) before EnumDisplayDevices, or the call
            /// fails.
            /// </summary>
            public Int32 cb;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string DeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceString;
            public UInt32 StateFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceID;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string DeviceKey;
        }

        /// <summary>
        /// The display form of DEVMODEW: the printer fields that share a union with dmPosition,
        /// dmDisplayOrientation and dmDisplayFixedOutput are left out.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DEVMODE
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmDeviceName;
            public Int16 dmSpecVersion;
            public Int16 dmDriverVersion;
            /// <summary>
            /// Must hold the structure's size before EnumDisplaySettings or
            /// ChangeDisplaySettingsEx, because Windows reads the fields according to it.
            /// </summary>
            public Int16 dmSize;
            public Int16 dmDriverExtra;
            public Int32 dmFields;
            public POINTL dmPosition;
            /// <summary>
            /// Holds one of the DMDO values.
            /// </summary>
            public Int32 dmDisplayOrientation;
            public Int32 dmDisplayFixedOutput;
            public Int16 dmColor;
            public Int16 dmDuplex;
            public Int16 dmYResolution;
            public Int16 dmTTOption;
            public Int16 dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string dmFormName;
            public Int16 dmLogPixels;
            public Int32 dmBitsPerPel;
            public Int32 dmPelsWidth;
            public Int32 dmPelsHeight;
            public Int32 dmDisplayFlags;
            public Int32 dmDisplayFrequency;
            public Int32 dmICMMethod;
            public Int32 dmICMIntent;
            public Int32 dmMediaType;
            public Int32 dmDitherType;
            public Int32 dmReserved1;
            public Int32 dmReserved2;
            public Int32 dmPanningWidth;
            public Int32 dmPanningHeight;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_RATIONAL
        {
            /// <summary>
            /// A rate stored as a fraction, where Numerator / Denominator gives hertz; for example,
            /// 60000/1001 is about 59.94 Hz.
            /// </summary>
            public UInt32 Numerator;
            public UInt32 Denominator;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_2DREGION
        {
            public UInt32 cx;
            public UInt32 cy;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_VIDEO_SIGNAL_INFO
        {
            public UInt64 pixelRate;
            public DISPLAYCONFIG_RATIONAL hSyncFreq;
            public DISPLAYCONFIG_RATIONAL vSyncFreq;
            public DISPLAYCONFIG_2DREGION activeSize;
            public DISPLAYCONFIG_2DREGION totalSize;
            public UInt32 videoStandard;
            public UInt32 scanLineOrdering;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_SOURCE_MODE
        {
            public UInt32 width;
            public UInt32 height;
            public UInt32 pixelFormat;
            public POINTL position;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_SOURCE_INFO
        {
            public LUID adapterId;
            public UInt32 id;
            /// <summary>
            /// An index into the mode array that QueryDisplayConfig filled, pointing at this
            /// source's or target's mode.
            /// </summary>
            public UInt32 modeInfoIdx;
            public UInt32 statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_TARGET_INFO
        {
            public LUID adapterId;
            public UInt32 id;
            public UInt32 modeInfoIdx;
            public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
            public UInt32 rotation;
            public UInt32 scaling;
            public DISPLAYCONFIG_RATIONAL refreshRate;
            public UInt32 scanLineOrdering;
            /// <summary>
            /// A Windows BOOL is four bytes, hence Int32 rather than bool.
            /// </summary>
            public Int32 targetAvailable;
            public UInt32 statusFlags;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_PATH_INFO
        {
            public DISPLAYCONFIG_PATH_SOURCE_INFO sourceInfo;
            public DISPLAYCONFIG_PATH_TARGET_INFO targetInfo;
            public UInt32 flags;
        }

        /// <summary>
        /// The mode union starts at byte 16: a target mode (the video signal) or a source mode.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        public struct DISPLAYCONFIG_MODE_INFO
        {
            /// <summary>
            /// Says which union member is valid: 1 means a source mode and 2 a target mode.
            /// </summary>
            [FieldOffset(0)] public UInt32 infoType;
            [FieldOffset(4)] public UInt32 id;
            [FieldOffset(8)] public LUID adapterId;
            /// <summary>
            /// The target mode is 48 bytes, which makes the structure 64 bytes long; the 20-byte
            /// source mode overlays its first bytes.
            /// </summary>
            [FieldOffset(16)] public DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetMode;
            [FieldOffset(16)] public DISPLAYCONFIG_SOURCE_MODE sourceMode;
        }

        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_DEVICE_INFO_HEADER
        {
            public UInt32 type;
            /// <summary>
            /// Must be the size of the whole request structure, not of the header alone. adapterId
            /// and id come from a path's source or target.
            /// </summary>
            public UInt32 size;
            public LUID adapterId;
            public UInt32 id;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAYCONFIG_SOURCE_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            /// <summary>
            /// The GDI name, such as \\.\DISPLAY1, which links a path's source to the names that
            /// EnumDisplayDevices and ChangeDisplaySettingsEx use.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)] public string viewGdiDeviceName;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct DISPLAYCONFIG_TARGET_DEVICE_NAME
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public UInt32 flags;
            public DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY outputTechnology;
            public UInt16 edidManufactureId;
            public UInt16 edidProductCodeId;
            public UInt32 connectorInstance;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)] public string monitorFriendlyDeviceName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 128)] public string monitorDevicePath;
        }

        /// <summary>
        /// Blittable, so a reference to its header reaches Windows as a pointer into the whole
        /// structure, which Windows fills.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct DISPLAYCONFIG_TARGET_PREFERRED_MODE
        {
            public DISPLAYCONFIG_DEVICE_INFO_HEADER header;
            public UInt32 width;
            public UInt32 height;
            public DISPLAYCONFIG_VIDEO_SIGNAL_INFO targetMode;
        }

        /// <summary>
        /// Walks devices by index from 0 until it returns false. A null lpDevice lists adapters,
        /// and a device name lists that adapter's monitors.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplayDevices(string lpDevice, UInt32 iDevNum, ref DISPLAY_DEVICE lpDisplayDevice, UInt32 dwFlags);

        /// <summary>
        /// Mode indexes counting up from 0 list the supported modes until it returns false; the
        /// ENUM constants ask for the current or registry mode instead.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern bool EnumDisplaySettings(string lpszDeviceName, UInt32 iModeNum, ref DEVMODE lpDevMode);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 ChangeDisplaySettingsEx(string lpszDeviceName, ref DEVMODE lpDevMode, IntPtr hwnd, UInt32 dwflags, IntPtr lParam);

        /// <summary>
        /// This overload passes a null mode, which, together with a null device name, applies
        /// changes staged with CDS_NORESET.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 ChangeDisplaySettingsEx(string lpszDeviceName, IntPtr lpDevMode, IntPtr hwnd, UInt32 dwflags, IntPtr lParam);

        /// <summary>
        /// Call this first for the array sizes, allocate the arrays, then call QueryDisplayConfig.
        /// The sizes can change between the calls if displays change.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern Int32 GetDisplayConfigBufferSizes(UInt32 flags, ref UInt32 numPathArrayElements, ref UInt32 numModeInfoArrayElements);

        /// <summary>
        /// On return, the counts hold how many elements were filled, which can be fewer than the
        /// arrays' length; [Out] copies the filled elements back.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern Int32 QueryDisplayConfig(UInt32 flags, ref UInt32 numPathArrayElements, [Out] DISPLAYCONFIG_PATH_INFO[] pathArray,
                                                      ref UInt32 numModeInfoArrayElements, [Out] DISPLAYCONFIG_MODE_INFO[] modeInfoArray, IntPtr currentTopologyId);

        [DllImport("user32.dll")]
        public static extern Int32 DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_SOURCE_DEVICE_NAME requestPacket);

        [DllImport("user32.dll")]
        public static extern Int32 DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_TARGET_DEVICE_NAME requestPacket);

        /// <summary>
        /// Takes the header of DISPLAYCONFIG_TARGET_PREFERRED_MODE, whose header.size must cover
        /// the whole structure.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern Int32 DisplayConfigGetDeviceInfo(ref DISPLAYCONFIG_DEVICE_INFO_HEADER requestPacket);

        /// <summary>
        /// The IntPtr arrays allow IntPtr.Zero with counts of 0, which the topology flags require.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern Int32 SetDisplayConfig(UInt32 numPathArrayElements, IntPtr pathArray, UInt32 numModeInfoArrayElements, IntPtr modeInfoArray, UInt32 flags);
    }
}
