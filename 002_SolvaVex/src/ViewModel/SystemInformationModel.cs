/*
 * Holds the values shown on the system information panel and four busy flags for the long tasks it
 * starts. Each setter hands its field and its own name to SetValue, which stores the value and
 * raises PropertyChanged only when the value differs. Repeated writes of the same reading
 * therefore cause no redraw.
 */
namespace SolvaVex.ViewModel
{
    /// <summary>
    /// What the system information panel shows: the PC, its drives and memory, the board's
    /// versions, and the state of the updates and the Windows activation it starts.
    /// </summary>
    public class SystemInformationModel : BindableModel
    {
        /// <summary>
        /// Text fields start as null, not empty, and nothing here converts null, so a binding sees
        /// null until something assigns a value.
        /// </summary>
        private string pc_name;
        private string quantum_app_version;
        private string system_version;
        private string total_ram;
        private string pc_bios_version;
        private string pc_firmware_version;
        private string pc_api_version;
        private string pc_driver_version;
        private string pc_part_number;
        private string pc_product_revision;
        private string pc_serial_number;
        /// <summary>
        /// Drive sizes are compared with float's own Equals, under which two NaN values are equal.
        /// Writing NaN over 0 notifies, but writing NaN a second time does not.
        /// </summary>
        private float drive_c_total_space;
        private float drive_c_free_space;
        private float drive_d_total_space;
        private float drive_d_free_space;
        /// <summary>
        /// The four flags are independent, and nothing in this class stops two of them from being
        /// true together.
        /// </summary>
        private bool processing_bios_information;
        private bool bios_updating;
        private bool board_firmware_updating;
        private bool activating_windows;

        public string PCName
        {
            get { return pc_name; }
            // The name passed must match the property name exactly, because PropertyChanged
            // carries that string to the bindings. A misspelt name leaves the panel showing the
            // old value while the field changes.
            set { SetValue(ref pc_name, value, "PCName"); }
        }

        public string QuantumAppVersion
        {
            get { return quantum_app_version; }
            set { SetValue(ref quantum_app_version, value, "QuantumAppVersion"); }
        }

        public string SystemVersion
        {
            get { return system_version; }
            set { SetValue(ref system_version, value, "SystemVersion"); }
        }

        public string TotalRAM
        {
            get { return total_ram; }
            // Total memory is held as ready-made text, unlike the drive sizes, so any formatting
            // happens before it is set.
            set { SetValue(ref total_ram, value, "TotalRAM"); }
        }

        public string PcBiosVersion
        {
            get { return pc_bios_version; }
            set { SetValue(ref pc_bios_version, value, "PcBiosVersion"); }
        }

        public string PcFirmwareVersion
        {
            get { return pc_firmware_version; }
            set { SetValue(ref pc_firmware_version, value, "PcFirmwareVersion"); }
        }

        public string PcApiVersion
        {
            get { return pc_api_version; }
            set { SetValue(ref pc_api_version, value, "PcApiVersion"); }
        }

        public string PcDriverVersion
        {
            get { return pc_driver_version; }
            set { SetValue(ref pc_driver_version, value, "PcDriverVersion"); }
        }

        public string PcPartNumber
        {
            get { return pc_part_number; }
            set { SetValue(ref pc_part_number, value, "PcPartNumber"); }
        }

        public string PcProductRevision
        {
            get { return pc_product_revision; }
            set { SetValue(ref pc_product_revision, value, "PcProductRevision"); }
        }

        public string PcSerialNumber
        {
            get { return pc_serial_number; }
            set { SetValue(ref pc_serial_number, value, "PcSerialNumber"); }
        }

        public float DriveCTotalSpace
        {
            get { return drive_c_total_space; }
            // Storing 100 over 100 returns early from SetValue and raises nothing, while storing
            // 100 over 99.5 stores the value and notifies DriveCTotalSpace.
            set { SetValue(ref drive_c_total_space, value, "DriveCTotalSpace"); }
        }

        public float DriveCFreeSpace
        {
            get { return drive_c_free_space; }
            set { SetValue(ref drive_c_free_space, value, "DriveCFreeSpace"); }
        }

        public float DriveDTotalSpace
        {
            get { return drive_d_total_space; }
            set { SetValue(ref drive_d_total_space, value, "DriveDTotalSpace"); }
        }

        public float DriveDFreeSpace
        {
            get { return drive_d_free_space; }
            set { SetValue(ref drive_d_free_space, value, "DriveDFreeSpace"); }
        }

        public bool ProcessingBiosInformation
        {
            get { return processing_bios_information; }
            set { SetValue(ref processing_bios_information, value, "ProcessingBiosInformation"); }
        }

        public bool BiosUpdating
        {
            get { return bios_updating; }
            set { SetValue(ref bios_updating, value, "BiosUpdating"); }
        }

        public bool BoardFirmwareUpdating
        {
            get { return board_firmware_updating; }
            set { SetValue(ref board_firmware_updating, value, "BoardFirmwareUpdating"); }
        }

        public bool ActivatingWindows
        {
            get { return activating_windows; }
            set { SetValue(ref activating_windows, value, "ActivatingWindows"); }
        }
    }
}
