/*
 * Reads and changes the Windows display setup through the WinApiDisplayFunctions wrappers.
 * RefreshCurrentSettings pairs each adapter name from GetDisplayNames with the monitor on a path
 * that starts at that adapter. It gathers the monitor's device path, output technology, friendly
 * name and preferred size, and GetScreenType turns these into a ScreenId.
 * GetCurrentDisplaySettings and GetSupportedDisplayResolutions read the current and available
 * modes of one adapter name, with sizes swapped for 90 and 270 degree rotation. To apply a layout,
 * DisableDisplaysExceptInternal switches to the internal topology first, then each
 * ChangeDisplayPositionAndResolution call stores one mode in the registry and applies all stored
 * changes together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SolvaVex.Model.SystemSettings
{
    /// <summary>
    /// Stateless group of static helpers; its callers work with adapter names as returned by
    /// GetDisplayNames, which also key the map built by RefreshCurrentSettings.
    /// </summary>
    internal class DisplayHelperFunctions
    {
        /// <summary>
        /// Output technology that GetScreenType treats as an attached external screen; a target
        /// with any other technology is classed as Master.
        /// </summary>
        private static readonly WinApiDisplayFunctions.DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY ExternalDisplayType = WinApiDisplayFunctions.DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY.DISPLAYCONFIG_OUTPUT_TECHNOLOGY_DISPLAYPORT_EXTERNAL;

        /// <summary>
        /// Friendly monitor names, compared exactly, case and spacing included, with
        /// TargetId.monitor_name to pick Left and Right among the external screens.
        /// </summary>
        private static readonly string LeftScreenName = "ZenbeNia LCD L";
        private static readonly string RightScreenName = "ZenbeNia LCD R";

        /// <summary>
        /// Facts about the monitor on one display path, as gathered by RefreshCurrentSettings;
        /// preferred_width and preferred_height stay 0 when the preferred-mode query fails.
        /// </summary>
        public struct TargetId
        {
            public string monitor_name;
            public string device_path;
            public WinApiDisplayFunctions.DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY type;
            public Int32 preferred_width;
            public Int32 preferred_height;

            public TargetId(string name, string path, WinApiDisplayFunctions.DISPLAYCONFIG_VIDEO_OUTPUT_TECHNOLOGY new_type,
                Int32 width, Int32 height)
            {
                monitor_name = name;
                device_path = path;
                type = new_type;
                preferred_width = width;
                preferred_height = height;
            }
        }

        /// <summary>
        /// Maps each adapter name to the monitor driven from it. For every name it scans all paths
        /// from QueryDisplayConfig with QDC_ALL_PATHS, matches the path's source GDI name, then
        /// asks for the target's name and its preferred mode. Names with no matching path are
        /// absent from the map, and any exception empties the whole result rather than returning
        /// part of it.
        /// </summary>
        public static Dictionary<string, TargetId> RefreshCurrentSettings()
        {
            Dictionary<string, TargetId> target_ids = new Dictionary<string, TargetId>();

            List<string> display_names = GetDisplayNames();

            try
            {
                UInt32 path_count = 0;
                UInt32 mode_count = 0;

                // The first call only sizes the buffers; if this call or the query below fails,
                // the method returns an empty map without throwing.
                if (WinApiDisplayFunctions.GetDisplayConfigBufferSizes(WinApiDisplayFunctions.QDC_ALL_PATHS, ref path_count, ref mode_count) == WinApiDisplayFunctions.ERROR_SUCCESS)
                {
                    WinApiDisplayFunctions.DISPLAYCONFIG_PATH_INFO[] paths = new WinApiDisplayFunctions.DISPLAYCONFIG_PATH_INFO[path_count];
                    WinApiDisplayFunctions.DISPLAYCONFIG_MODE_INFO[] modes = new WinApiDisplayFunctions.DISPLAYCONFIG_MODE_INFO[mode_count];

                    // Both arrays are filled in place; only paths are read below, and modes are
                    // not used further.
                    if (WinApiDisplayFunctions.QueryDisplayConfig(WinApiDisplayFunctions.QDC_ALL_PATHS, ref path_count, paths, ref mode_count, modes, IntPtr.Zero) == WinApiDisplayFunctions.ERROR_SUCCESS)
                    {
                        foreach (string name in display_names)
                        {
                            foreach (WinApiDisplayFunctions.DISPLAYCONFIG_PATH_INFO path in paths)
                            {
                                WinApiDisplayFunctions.DISPLAYCONFIG_PATH_INFO t_path = path;

                                var name_info = new WinApiDisplayFunctions.DISPLAYCONFIG_SOURCE_DEVICE_NAME()
                                {
                                    header = new WinApiDisplayFunctions.DISPLAYCONFIG_DEVICE_INFO_HEADER
                                    {
                                        adapterId = t_path.sourceInfo.adapterId,
                                        id = t_path.sourceInfo.id,
                                        type = WinApiDisplayFunctions.DISPLAYCONFIG_DEVICE_INFO_GET_SOURCE_NAME,
                                        size = (UInt32)System.Runtime.InteropServices.Marshal.SizeOf<WinApiDisplayFunctions.DISPLAYCONFIG_SOURCE_DEVICE_NAME>()
                                    }
                                };

                                // Source-name query: viewGdiDeviceName is the adapter name this
                                // path starts from, the same kind of string that GetDisplayNames
                                // returns.
                                if (WinApiDisplayFunctions.DisplayConfigGetDeviceInfo(ref name_info) == WinApiDisplayFunctions.ERROR_SUCCESS)
                                {
                                    if (!string.IsNullOrEmpty(name_info.viewGdiDeviceName) && name_info.viewGdiDeviceName == name)
                                    {
                                        // Only paths whose source is this adapter reach here; the
                                        // target query yields the monitor's device path, friendly
                                        // name and output technology.
                                        WinApiDisplayFunctions.DISPLAYCONFIG_TARGET_DEVICE_NAME device_name =
                                            new WinApiDisplayFunctions.DISPLAYCONFIG_TARGET_DEVICE_NAME()
                                            {
                                                header = new WinApiDisplayFunctions.DISPLAYCONFIG_DEVICE_INFO_HEADER
                                                {
                                                    adapterId = t_path.targetInfo.adapterId,
                                                    id = t_path.targetInfo.id,
                                                    type = WinApiDisplayFunctions.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_NAME,
                                                    size = (UInt32)System.Runtime.InteropServices.Marshal.SizeOf<WinApiDisplayFunctions.DISPLAYCONFIG_TARGET_DEVICE_NAME>()
                                                }
                                            };

                                        if (WinApiDisplayFunctions.DisplayConfigGetDeviceInfo(ref device_name) == WinApiDisplayFunctions.ERROR_SUCCESS)
                                        {
                                            string device_path = device_name.monitorDevicePath;

                                            if (!string.IsNullOrEmpty(device_path))
                                            {
                                                // A monitor already stored under another adapter
                                                // name is skipped, so a device path appears at most
                                                // once in the map and the scan moves on to the next
                                                // path for this name.
                                                bool found_dp = false;

                                                foreach (KeyValuePair<string, TargetId> id in target_ids)
                                                {
                                                    if (id.Value.device_path == device_path)
                                                    {
                                                        found_dp = true;
                                                        break;
                                                    }
                                                }

                                                if (!found_dp)
                                                {
                                                    // display preferred resolution
                                                    Int32 preferred_width = 0;
                                                    Int32 preferred_height = 0;
                                                    var preferredResolution =
                                                        new WinApiDisplayFunctions.DISPLAYCONFIG_TARGET_PREFERRED_MODE()
                                                        {
                                                            header = new WinApiDisplayFunctions.DISPLAYCONFIG_DEVICE_INFO_HEADER
                                                            {
                                                                adapterId = t_path.targetInfo.adapterId,
                                                                id = t_path.targetInfo.id,
                                                                type = WinApiDisplayFunctions.DISPLAYCONFIG_DEVICE_INFO_GET_TARGET_PREFERRED_MODE,
                                                                size = (UInt32)System.Runtime.InteropServices.Marshal.SizeOf<WinApiDisplayFunctions.DISPLAYCONFIG_TARGET_PREFERRED_MODE>()
                                                            }
                                                        };

                                                    // If this query fails, the size stays 0 by 0.
                                                    if (WinApiDisplayFunctions.DisplayConfigGetDeviceInfo(ref preferredResolution.header) == WinApiDisplayFunctions.ERROR_SUCCESS)
                                                    {
                                                        preferred_width = (Int32)preferredResolution.width;
                                                        preferred_height = (Int32)preferredResolution.height;
                                                    }

                                                    // The break ends the path scan for this name once
                                                    // one monitor has been stored under it.
                                                    target_ids[name] = new TargetId(device_name.monitorFriendlyDeviceName, 
                                                        device_path, device_name.outputTechnology, preferred_width, preferred_height);
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                target_ids.Clear();
            }

            return target_ids;
        }

        /// <summary>
        /// Walks adapters by index from 0 until EnumDisplayDevices fails. It keeps an adapter's
        /// name only if a second call finds a monitor at index 0 under it. For example, with three
        /// adapters where only the first and third have a monitor, the result has two names in
        /// adapter order. An exception empties the list.
        /// </summary>
        public static List<string> GetDisplayNames()
        {
            List<string> names = new List<string>();

            try
            {
                UInt32 device_num = 0;
                Boolean ret = true;

                do
                {
                    WinApiDisplayFunctions.DISPLAY_DEVICE disp_dev = new WinApiDisplayFunctions.DISPLAY_DEVICE();
                    disp_dev.cb = System.Runtime.InteropServices.Marshal.SizeOf(disp_dev);
                    ret = WinApiDisplayFunctions.EnumDisplayDevices(null,
                                                       device_num, ref disp_dev, WinApiDisplayFunctions.EDD_GET_DEVICE_INTERFACE_NAME);

                    if (ret)
                    {
                        // Saved before the nested call, which writes the monitor's data into the
                        // same disp_dev and so replaces DeviceName.
                        string main_device_name = disp_dev.DeviceName;

                        if (WinApiDisplayFunctions.EnumDisplayDevices(disp_dev.DeviceName, 0, ref disp_dev, WinApiDisplayFunctions.EDD_GET_DEVICE_INTERFACE_NAME))
                        {
                            names.Add(main_device_name);
                        }
                    }

                    device_num++;

                } while (ret);
            }
            catch (Exception)
            {
                names.Clear();
            }

            return names;
        }

        /// <summary>
        /// Returns one monitor device path per adapter name, sorted by the UID number
        /// DisplayPathComparer reads from each. For each adapter it walks the monitors under it and
        /// takes the first DeviceID that no earlier adapter has taken, so two adapters listing the
        /// same monitor get different paths. An adapter whose monitors are all taken adds nothing.
        /// An exception empties the list, which is then sorted and returned as is.
        /// </summary>
        public static List<string> GetOrderedDisplayDevicePaths()
        {
            List<string> valid_device_paths = new List<string>();

            try
            {
                List<string> display_names = GetDisplayNames();

                foreach (string main_display_name in display_names)
                {
                    string valid_name = "";
                    UInt32 device_num = 0;
                    Boolean ret = true;

                    do
                    {
                        WinApiDisplayFunctions.DISPLAY_DEVICE disp_dev = new WinApiDisplayFunctions.DISPLAY_DEVICE();
                        disp_dev.cb = System.Runtime.InteropServices.Marshal.SizeOf(disp_dev);
                        // DisplayManager.ApplySettings compares these DeviceID strings for
                        // equality with TargetId.device_path, so a monitor matches only when both
                        // come out in the same form.
                        ret = WinApiDisplayFunctions.EnumDisplayDevices(main_display_name, device_num, ref disp_dev, WinApiDisplayFunctions.EDD_GET_DEVICE_INTERFACE_NAME);
                        
                        if (ret && !valid_device_paths.Contains(disp_dev.DeviceID))
                        {
                            valid_name = disp_dev.DeviceID;
                            break;
                        }

                        device_num++;
                    }
                    while (ret);

                    if (!string.IsNullOrEmpty(valid_name))
                    {
                        valid_device_paths.Add(valid_name);
                    }
                }
            }
            catch (Exception)
            {
                valid_device_paths.Clear();
            }

            // Paths with no readable UID all get the key 0, and List.Sort is not stable, so the
            // relative order of equal keys is not fixed.
            DisplayPathComparer comparer = new DisplayPathComparer();
            valid_device_paths.Sort(comparer);

            return valid_device_paths;
        }

        /// <summary>
        /// Reads the current mode of one adapter name. width and height come back as seen on
        /// screen, and display_configuration is DisplayDisconnected when the mode cannot be read,
        /// the rotation is none of the four known values, or the size is 0 by 0. x and y are
        /// written only when the mode is read; otherwise they keep the caller's values.
        /// </summary>
        public static void GetCurrentDisplaySettings(string display_name, 
                                                     ref Int32 width, ref Int32 height, ref DisplayOrientation display_configuration,
                                                     ref Int32 x, ref Int32 y)
        {
            width = 0;
            height = 0;
            display_configuration = DisplayOrientation.DisplayDisconnected;

            try
            {
                WinApiDisplayFunctions.DEVMODE device_mode = new WinApiDisplayFunctions.DEVMODE();
                // dmSize must hold the struct size before EnumDisplaySettings reads into it, and
                // dmDriverExtra 0 says no driver data follows.
                device_mode.dmSize = (Int16)System.Runtime.InteropServices.Marshal.SizeOf(device_mode);
                device_mode.dmDriverExtra = 0;

                UInt32 mode_num = WinApiDisplayFunctions.ENUM_CURRENT_SETTINGS;

                if (WinApiDisplayFunctions.EnumDisplaySettings(display_name, mode_num, ref device_mode))
                {
                    Int32 display_width = device_mode.dmPelsWidth;
                    Int32 display_height = device_mode.dmPelsHeight;
                    Int32 display_orientation = device_mode.dmDisplayOrientation;

                    if (display_orientation == WinApiDisplayFunctions.DMDO_DEFAULT)
                    {
                        width = display_width;
                        height = display_height;
                        display_configuration = DisplayOrientation.DisplayNormal;
                    }
                    else if (display_orientation == WinApiDisplayFunctions.DMDO_90)
                    {
                        // dmPelsWidth 1920 and dmPelsHeight 1080 with DMDO_90 give width 1080 and
                        // height 1920 here.
                        width = display_height;
                        height = display_width;
                        display_configuration = DisplayOrientation.Display90;
                    }
                    else if (display_orientation == WinApiDisplayFunctions.DMDO_180)
                    {
                        width = display_width;
                        height = display_height;
                        display_configuration = DisplayOrientation.Display180;
                    }
                    else if (display_orientation == WinApiDisplayFunctions.DMDO_270)
                    {
                        width = display_height;
                        height = display_width;
                        display_configuration = DisplayOrientation.Display270;
                    }

                    if (width == 0 && height == 0)
                    {
                        display_configuration = DisplayOrientation.DisplayDisconnected;
                    }

                    // Top-left corner of the display in desktop coordinates, taken from
                    // dmPosition.
                    x = device_mode.dmPosition.x;
                    y = device_mode.dmPosition.y;
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// Lists each distinct size of at least 800 by 600 among the modes EnumDisplaySettings
        /// reports for the adapter, with width and height swapped for modes rotated 90 or 270
        /// degrees. The result is sorted by width, then height, both descending, so 1280x1024,
        /// 1920x1080 and 1920x1200 come out as 1920x1200, 1920x1080, 1280x1024. No exception is
        /// caught here.
        /// </summary>
        public static List<DisplayResolution> GetSupportedDisplayResolutions(string display_name)
        {
            WinApiDisplayFunctions.DEVMODE device_mode = new WinApiDisplayFunctions.DEVMODE();
            device_mode.dmSize = (Int16)System.Runtime.InteropServices.Marshal.SizeOf(device_mode);
            List<DisplayResolution> resolutions = new List<DisplayResolution>();
            
            // The same device_mode is reused for every index, and enumeration stops at the first
            // index the call rejects.
            for (UInt32 mode_num = 0; WinApiDisplayFunctions.EnumDisplaySettings(display_name, mode_num, ref device_mode); mode_num++)
            {
                bool exists = false;

                Int32 disp_ori = device_mode.dmDisplayOrientation;
                bool flipped = (disp_ori == WinApiDisplayFunctions.DMDO_90 || disp_ori == WinApiDisplayFunctions.DMDO_270);

                Int32 width = flipped ? device_mode.dmPelsHeight : device_mode.dmPelsWidth;
                Int32 height = flipped ? device_mode.dmPelsWidth : device_mode.dmPelsHeight;

                if (width >= 800 && height >= 600)
                {
                    // Only width and height are compared, so modes that differ in any other field
                    // collapse into one entry.
                    foreach (DisplayResolution curr_res in resolutions)
                    {
                        if (curr_res.width == width && curr_res.height == height)
                        {
                            exists = true;
                            break;
                        }
                    }

                    if (!exists)
                    {
                        resolutions.Add(new DisplayResolution(width, height));
                    }
                }
            }

            resolutions = resolutions.OrderByDescending(x => x.width).ThenByDescending(x => x.height).ToList();
            return resolutions;
        }

        /// <summary>
        /// Any output technology other than ExternalDisplayType gives Master. An external target is
        /// Left or Right when its friendly name equals LeftScreenName or RightScreenName, and
        /// External otherwise. Unknown is returned only if an exception occurs.
        /// </summary>
        public static ScreenId GetScreenType(TargetId target)
        {
            ScreenId type = ScreenId.Unknown;

            try
            {
                if (target.type != ExternalDisplayType)
                {
                    type = ScreenId.Master;
                }
                else
                {
                    if (target.monitor_name == LeftScreenName)
                    {
                        type = ScreenId.Left;
                    }
                    else if (target.monitor_name == RightScreenName)
                    {
                        type = ScreenId.Right;
                    }
                    else
                    {
                        type = ScreenId.External;
                    }
                }
            }
            catch(Exception)
            {

            }

            return type;
        }

        /// <summary>
        /// Calls SetDisplayConfig with no path or mode arrays to apply the internal-only topology,
        /// which ApplySettings does before it writes new modes. Returns true only when the call
        /// reports ERROR_SUCCESS.
        /// </summary>
        public static bool DisableDisplaysExceptInternal()
        {
            bool success = false;

            try
            {
                UInt32 flags = WinApiDisplayFunctions.SDC_TOPOLOGY_INTERNAL | WinApiDisplayFunctions.SDC_APPLY;
                success = WinApiDisplayFunctions.SetDisplayConfig(0, IntPtr.Zero, 0, IntPtr.Zero, flags) == WinApiDisplayFunctions.ERROR_SUCCESS;
            }
            catch(Exception)
            {

            }

            return success;
        }

        /// <summary>
        /// Only External screens get a rotation, with Display90, Display180 and Display270 mapped
        /// to their DMDO values; any other orientation, and any orientation of any other screen
        /// type, gives DMDO_DEFAULT.
        /// </summary>
        private static uint ToDMDODisplayValue(ScreenId type, DisplayOrientation orientation)
        {
            uint display_flag = WinApiDisplayFunctions.DMDO_DEFAULT;

            if (type == ScreenId.External)
            {
                if (orientation == DisplayOrientation.Display90)
                {
                    display_flag = WinApiDisplayFunctions.DMDO_90;
                }
                else if (orientation == DisplayOrientation.Display180)
                {
                    display_flag = WinApiDisplayFunctions.DMDO_180;
                }
                else if (orientation == DisplayOrientation.Display270)
                {
                    display_flag = WinApiDisplayFunctions.DMDO_270;
                }
            }

            return display_flag;
        }

        /// <summary>
        /// Sets the position, size and rotation of one adapter in two steps. The first
        /// ChangeDisplaySettingsEx call stores the mode in the registry with CDS_NORESET, so
        /// nothing changes yet. The second call, with a null name, applies every stored change
        /// together. width and height must already be the on-screen size, swapped for rotation;
        /// ApplySettings passes 0 by 0 for the displays it lists as disabled. Returns false if no
        /// mode can be read or if either call fails.
        /// </summary>
        public static bool ChangeDisplayPositionAndResolution(string display_name, ScreenId display_type, 
                                                              DisplayOrientation orientation, Int32 x, Int32 y, Int32 width, Int32 height, 
                                                              bool primary_display)
        {
            bool success = false;

            try
            {
                WinApiDisplayFunctions.DEVMODE device_mode = new WinApiDisplayFunctions.DEVMODE();
                device_mode.dmSize = (Int16)System.Runtime.InteropServices.Marshal.SizeOf(device_mode);
                device_mode.dmDriverExtra = 0;

                uint mode_num = WinApiDisplayFunctions.ENUM_CURRENT_SETTINGS;

                bool found = false;

                // When no current mode can be read, the mode stored in the registry is used as the
                // base instead; if neither can be read, nothing is changed.
                if (WinApiDisplayFunctions.EnumDisplaySettings(display_name, mode_num, ref device_mode))
                {
                    found = true;
                }
                else
                {
                    mode_num = WinApiDisplayFunctions.ENUM_REGISTRY_SETTINGS;

                    if (WinApiDisplayFunctions.EnumDisplaySettings(display_name, mode_num, ref device_mode))
                    {
                        found = true;
                    }
                }

                if (found)
                {
                    // Only these four fields are marked, so the other DEVMODE values read above
                    // are not asked to change.
                    device_mode.dmFields = (int)(WinApiDisplayFunctions.DM_POSITION | WinApiDisplayFunctions.DM_PELSWIDTH |
                                                  WinApiDisplayFunctions.DM_PELSHEIGHT | WinApiDisplayFunctions.DM_DISPLAYORIENTATION);

                    device_mode.dmPosition.x = x;
                    device_mode.dmPosition.y = y;
                    device_mode.dmDisplayOrientation = (Int32)ToDMDODisplayValue(display_type, orientation);

                    device_mode.dmPelsWidth = width;
                    device_mode.dmPelsHeight = height;

                    UInt32 flags = WinApiDisplayFunctions.CDS_UPDATEREGISTRY | WinApiDisplayFunctions.CDS_NORESET;

                    // CDS_SET_PRIMARY makes this display the primary one, whose top-left corner is
                    // the desktop origin.
                    if (primary_display)
                    {
                        flags |= WinApiDisplayFunctions.CDS_SET_PRIMARY;
                    }

                    Int32 ret_val = WinApiDisplayFunctions.ChangeDisplaySettingsEx(display_name, ref device_mode, IntPtr.Zero, flags, IntPtr.Zero);

                    if (ret_val == WinApiDisplayFunctions.DISP_CHANGE_SUCCESSFUL)
                    {
                        Int32 change_value = WinApiDisplayFunctions.ChangeDisplaySettingsEx(null, IntPtr.Zero, IntPtr.Zero, 0, IntPtr.Zero);

                        if (change_value == WinApiDisplayFunctions.DISP_CHANGE_SUCCESSFUL)
                        {
                            success = true;
                        }
                    }
                }
            }
            catch (Exception)
            {
                success = false;
            }

            return success;
        }
    }

    /// <summary>
    /// Orders device paths by the number after "&amp;UID" in the second-to-last '#' segment; every
    /// path without such a number sorts as 0.
    /// </summary>
    public class DisplayPathComparer : IComparer<string>
    {
        public int Compare(string a, string b)
        {
            int uid_a = GetUID(a);
            int uid_b = GetUID(b);

            if (uid_a < uid_b)
            {
                return -1;
            }
            else if (uid_a > uid_b)
            {
                return 1;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Trace for "A#B&amp;C&amp;UID12#D": cutting at the last '#' leaves "A#B&amp;C&amp;UID12",
        /// cutting from the new last '#' leaves "#B&amp;C&amp;UID12", and cutting from the last
        /// '&amp;' leaves "&amp;UID12". Removing "&amp;UID" then leaves "12", which parses to 12. A
        /// path that fails any step, or whose remainder is not a number, gives 0.
        /// </summary>
        private int GetUID(string device_path)
        {
            int pos = device_path.LastIndexOf('#');

            if (pos != -1)
            {
                device_path = device_path.Substring(0, pos);
                pos = device_path.LastIndexOf('#');

                if (pos != -1)
                {
                    device_path = device_path.Substring(pos);
                    pos = device_path.LastIndexOf('&');

                    if (pos != -1)
                    {
                        device_path = device_path.Substring(pos);

                        if (device_path.Contains("&UID"))
                        {
                            device_path = device_path.Replace("&UID", "");
                            int result = 0;

                            if (int.TryParse(device_path, out result))
                            {
                                return result;
                            }
                        }
                    }
                }
            }

            return 0;
        }
    }
}
