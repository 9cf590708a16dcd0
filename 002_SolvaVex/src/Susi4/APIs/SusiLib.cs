using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Susi4.APIs
{
    public static class SusiLib
    {
        /// <summary>
        /// Loaded on first call; a missing Susi4 library throws DllNotFoundException.
        /// </summary>
        [DllImport("Susi4")]
        public static extern UInt32 SusiLibInitialize();

        [DllImport("Susi4")]
        public static extern UInt32 SusiLibUninitialize();

        // Board information string ids, for SusiBoardGetStringA.
        public const UInt32 SUSI_ID_BOARD_NAME_STR = 0x00000001;
        public const UInt32 SUSI_ID_BOARD_REVISION_STR = 0x00000002;
        public const UInt32 SUSI_ID_BOARD_SERIAL_STR = 0x00000003;
        public const UInt32 SUSI_ID_BOARD_BIOS_REVISION_STR = 0x00000004;

        // Board information value ids, for SusiBoardGetValue. Versions are packed as major in
        // bits 31-24, minor in bits 23-16 and build in bits 15-0.
        public const UInt32 SUSI_ID_BOARD_DRIVER_VERSION_VAL = 0x00010000;
        public const UInt32 SUSI_ID_BOARD_LIB_VERSION_VAL = 0x00010001;
        public const UInt32 SUSI_ID_BOARD_FIRMWARE_VERSION_VAL = 0x00010002;

        [DllImport("Susi4")]
        public static extern UInt32 SusiBoardGetValue(UInt32 Id, ref UInt32 pValue);

        /// <summary>
        /// pBufLen is the buffer's size going in and the string's length coming out.
        /// </summary>
        [DllImport("Susi4", CharSet = CharSet.Ansi)]
        public static extern UInt32 SusiBoardGetStringA(UInt32 Id, StringBuilder pBuffer, ref UInt32 pBufLen);
    }
}
