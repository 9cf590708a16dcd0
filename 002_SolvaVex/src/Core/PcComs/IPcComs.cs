namespace SolvaVex.Core.PcComs
{
    /// <summary>
    /// Common interface for all communication methods with the Quantum Platform for
    /// Signageboxes and other Quantum PCs via which MCH can direct updates.
    /// </summary>
    internal interface IPcComs
    {
        /// <summary>
        /// Initialise the API, probing boards, setting up comms.
        /// </summary>
        /// <returns></returns>
        bool initialise();

        /// <summary>
        /// Has the SUSI API been initialised.
        /// </summary>
        /// <returns></returns>
        bool isInitialised();

        /// <summary>
        /// Get the version of BIOS currently running on the device.
        /// </summary>
        /// <returns>A string representing the version of BIOS running. This will
        /// be of the format "5.12" for most boards that follow the CALRALIN standards.
        /// May not work correctly on non-CALRALIN boards (prints execution plane as well).
        /// </returns>
        string getBiosVersion();

        /// <summary>
        /// Get the version of Board FW currently running on the device.
        /// </summary>
        /// <returns></returns>
        string getBoardFirmwareVersion();

        /// <summary>
        /// Get the current Product revision of the PC (ex: V2.0.0)
        /// </summary>
        /// <returns></returns>
        string getProductRevision();

        /// <summary>
        /// Get the part number currently running on the device.
        /// </summary>
        /// <returns></returns>
        string getPartNumber();

        /// <summary>
        /// Get the serial number of the device.
        /// </summary>
        /// <returns></returns>
        string getSerialNumber();

        /// <summary>
        /// Gets the version rev for the communications API.
        /// </summary>
        /// <returns></returns>
        string getApiVersion();

        /// <summary>
        /// Get the version rev for the "agent" this API is communicating with.
        /// On PCs this would be the driver name. On other platforms this might
        /// be "payload" or "application".
        /// </summary>
        /// <returns></returns>
        string getDriverVersion();

        /// <summary>
        /// Start the update procedure for the BIOS on the motherboard.
        /// </summary>
        /// <param name="file_path"></param>
        /// <returns>Returns status of the update process, negative number
        /// represents failure.</returns>
        int startBiosUpdate(string file_path);

        /// <summary>
        /// Start the update procedure for the Board Firmware on the motherboard.
        /// </summary>
        /// <param name="file_path"></param>
        /// <returns>Returns status of the update process, negative number
        /// represents failure.</returns>
        int startBoardFirmwareUpdate(string file_path);
    }
}
