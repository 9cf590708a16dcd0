/*
 * Answers the board questions of IPcComs by calling the CGOS library through P/Invoke, and flashes
 * through an external utility. initialise must run first: it opens the board, keeps its handle in
 * m_board and reads the board information into m_board_info once. The BIOS, revision, part and
 * serial getters then only read that copy, while the firmware, API and driver versions are asked
 * for on each call. Two small formatters with different bit layouts turn revisions into text.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace SolvaVex.Core.PcComs
{
    /// <summary>
    /// congatec boards: information through the CGOS library (cgos.dll), updates through
    /// congatec's system utility, whose exit code is 0 on success.
    /// </summary>
    internal class CongatecComs : IPcComs
    {
        private const string UtilityPath = @"C:\ProgramData\ZenbeNia\CGUTLCMD\CGUTLCMD.exe";

        /// <summary>
        /// Eight 16-bit fields in this order. The structure appears twice inside the board
        /// information, so any change to its size shifts every later field there.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct CGOSTIME
        {
            public UInt16 wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
        }

        /// <summary>
        /// Fixed-length ANSI strings: the marshaller reads each as that many bytes and stops at the
        /// first zero. The sizes must match the library's structure exactly.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        private struct CGOSBOARDINFOA
        {
            /// <summary>
            /// The library checks this against the structure size it expects, so initialise sets it
            /// from Marshal.SizeOf before the call.
            /// </summary>
            public UInt32 dwSize;
            public UInt32 dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szReserved;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szBoard;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szBoardSub;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szManufacturer;
            public CGOSTIME stManufacturingDate;
            public CGOSTIME stLastRepairDate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)] public string szSerialNumber;
            public UInt16 wProductRevision;
            public UInt16 wSystemBiosRevision;
            public UInt16 wBiosInterfaceRevision;
            public UInt16 wBiosInterfaceBuildRevision;
            public UInt32 dwClasses;
            public UInt32 dwPrimaryClass;
            public UInt32 dwRepairCounter;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)] public string szPartNumber;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 20)] public string szEAN;
            public UInt32 dwManufacturer;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct CGOSBCINFO
        {
            public UInt32 size;
            public UInt32 type;
            public UInt32 flags;
            public UInt32 flashSize;
            public UInt32 eepromSize;
            public UInt32 ramSize;
            public UInt32 firmwareRevision;
        }

        /// <summary>
        /// The library name has no extension; P/Invoke appends .dll when Windows searches for it.
        /// </summary>
        [DllImport("cgos")]
        private static extern UInt32 CgosLibInitialize();

        [DllImport("cgos")]
        private static extern UInt32 CgosLibGetVersion();

        [DllImport("cgos")]
        private static extern UInt32 CgosLibGetDrvVersion();

        [DllImport("cgos")]
        private static extern UInt32 CgosBoardOpen(UInt32 dwClass, UInt32 dwNum, UInt32 dwFlags, out UInt32 phCgos);

        [DllImport("cgos")]
        private static extern UInt32 CgosBoardGetInfoA(UInt32 hCgos, ref CGOSBOARDINFOA pBoardInfo);

        [DllImport("cgos")]
        private static extern UInt32 CgosCgbcGetInfo(UInt32 hCgos, UInt32 dwType, ref CGOSBCINFO pInfo);

        private bool m_initialised;
        /// <summary>
        /// The handle from CgosBoardOpen, passed to every later board call; it stays zero until
        /// initialise opens a board.
        /// </summary>
        private UInt32 m_board;
        private CGOSBOARDINFOA m_board_info;

        /// <summary>
        /// Succeeds once the library is up, the first board is open and its information read.
        /// </summary>
        public bool initialise()
        {
            m_board_info = new CGOSBOARDINFOA();
            m_board_info.dwSize = (UInt32)Marshal.SizeOf(m_board_info);
            // Each call returns nonzero on success, and && stops at the first failure. So no board
            // is opened without the library, and no information is read without a board.
            m_initialised = CgosLibInitialize() != 0 &&
                            CgosBoardOpen(0, 0, 0, out m_board) != 0 &&
                            CgosBoardGetInfoA(m_board, ref m_board_info) != 0;
            return m_initialised;
        }

        public bool isInitialised()
        {
            return m_initialised;
        }

        public string getBiosVersion()
        {
            return ToDottedVersion(m_board_info.wSystemBiosRevision);
        }

        public string getBoardFirmwareVersion()
        {
            CGOSBCINFO bc_info = new CGOSBCINFO();
            bc_info.size = (UInt32)Marshal.SizeOf(bc_info);
            // Only firmwareRevision is used. On failure the method returns "" rather than a
            // version built from the fresh, zeroed structure.
            return CgosCgbcGetInfo(m_board, 0, ref bc_info) != 0 ? ToDottedVersion(bc_info.firmwareRevision) : "";
        }

        /// <summary>
        /// The product revision holds two characters, e.g. 0x4131 is "A1".
        /// </summary>
        public string getProductRevision()
        {
            // The leading "" makes + concatenate characters; without it the two chars would be
            // added as numbers. For example, 0x4230 gives 'B' then '0', which is "B0".
            return "" + (char)(m_board_info.wProductRevision >> 8) + (char)(m_board_info.wProductRevision & 0xFF);
        }

        public string getPartNumber()
        {
            return m_board_info.szPartNumber;
        }

        public string getSerialNumber()
        {
            return m_board_info.szSerialNumber;
        }

        public string getApiVersion()
        {
            return ToLibraryVersion(CgosLibGetVersion());
        }

        public string getDriverVersion()
        {
            return ToLibraryVersion(CgosLibGetDrvVersion());
        }

        public int startBiosUpdate(string file_path)
        {
            // The path is quoted so that spaces in it stay one argument; the result is the
            // utility's exit code.
            return RunUtility("BFLASH \"" + file_path + "\"");
        }

        public int startBoardFirmwareUpdate(string file_path)
        {
            return RunUtility("BCPROG \"" + file_path + "\"");
        }

        private static int RunUtility(string arguments)
        {
            ProcessStartInfo start_info = new ProcessStartInfo(UtilityPath, arguments);
            // Shell execute is off, so the utility runs directly and CreateNoWindow takes effect.
            // WaitForExit then blocks the calling thread until flashing ends.
            start_info.UseShellExecute = false;
            start_info.CreateNoWindow = true;
            using (Process utility = Process.Start(start_info))
            {
                utility.WaitForExit();
                return utility.ExitCode;
            }
        }

        /// <summary>
        /// A revision's high and low bytes in hex, e.g. 0x0512 as "5.12".
        /// </summary>
        private static string ToDottedVersion(UInt32 revision)
        {
            // Bits above 16 are ignored, and the low byte is padded to two hex digits, so 0x010A
            // gives "1.0A".
            return ((revision >> 8) & 0xFF).ToString("X") + "." + (revision & 0xFF).ToString("X2");
        }

        /// <summary>
        /// Library versions keep major and minor in the high word, e.g. 0x01030000 as "1.3.0".
        /// </summary>
        private static string ToLibraryVersion(UInt32 version)
        {
            // The first two parts are decimal bytes and the third is the low word in decimal, so
            // 0x0201000A gives "2.1.10".
            return (version >> 24) + "." + ((version >> 16) & 0xFF) + "." + (version & 0xFFFF);
        }
    }
}
