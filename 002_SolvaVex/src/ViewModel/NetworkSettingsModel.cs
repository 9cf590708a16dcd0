/*
 * Holds the network panel's addresses in two sets: one as reported and one as edited. It also
 * holds three flags for the panel's progress. Every address setter goes through SetAddress, which
 * turns null into an empty string. When the stored value really changes, SetAddress also announces
 * NetworkSettingsChanged, so a binding on that computed property refreshes whenever either set
 * moves.
 */
namespace SolvaVex.ViewModel
{
    /// <summary>
    /// The network panel's state. The Received values hold what the adapter and the engine
    /// reported and the Current values the editable copy, so any difference between the two is an
    /// unsaved edit. Addresses are never null, since the address entries split them.
    /// </summary>
    public class NetworkSettingsModel : BindableModel
    {
        /// <summary>
        /// All six addresses start empty rather than null, so a fresh model has both sets equal and
        /// NetworkSettingsChanged starts false.
        /// </summary>
        private string current_ip_address = "";
        private string current_subnet_mask = "";
        private string current_engine_ip_address = "";
        private string received_ip_address = "";
        private string received_subnet_mask = "";
        private string received_engine_ip_address = "";
        /// <summary>
        /// These flags have no link to the addresses, and setting one never raises
        /// NetworkSettingsChanged.
        /// </summary>
        private bool processing_network_settings;
        private bool network_settings_applied;
        private bool network_settings_edited;

        public string CurrentIPAddress
        {
            get { return current_ip_address; }
            set { SetAddress(ref current_ip_address, value, "CurrentIPAddress"); }
        }

        public string CurrentSubnetMask
        {
            get { return current_subnet_mask; }
            set { SetAddress(ref current_subnet_mask, value, "CurrentSubnetMask"); }
        }

        public string CurrentEngineIPAddress
        {
            get { return current_engine_ip_address; }
            set { SetAddress(ref current_engine_ip_address, value, "CurrentEngineIPAddress"); }
        }

        public string ReceivedIPAddress
        {
            get { return received_ip_address; }
            set { SetAddress(ref received_ip_address, value, "ReceivedIPAddress"); }
        }

        public string ReceivedSubnetMask
        {
            get { return received_subnet_mask; }
            set { SetAddress(ref received_subnet_mask, value, "ReceivedSubnetMask"); }
        }

        public string ReceivedEngineIPAddress
        {
            get { return received_engine_ip_address; }
            set { SetAddress(ref received_engine_ip_address, value, "ReceivedEngineIPAddress"); }
        }

        public bool ProcessingNetworkSettings
        {
            get { return processing_network_settings; }
            set { SetValue(ref processing_network_settings, value, "ProcessingNetworkSettings"); }
        }

        public bool NetworkSettingsApplied
        {
            get { return network_settings_applied; }
            set { SetValue(ref network_settings_applied, value, "NetworkSettingsApplied"); }
        }

        public bool NetworkSettingsEdited
        {
            get { return network_settings_edited; }
            set { SetValue(ref network_settings_edited, value, "NetworkSettingsEdited"); }
        }

        public bool NetworkSettingsChanged
        {
            get
            {
                return current_ip_address != received_ip_address ||
                       current_subnet_mask != received_subnet_mask ||
                       current_engine_ip_address != received_engine_ip_address;
            }
        }

        /// <summary>
        /// Setting CurrentIPAddress to null while it holds "" stores "" and raises nothing, since
        /// SetValue finds the value unchanged. A real change raises the property's own name first,
        /// then NetworkSettingsChanged.
        /// </summary>
        private void SetAddress(ref string field, string value, string propertyName)
        {
            if (SetValue(ref field, value ?? "", propertyName))
            {
                OnPropertyChanged("NetworkSettingsChanged");
            }
        }
    }
}
