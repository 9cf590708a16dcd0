/*
 * Reads the connected displays through its own DisplayManager and exposes them as two lists for
 * the panel. One list is the arrangement of every connected display. The other gives, for each
 * external display, its selected resolution, position and orientation along with the option lists
 * those selections index into. A read happens when the panel becomes visible, when the content
 * window closes and on ConfigureUpdateCommand, and each read also refreshes the write filter
 * state. Applying sends only the selections to the manager, then either marks success or shows an
 * error box in the console's colours.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using SolvaVex.Model.SystemSettings;

namespace SolvaVex.ViewModel
{
    /// <summary>
    /// The external displays panel: the arrangement of the connected displays, a choice of
    /// resolution, position and orientation for each external one, and the write filter's state,
    /// which the other panels read too.
    /// </summary>
    public class SystemSettingsViewModel : BindableModel
    {
        /// <summary>
        /// One external display's choices and the lists they index into.
        /// </summary>
        public class ExternalDisplay
        {
            /// <summary>
            /// The lists are kept as passed, so the selection's indices make sense only against
            /// these lists, which the manager returned for that display.
            /// </summary>
            public ExternalDisplay(DisplaySelectedSettings selection, List<string> resolutions, List<string> positions, List<string> orientations)
            {
                Selection = selection;
                Resolutions = resolutions;
                Positions = positions;
                Orientations = orientations;
            }

            public DisplaySelectedSettings Selection { get; }
            public List<string> Resolutions { get; }
            public List<string> Positions { get; }
            public List<string> Orientations { get; }
        }

        private SolvaVexModel m_solvavex_model;
        private DisplayManager m_display_manager = new DisplayManager();
        private bool system_locked;
        private bool display_settings_applied;
        private List<ExternalDisplay> external_displays = new List<ExternalDisplay>();
        private List<KeyValuePair<string, Rect>> display_arrangement = new List<KeyValuePair<string, Rect>>();

        public SystemSettingsViewModel(SolvaVexModel solvavex_model)
        {
            m_solvavex_model = solvavex_model;
            // Read here as well as on each display read, so the value is set before the panel is
            // first shown.
            SystemLocked = Scripts.IsUWFCurrentlyEnabled();
            // Both commands ignore their parameter.
            ConfigureUpdateCommand = new DeveloperCommand(param => ReadDisplaySettings());
            ApplyDisplaySettingsCommand = new DeveloperCommand(param => ApplyDisplaySettings());
        }

        public ICommand ConfigureUpdateCommand { get; }
        public ICommand ApplyDisplaySettingsCommand { get; }

        /// <summary>
        /// Nothing is done on a press on the panel, so this stays null.
        /// </summary>
        public ICommand MouseDownCommand { get; }

        /// <summary>
        /// Whether the write filter protects the system now.
        /// </summary>
        public bool SystemLocked
        {
            get { return system_locked; }
            set { SetValue(ref system_locked, value, "SystemLocked"); }
        }

        public bool DisplaySettingsApplied
        {
            get { return display_settings_applied; }
            set { SetValue(ref display_settings_applied, value, "DisplaySettingsApplied"); }
        }

        public List<ExternalDisplay> ExternalDisplays
        {
            get { return external_displays; }
            set { SetValue(ref external_displays, value, "ExternalDisplays"); }
        }

        /// <summary>
        /// Each connected display's label ("Master", "External 1", …) with its bounds.
        /// </summary>
        public List<KeyValuePair<string, Rect>> DisplayArrangement
        {
            get { return display_arrangement; }
            set { SetValue(ref display_arrangement, value, "DisplayArrangement"); }
        }

        public void OnVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible triggers a read; hiding the panel leaves the lists as they
            // are.
            if ((bool)e.NewValue)
            {
                ReadDisplaySettings();
            }
        }

        public void NotifyAppRestart(App.QuantumExitCodes exit_code)
        {
            // Ends the whole application with the given code; no display choice is applied first.
            Application.Current.Shutdown((int)exit_code);
        }

        /// <summary>
        /// Reads the displays again, so choices that were not applied are not shown next time.
        /// </summary>
        public void OnContentWindowClosed(object sender, EventArgs e)
        {
            ReadDisplaySettings();
        }

        private void ReadDisplaySettings()
        {
            // Runs before the queries below, so they all ask a manager that this same call has
            // just refreshed.
            m_display_manager.UpdateDisplaySettings();
            SystemLocked = Scripts.IsUWFCurrentlyEnabled();

            // Builds a new list on every read, and a new List never equals the old one by
            // reference. SetValue therefore always raises ExternalDisplays and the panel rebuilds
            // its entries. Each display's selected indices start at the manager's current values.
            ExternalDisplays = m_display_manager.GetExternalDisplays().Select(name => new ExternalDisplay(
                new DisplaySelectedSettings(name)
                {
                    SelectedResolution = m_display_manager.GetCurrentResolutionIndex(name),
                    SelectedPosition = m_display_manager.GetCurrentPositionIndex(name),
                    SelectedOrientation = m_display_manager.GetCurrentOrientationIndex(name)
                },
                m_display_manager.GetResolutions(name), m_display_manager.GetPositions(), m_display_manager.GetOrientations())).ToList();

            // Each entry pairs the label from the pair's value with the rectangle looked up by the
            // pair's key, in the manager's order.
            DisplayArrangement = m_display_manager.GetConnectedDisplayNamesAndTypes()
                .Select(display => new KeyValuePair<string, Rect>(display.Value, m_display_manager.GetDisplayRect(display.Key))).ToList();
        }

        private void ApplyDisplaySettings()
        {
            // Only the Selection objects go to the manager, and success is judged solely by the
            // NoError code.
            if (m_display_manager.ApplySettings(ExternalDisplays.Select(display => display.Selection).ToList()) == DisplayManager.ErrorCode.NoError)
            {
                DisplaySettingsApplied = true;
            }
            else
            {
                // The colours come from the console model, which SolvaVexModel fills before
                // building this view model. On failure DisplaySettingsApplied keeps its previous
                // value.
                CustomMessageBox.Show("System Settings", "Failed to apply display settings.",
                    new CustomMessageBox.ButtonColour(m_solvavex_model.ConsoleModel.ConsoleColour,
                        m_solvavex_model.ConsoleModel.ConsoleButtonOverColour,
                        m_solvavex_model.ConsoleModel.ConsoleButtonFocusColour),
                    CustomMessageBox.MessageBoxType.Ok);
            }
        }
    }
}
