/*
 * Holds one external screen's choices by adapter name; the three indices, all starting at 0,
 * select a resolution, a DisplayPosition and a DisplayOrientation.
 */
namespace SolvaVex.Model.SystemSettings
{
    public class DisplaySelectedSettings
    {
        public DisplaySelectedSettings(string display_name)
        {
            DisplayName = display_name;
            SelectedResolution = 0;
            SelectedPosition = 0;
            SelectedOrientation = 0;
        }

        public string DisplayName { get; }

        public int SelectedResolution { get; set; }
        public int SelectedPosition { get; set; }
        public int SelectedOrientation { get; set; }
    }
}
