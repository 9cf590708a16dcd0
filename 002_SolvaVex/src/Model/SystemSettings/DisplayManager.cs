/*
 * Keeps a per-adapter snapshot of the display state for a settings view and writes back a chosen
 * layout. UpdateDisplaySettings rebuilds m_information_list from DisplayHelperFunctions, keyed by
 * adapter name, and must run before the getters, which return 0 or an empty list for names missing
 * from it. ApplySettings combines the snapshot with the user's DisplaySelectedSettings into target
 * positions and sizes through GetSettingsToApply. It then switches to the internal-only topology,
 * sets every monitor path in UID order, and finally turns off external screens marked
 * Disconnected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace SolvaVex.Model.SystemSettings
{
    internal class DisplayManager
    {
        /// <summary>
        /// Snapshot of one adapter; the index fields point into m_resolutions, DisplayOrientations
        /// and the list from GetPositions.
        /// </summary>
        private struct Information
        {
            public string m_device_path;
            public List<DisplayResolution> m_resolutions;
            public int m_current_resolution_index;
            public int m_preferred_resolution_index;
            public List<string> m_orientations;
            public int m_current_orientation_index;
            public int m_current_position_x;
            public int m_current_position_y;
            /// <summary>
            /// 0 for Overview and 1 for Left; set by UpdateRelativePositions and left at 0 when
            /// there are no external screens or more than two.
            /// </summary>
            public int m_current_position_index;
            public ScreenId m_display_type;
        }

        /// <summary>
        /// Target state for one adapter, built by GetSettingsToApply and used by ApplySettings;
        /// width and height are on-screen sizes, already swapped for external screens rotated 90 or
        /// 270 degrees.
        /// </summary>
        private struct Settings
        {
            public string name;
            public string device_path;
            public int x;
            public int y;
            public int width;
            public int height;
            public DisplayOrientation orientation;
            public DisplayPosition position;
            public ScreenId type;
        }

        /// <summary>
        /// Integer values match SelectedPosition and the order of GetPositions: 0 is Overview and 1
        /// is Left.
        /// </summary>
        private enum DisplayPosition
        {
            Overview,
            Left,
        };

        public enum ErrorCode
        {
            NoError = 0,
            ResetRequired,
            UnknownError
        }

        /// <summary>
        /// One shared list that GetOrientations returns by reference; entries are picked by the
        /// integer value of a DisplayOrientation.
        /// </summary>
        private static List<string> DisplayOrientations = new List<string>{ "Landscape", "Portrait", "Landscape (inverted)", "Portrait (inverted)", "Disconnected" };

        /// <summary>
        /// Keyed by adapter name from RefreshCurrentSettings, and cleared and refilled on every
        /// UpdateDisplaySettings.
        /// </summary>
        private Dictionary<string, Information> m_information_list = new Dictionary<string, Information>();

        public DisplayManager()
        {

        }

        /// <summary>
        /// For each adapter that has a monitor, reads the current mode, the supported sizes and the
        /// screen type, and finds where the current and preferred sizes sit in that list. It then
        /// sets the position indices from the external screens' coordinates.
        /// </summary>
        public void UpdateDisplaySettings()
        {
            // start clean;
            m_information_list.Clear();

            var target_ids = DisplayHelperFunctions.RefreshCurrentSettings();

            foreach (string display_name in target_ids.Keys.ToList())
            {
                Information info = new Information();

                DisplayHelperFunctions.TargetId display_target_id = target_ids[display_name];

                int width = 0;
                int height = 0;
                int x = 0;
                int y = 0;

                DisplayOrientation display_configuration = DisplayOrientation.DisplayDisconnected;
                DisplayHelperFunctions.GetCurrentDisplaySettings(display_name, ref width, ref height, ref display_configuration, ref x, ref y);

                info.m_device_path = display_target_id.device_path;

                info.m_orientations = DisplayOrientations;
                // The DisplayOrientation value is stored as an index; a mode that cannot be read
                // gives DisplayDisconnected.
                info.m_current_orientation_index = (int)display_configuration;

                info.m_resolutions = DisplayHelperFunctions.GetSupportedDisplayResolutions(display_name);
                info.m_display_type = DisplayHelperFunctions.GetScreenType(display_target_id);

                info.m_current_position_x = x;
                info.m_current_position_y = y;

                // Returns the position of a size in m_resolutions, or 0 when the size is absent.
                // With the list 1920x1080, 1280x720, 1024x768, a current size of 1024x768 gives 2.
                // A 0 by 0 preferred size from a failed query gives 0, since the list holds
                // nothing under 800 by 600.
                var FindResolution = new Func<int, int, int>((res_width, res_height) =>
                {
                    int idx = 0;
                    bool found = false;

                    foreach (DisplayResolution curr_res in info.m_resolutions)
                    {
                        if (curr_res.width == res_width && curr_res.height == res_height)
                        {
                            found = true;
                            break;
                        }

                        idx++;
                    }

                    if (!found)
                    {
                        idx = 0;
                    }

                    return idx;
                });

                info.m_current_resolution_index = FindResolution(width, height);

                info.m_preferred_resolution_index = FindResolution(display_target_id.preferred_width, display_target_id.preferred_height);
                info.m_current_position_index = 0;

                // Keys come from a dictionary and the list was just cleared, so Add meets no
                // duplicate here.
                m_information_list.Add(display_name, info);
            }

            UpdateRelativePositions();
        }

        /// <summary>
        /// Returns NoError only if every display change succeeds. An empty collated list, a failed
        /// topology switch, fewer adapter names than device paths, or any failed change gives
        /// UnknownError. Once the topology switch has run, a later failure leaves the displays in
        /// whatever state had been reached.
        /// </summary>
        public ErrorCode ApplySettings(List<DisplaySelectedSettings> selected_settings)
        {
            ErrorCode error_code = ErrorCode.UnknownError;

            try
            {
                List<Settings> collated_settings = GetSettingsToApply(selected_settings);

                if (collated_settings.Count > 0 && DisplayHelperFunctions.DisableDisplaysExceptInternal())
                {
                    List<string> disabled_displays = new List<string>();
                    error_code = ErrorCode.NoError;

                    List<string> display_names = DisplayHelperFunctions.GetDisplayNames();
                    List<string> valid_device_paths = DisplayHelperFunctions.GetOrderedDisplayDevicePaths();

                    // i pairs the n-th sorted device path with the n-th adapter name from
                    // GetDisplayNames, so the result relies on the two lists lining up by
                    // position.
                    int i = 0;

                    if(display_names.Count < valid_device_paths.Count)
                    {
                        throw new Exception();
                    }

                    foreach (string device_path in valid_device_paths)
                    {
                        // Find returns a default Settings when no entry has this path, and its
                        // null name is caught just below.
                        Settings setting = collated_settings.Find(s =>
                        {
                            return s.device_path == device_path;
                        });

                        // A monitor with no collated entry, such as an external screen the user
                        // left unset, is written as a disconnected External screen at 800 by 600
                        // and is then turned off in the second pass.
                        if(string.IsNullOrEmpty(setting.name))
                        {
                            setting = new Settings();
                            setting.orientation = DisplayOrientation.DisplayDisconnected;
                            setting.x = 0;
                            setting.y = 0;
                            setting.width = 800;
                            setting.height = 600;
                            setting.type = ScreenId.External;
                        }

                        // The name in the collated entry is replaced by the adapter name at the
                        // same index.
                        setting.name = display_names[i];

                        bool is_main_screen = setting.type == ScreenId.Master;

                        // Disconnected external screens first get their mode staged like the
                        // others, and the loop after this one then sets them to 0 by 0.
                        if (setting.type == ScreenId.External && setting.orientation == DisplayOrientation.DisplayDisconnected)
                        {
                            disabled_displays.Add(setting.name);
                        }

                        if (!DisplayHelperFunctions.ChangeDisplayPositionAndResolution(setting.name, setting.type, setting.orientation,
                            setting.x, setting.y, setting.width, setting.height, is_main_screen))
                        {
                            throw new Exception();
                        }

                        i++;
                    }

                    foreach (string disp in disabled_displays)
                    {
                        if (!DisplayHelperFunctions.ChangeDisplayPositionAndResolution(disp, 
                            ScreenId.External, DisplayOrientation.DisplayDisconnected, 0, 0, 0, 0, false))
                        {
                            throw new Exception();
                        }
                    }
                }
            }
            catch(Exception)
            {
                error_code = ErrorCode.UnknownError;
            }

            return error_code;
        }

        /// <summary>
        /// Derives Overview or Left for the external screens from their current coordinates;
        /// Master, Left and Right screens keep index 0.
        /// </summary>
        private void UpdateRelativePositions()
        {
            List<string> external_screens = new List<string>();

            foreach (KeyValuePair<string, Information> kvp in m_information_list)
            {
                if (kvp.Value.m_display_type == ScreenId.External)
                {
                    external_screens.Add(kvp.Key);
                }
            }

            if (external_screens.Count == 1)
            {
                var info = m_information_list[external_screens[0]];

                if (info.m_current_position_y <= 0 && info.m_current_position_x >= 0)
                {
                    // above or to the right of the master
                    info.m_current_position_index = 0;
                }
                else
                {
                    // to the left or below the master
                    info.m_current_position_index = 1;
                }

                // Information is a struct, so the changed copy must be written back or the update
                // is lost; the same holds for both copies in the two-screen case.
                m_information_list[external_screens[0]] = info;
            }
            else if (external_screens.Count == 2)
            {
                Information info_0 = m_information_list[external_screens[0]];
                Information info_1 = m_information_list[external_screens[1]];

                int x_0_coord = info_0.m_current_position_x;
                int y_0_coord = info_0.m_current_position_y;
                int x_1_coord = info_1.m_current_position_x;
                int y_1_coord = info_1.m_current_position_y;

                // Example: info_0 at (-1920, 0) and info_1 at (0, -1080) give x0 < x1 and y0 >=
                // y1, so info_0 becomes Left and info_1 Overview. Equal x values fall to the else
                // branch.
                if (x_0_coord < x_1_coord && y_0_coord >= y_1_coord)
                {
                    // info_0 will be the left screen
                    info_0.m_current_position_index = 1;
                    info_1.m_current_position_index = 0;
                }
                else
                {
                    // info_1 will be the left screen
                    info_0.m_current_position_index = 0;
                    info_1.m_current_position_index = 1;
                }

                m_information_list[external_screens[0]] = info_0;
                m_information_list[external_screens[1]] = info_1;
            }
        }

        public List<string> GetExternalDisplays()
        {
            List<string> displays = new List<string>();

            foreach (KeyValuePair<string, Information> kvp in m_information_list)
            {
                if(kvp.Value.m_display_type == ScreenId.External)
                {
                    displays.Add(kvp.Key);
                }
            }

            return displays;
        }

        public List<string> GetResolutions(string display_name)
        {
            List<string> resolutions = new List<string>();

            if (m_information_list.ContainsKey(display_name))
            {
                resolutions = m_information_list[display_name].m_resolutions.Select(s => s.ResolutionString).ToList();
            }

            return resolutions;
        }

        public int GetPreferredResolutionIndex(string display_name)
        {
            int preferred_index = 0;

            if (m_information_list.ContainsKey(display_name))
            {
                preferred_index = m_information_list[display_name].m_preferred_resolution_index;
            }

            return preferred_index;
        }

        public int GetCurrentResolutionIndex(string display_name)
        {
            int index = 0;
            
            if(GetResolutions(display_name).Count > 0 && m_information_list.ContainsKey(display_name))
            {
                index = m_information_list[display_name].m_current_resolution_index;
            }

            return index;
        }

        public List<string> GetOrientations()
        {
            return DisplayOrientations;
        }

        public int GetCurrentOrientationIndex(string display_name)
        {
            int index = 0;

            if (m_information_list.ContainsKey(display_name))
            {
                index = m_information_list[display_name].m_current_orientation_index;
            }

            return index;
        }

        public List<string> GetPositions()
        {
            List<string> positions = new List<string>();

            // Position choices exist only when the snapshot holds at least one External screen.
            if (GetExternalDisplays().Count > 0)
            {
                positions.Add("Overview Screen");
                positions.Add("Left Screen");
            }

            return positions;
        }

        public int GetCurrentPositionIndex(string display_name)
        {
            int index = 0;

            if (m_information_list.ContainsKey(display_name))
            {
                index = m_information_list[display_name].m_current_position_index;
            }

            return index;
        }

        /// <summary>
        /// Main, left and right screens get their preferred size at fixed offsets: left at x =
        /// -width, right at x = main width. An external screen with no user entry is left out,
        /// which makes ApplySettings turn it off. Any exception, such as an empty resolution list
        /// or an index out of its range, returns an empty list, so ApplySettings touches no screen.
        /// </summary>
        private List<Settings> GetSettingsToApply(List<DisplaySelectedSettings> selected_settings)
        {
            List<Settings> collated_settings = new List<Settings>();

            try
            {
                int master_width = 0;
                int left_width = 0;

                foreach (KeyValuePair<string, Information> kvp in m_information_list)
                {
                    if (kvp.Value.m_display_type == ScreenId.Master)
                    {
                        // An empty resolution list throws here, and the catch then returns an
                        // empty list.
                        master_width = kvp.Value.m_resolutions[kvp.Value.m_preferred_resolution_index].width;
                    }
                    else if (kvp.Value.m_display_type == ScreenId.Left)
                    {
                        left_width = kvp.Value.m_resolutions[kvp.Value.m_preferred_resolution_index].width;
                    }
                }

                foreach (KeyValuePair<string, Information> info in m_information_list)
                {
                    Settings settings = new Settings();
                    settings.name = info.Key;
                    settings.device_path = info.Value.m_device_path;
                    settings.type = info.Value.m_display_type;

                    DisplayResolution res = info.Value.m_resolutions[info.Value.m_preferred_resolution_index];

                    if (settings.type == ScreenId.External)
                    {
                        var user_setting = selected_settings.Find(s =>
                        {
                            return s.DisplayName == info.Key;
                        });

                        if (user_setting == null || string.IsNullOrEmpty(user_setting.DisplayName))
                        {
                            continue;
                        }

                        res = info.Value.m_resolutions[user_setting.SelectedResolution];
                        // The user's indices are cast straight to DisplayOrientation and
                        // DisplayPosition.
                        settings.orientation = (DisplayOrientation)user_setting.SelectedOrientation;
                        settings.position = (DisplayPosition)user_setting.SelectedPosition;
                    }

                    settings.width = res.width;
                    settings.height = res.height;

                    int x = 0;
                    int y = 0;

                    if(settings.type == ScreenId.Left)
                    {
                        x = -settings.width;
                    }
                    else if(settings.type == ScreenId.Right)
                    {
                        x = master_width;
                    }
                    else if(settings.type == ScreenId.External)
                    {
                        // flip width and height around if the display is flipped
                        if (settings.orientation == DisplayOrientation.Display90 || settings.orientation == DisplayOrientation.Display270)
                        {
                            int width = settings.width;
                            int height = settings.height;
                            settings.width = height;
                            settings.height = width;
                        }

                        // Example: a master preferred width of 1920 and a left preferred width of
                        // 1280. An external screen at 1920x1080 rotated 90 becomes 1080 by 1920
                        // and, as Overview, sits at (0, -1920). Unrotated and set to Left, it sits
                        // at (-3200, 0), just past the left screen.
                        if (settings.position == DisplayPosition.Overview)
                        {
                            y = -settings.height;
                        }
                        else if(settings.position == DisplayPosition.Left)
                        {
                            x = -(settings.width + left_width);
                        }
                    }

                    settings.x = x;
                    settings.y = y;

                    collated_settings.Add(settings);
                }
            }
            catch(Exception)
            {
                collated_settings.Clear();
            }

            return collated_settings;
        }

        /// <summary>
        /// Maps adapter names to labels built from ScreenId names, such as Master or External 1.
        /// </summary>
        public Dictionary<string, string> GetConnectedDisplayNamesAndTypes()
        {
            Dictionary<string, string> names_and_labels = new Dictionary<string, string>();

            int index = 0;

            foreach(KeyValuePair<string, Information> kvp in m_information_list)
            {
                // Disconnected displays get no label. External labels are numbered 1, 2, … in
                // dictionary order.
                if (kvp.Value.m_current_orientation_index != (int)DisplayOrientation.DisplayDisconnected)
                {
                    string result = kvp.Value.m_display_type.ToString();

                    if (kvp.Value.m_display_type == ScreenId.External)
                    {
                        index++;
                        result += " " + index.ToString();
                    }

                    names_and_labels.Add(kvp.Key, result);
                }
            }

            return names_and_labels;
        }

        /// <summary>
        /// Desktop rectangle of one adapter from the snapshot, made of its current position and
        /// current size. The size is swapped for any orientation other than DisplayNormal or
        /// Display180, Disconnected included. An unknown name or a failed lookup gives an all-zero
        /// rectangle.
        /// </summary>
        public Rect GetDisplayRect(string display_name)
        {
            Rect rect = new Rect(0,0,0,0);

            try
            {
                if (m_information_list.ContainsKey(display_name))
                {
                    DisplayResolution res = m_information_list[display_name].m_resolutions[m_information_list[display_name].m_current_resolution_index];

                    rect.X = m_information_list[display_name].m_current_position_x;
                    rect.Y = m_information_list[display_name].m_current_position_y;

                    DisplayOrientation ori = (DisplayOrientation)m_information_list[display_name].m_current_orientation_index;

                    if (ori == DisplayOrientation.DisplayNormal || ori == DisplayOrientation.Display180)
                    {
                        rect.Width = res.width;
                        rect.Height = res.height;
                    }
                    else
                    {
                        rect.Width = res.height;
                        rect.Height = res.width;
                    }
                }
            }
            catch(Exception)
            {

            }

            return rect;
        }
    }
}
