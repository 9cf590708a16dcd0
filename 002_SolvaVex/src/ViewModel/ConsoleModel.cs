/*
 * Holds the display state of the connected console as bindable properties: its colours, names,
 * mode flags, PC manufacturer and executable name. Each setter stores the new value and raises
 * PropertyChanged only when it differs from the old one, so repeated assignments cause no extra UI
 * refreshes. The constructor fills the colours, names and executable name from the ConsoleDefines
 * helpers for ConsoleType.Unknown. Real values reach bound views only when something later assigns
 * them through the same setters.
 */
using System.Windows.Media;
using System.ComponentModel;
using SolvaVex.Common;
using static SolvaVex.Common.ConsoleDefines;

namespace SolvaVex.ViewModel
{
    public class ConsoleModel : INotifyPropertyChanged
    {
        // Interface.
        public event PropertyChangedEventHandler PropertyChanged;
        
        // Member variables.
        private SolvaVexModel solvavex_model;
        private Color console_colour;
        private Color console_colour_semi_transparent;
        private Color console_button_over_colour;
        private Color console_button_focus_colour;
        private string console_display_name;
        private string console_short_name;
        private string console_id_name;
        private bool advanced_mode;
        private bool developer_mode;
        private ConsolePcManufacturerType console_pc_manufacturer;
        private string console_exe_name;

        // Constructor.
        public ConsoleModel(SolvaVexModel solvavex_model)
        {
            this.solvavex_model = solvavex_model;
            // Every derived value starts from the Unknown console type. The constructor does not
            // read solvavex_model, so real values must arrive later through the setters.
            this.ConsoleExeName = GetConsoleExeName(ConsoleType.Unknown);
            // The plain and semi-transparent colours come from the same helper and differ only in
            // its boolean argument.
            this.ConsoleColour = GetConsoleColour(ConsoleType.Unknown, false);
            this.ConsoleColourSemiTransparent = GetConsoleColour(ConsoleType.Unknown, true);
            // The hover and focus button colours also share one helper and differ only in the
            // number passed to it.
            this.ConsoleButtonOverColour = GetConsoleButtonBackgroundColour(ConsoleType.Unknown, 64);
            this.ConsoleButtonFocusColour = GetConsoleButtonBackgroundColour(ConsoleType.Unknown, 128);
            
            this.ConsoleDisplayName = GetConsoleDisplayName(ConsoleType.Unknown);
            this.ConsoleShortName = GetConsoleShortName(ConsoleType.Unknown);
            
            // DeveloperMode already holds false here, so this assignment stores nothing new and
            // raises no change.
            this.DeveloperMode = false;
            this.ConsolePcManufacturer = ConsolePcManufacturerType.Unknown;
        }
        
        // Methods.
        protected void OnPropertyChanged(string propertyName)
        {
            // No handler is attached while the constructor runs, so its assignments fill the
            // fields but notify nobody. With no subscriber the call is skipped instead of
            // throwing.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        // Properties.
        public Color ConsoleColour
        {
            get { return console_colour; }

            set 
            {
                // Color is a struct compared by value, so assigning an equal colour does nothing
                // and raises nothing.
                if (this.console_colour != value)
                {
                    this.console_colour = value;
                    OnPropertyChanged("ConsoleColour");
                }
            }
        }

        public Color ConsoleColourSemiTransparent
        {
            get { return console_colour_semi_transparent; }

            set
            {
                if (this.console_colour_semi_transparent != value)
                {
                    this.console_colour_semi_transparent = value;
                    OnPropertyChanged("ConsoleColourSemiTransparent");
                }
            }
        }

        public Color ConsoleButtonOverColour
        {
            get { return console_button_over_colour; }

            set
            {
                if (this.console_button_over_colour != value)
                {
                    this.console_button_over_colour = value;
                    OnPropertyChanged("ConsoleButtonOverColour");
                }
            }
        }

        public Color ConsoleButtonFocusColour
        {
            get { return console_button_focus_colour; }

            set
            {
                if (this.console_button_focus_colour != value)
                {
                    this.console_button_focus_colour = value;
                    OnPropertyChanged("ConsoleButtonFocusColour");
                }
            }
        }

        public string ConsoleDisplayName
        {
            get { return console_display_name; }

            set 
            {
                // String != compares contents, so an equal string from another source raises no
                // change, while switching between null and an empty string does raise one.
                if (this.console_display_name != value)
                {
                    this.console_display_name = value;
                    OnPropertyChanged("ConsoleDisplayName");
                }
            }
        }

        public string ConsoleShortName
        {
            get { return console_short_name; }

            set 
            {
                if (this.console_short_name != value)
                {
                    this.console_short_name = value;
                    OnPropertyChanged("ConsoleShortName");
                }
            }
        }
        
        /// <summary>
        /// The constructor never assigns this, so it stays null until the first set. That first set
        /// raises a change for any non-null value.
        /// </summary>
        public string ConsoleIDName
        {
            get { return console_id_name; }

            set 
            {
                if (this.console_id_name != value)
                {
                    this.console_id_name = value;
                    OnPropertyChanged("ConsoleIDName");
                }
            }
        }
        
        /// <summary>
        /// The constructor never assigns this, so it starts false.
        /// </summary>
        public bool AdvancedMode
        {
            get { return advanced_mode; }

            set 
            {
                if (this.advanced_mode != value)
                {
                    this.advanced_mode = value;
                    OnPropertyChanged("AdvancedMode");
                }
            }
        }
        
        public bool DeveloperMode
        {
            get { return developer_mode; }

            set 
            {
                if (this.developer_mode != value)
                {
                    this.developer_mode = value;
                    OnPropertyChanged("DeveloperMode");
                }
            }
        }
        
        /// <summary>
        /// Enum values compare by value, so the constructor's assignment of Unknown raises a change
        /// only if the field did not already hold that value.
        /// </summary>
        public ConsolePcManufacturerType ConsolePcManufacturer
        {
            get { return console_pc_manufacturer; }
            set
            {
                if (this.console_pc_manufacturer != value)
                {
                    this.console_pc_manufacturer = value;
                    OnPropertyChanged("ConsolePcManufacturer");
                }
            }
        }
        
        public string ConsoleExeName
        {
            get { return console_exe_name; }

            set
            {
                if (this.console_exe_name != value)
                {
                    this.console_exe_name = value;
                    OnPropertyChanged("ConsoleExeName");
                }
            }
        }
    }
}
