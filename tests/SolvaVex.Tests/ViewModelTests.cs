using System.Collections.Generic;
using System.Linq;
using SolvaVex.ViewModel;
using Xunit;

namespace SolvaVex.Tests
{
    /// <summary>
    /// The panel models, where they touch no WPF type (applying the displays shows a message box
    /// on failure, so it is tested through DisplayManager).
    /// </summary>
    public class ViewModelTests
    {
        [Fact]
        public void AnAddressEditIsAnUnsavedChangeUntilTheReceivedValueMatches()
        {
            NetworkSettingsModel model = new NetworkSettingsModel();
            List<string> changed = new List<string>();
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            // The received and current engine addresses differ here, so the flag turns true;
            // making them equal clears it.
            model.ReceivedEngineIPAddress = "10.0.0.2";
            Assert.True(model.NetworkSettingsChanged);
            model.CurrentEngineIPAddress = "10.0.0.2";
            Assert.False(model.NetworkSettingsChanged);
            // The expected list ends after four names, so repeating an equal value and assigning
            // null, which reads back as an empty string, raise no notification.
            model.CurrentEngineIPAddress = "10.0.0.2";
            model.CurrentIPAddress = null;

            Assert.Equal("", model.CurrentIPAddress);
            Assert.Equal(new[] { "ReceivedEngineIPAddress", "NetworkSettingsChanged", "CurrentEngineIPAddress", "NetworkSettingsChanged" }, changed);
        }

        [Fact]
        public void TheDisplaysPanelStartsEachExternalScreenAtItsCurrentSettings()
        {
            // Each display line is a pipe-separated record. Only DISPLAY2 is expected as an
            // external screen, while DISPLAY1 becomes the Master entry of the arrangement.
            using (StandInMachine.Host("uwf.current=True", "uwf.next=True"))
            using (StandInMachine.Displays(
                @"\\.\DISPLAY1|\\?\DISPLAY#INT0001#5&1a&0&UID256#{guid}|Built-in|2147483648|1920x1080|1920x1080|1920x1080|0,0|0",
                @"\\.\DISPLAY2|\\?\DISPLAY#MON0002#5&1a&0&UID512#{guid}|Monitor 2|10|1920x1080|1920x1080,1280x1024|1024x1280|-1024,0|3"))
            {
                SystemSettingsViewModel view_model = new SystemSettingsViewModel(null);
                Assert.True(view_model.SystemLocked);

                // The external displays are checked only after this command has run.
                view_model.ConfigureUpdateCommand.Execute(null);

                SystemSettingsViewModel.ExternalDisplay display = Assert.Single(view_model.ExternalDisplays);
                Assert.Equal(@"\\.\DISPLAY2", display.Selection.DisplayName);
                Assert.Equal(new[] { "1920 x 1080", "1280 x 1024" }, display.Resolutions);
                // Index 1 is 1280 x 1024, while the arrangement entry keeps the 1024x1280 field,
                // hence height 1280 below.
                Assert.Equal(1, display.Selection.SelectedResolution);
                Assert.Equal(1, display.Selection.SelectedPosition);
                Assert.Equal(3, display.Selection.SelectedOrientation);
                Assert.Equal(new[] { "Master", "External 1" }, view_model.DisplayArrangement.Select(entry => entry.Key));
                Assert.Equal(1280, view_model.DisplayArrangement[1].Value.Height);
            }
        }
    }
}
