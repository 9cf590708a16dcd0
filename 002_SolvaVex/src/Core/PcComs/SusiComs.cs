/*
 * Implements IPcComs by reading board values through the SUSI 4 library. Strings come through
 * SusiBoardGetStringA and packed numbers through SusiBoardGetValue, and any failing status turns
 * the result into "". initialise must succeed first, and since nothing is cached, each getter
 * queries the library again.
 */
using System;
using System.Text;
using Susi4.APIs;

namespace SolvaVex.Core.PcComs
{
    /// <summary>
    /// Advantech boards, read through the SUSI 4 library. SUSI has no flashing call, so updates are
    /// reported as unsupported.
    /// </summary>
    internal class SusiComs : IPcComs
    {
        private bool m_initialised;

        public bool initialise()
        {
            UInt32 status = SusiLib.SusiLibInitialize();
            // A library that is already initialised also counts as success, so a second call to
            // initialise does not report a failure.
            m_initialised = status == SusiStatus.SUSI_STATUS_SUCCESS || status == SusiStatus.SUSI_STATUS_INITIALIZED;
            return m_initialised;
        }

        public bool isInitialised()
        {
            return m_initialised;
        }

        public string getBiosVersion()
        {
            return ReadString(SusiLib.SUSI_ID_BOARD_BIOS_REVISION_STR);
        }

        public string getBoardFirmwareVersion()
        {
            return ReadVersion(SusiLib.SUSI_ID_BOARD_FIRMWARE_VERSION_VAL);
        }

        public string getProductRevision()
        {
            return ReadString(SusiLib.SUSI_ID_BOARD_REVISION_STR);
        }

        public string getPartNumber()
        {
            return ReadString(SusiLib.SUSI_ID_BOARD_NAME_STR);
        }

        public string getSerialNumber()
        {
            return ReadString(SusiLib.SUSI_ID_BOARD_SERIAL_STR);
        }

        public string getApiVersion()
        {
            return ReadVersion(SusiLib.SUSI_ID_BOARD_LIB_VERSION_VAL);
        }

        public string getDriverVersion()
        {
            return ReadVersion(SusiLib.SUSI_ID_BOARD_DRIVER_VERSION_VAL);
        }

        public int startBiosUpdate(string file_path)
        {
            // unchecked lets the unsigned status wrap into a negative int when it is above
            // Int32.MaxValue, instead of failing to convert.
            return unchecked((int)SusiStatus.SUSI_STATUS_UNSUPPORTED);
        }

        public int startBoardFirmwareUpdate(string file_path)
        {
            return unchecked((int)SusiStatus.SUSI_STATUS_UNSUPPORTED);
        }

        private static string ReadString(UInt32 id)
        {
            StringBuilder buffer = new StringBuilder(256);
            // The buffer's capacity goes in as the length the library may fill, so 256 characters
            // bounds each string read.
            UInt32 length = (UInt32)buffer.Capacity;
            if (SusiLib.SusiBoardGetStringA(id, buffer, ref length) != SusiStatus.SUSI_STATUS_SUCCESS)
            {
                return "";
            }

            return buffer.ToString();
        }

        /// <summary>
        /// Shows a packed version as major.minor.build, e.g. 0x04010123 as "4.1.291".
        /// </summary>
        private static string ReadVersion(UInt32 id)
        {
            UInt32 value = 0;
            if (SusiLib.SusiBoardGetValue(id, ref value) != SusiStatus.SUSI_STATUS_SUCCESS)
            {
                return "";
            }

            // The result is the top byte, the next byte, then the low word, all in decimal, so
            // 0x03000010 gives "3.0.16".
            return (value >> 24) + "." + ((value >> 16) & 0xFF) + "." + (value & 0xFFFF);
        }
    }
}
