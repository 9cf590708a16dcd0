/*
 * Runs WindowsActivator on adapter Quantum3 against a host state and checks the finished event's
 * Success and Message, once for a refused activation and once for an adapter without an address.
 */
using System.Threading.Tasks;
using SolvaVex.Common;
using SolvaVex.Core;
using SolvaVex.Core.Network;
using Xunit;

namespace SolvaVex.Tests
{
    public class WindowsActivatorTests
    {
        private static async Task<WindowsActivationFinishedArgs> Activate()
        {
            WindowsActivator activator = new WindowsActivator(new NetworkInterface("Quantum3", ConsoleDefines.ConsolePcManufacturerType.Unknown));
            var finished = new TaskCompletionSource<WindowsActivationFinishedArgs>();
            // Subscribed before StartWindowsActivation so an early raise is not missed;
            // TrySetResult ignores any later raise instead of throwing.
            activator.WindowsActivationFinished += (s, e) => finished.TrySetResult(e);
            activator.StartWindowsActivation();
            // Within fails the test if the event has not come within ten seconds.
            return await StandInMachine.Within(finished);
        }

        [Fact]
        public async Task ARefusedActivationFailsWithTheToolsMessage()
        {
            using (StandInMachine.Host("adapter.Quantum3.dhcp=No", "adapter.Quantum3.ip=192.168.1.10", "adapter.Quantum3.mask=255.255.255.0"))
            {
                WindowsActivationFinishedArgs result = await Activate();

                Assert.False(result.Success);
                Assert.StartsWith("Error: 0xC004F074", result.Message);
            }
        }

        [Fact]
        public async Task AConsoleWithoutAnAddressIsRefusedBeforeActivating()
        {
            // DHCP with no ip key leaves the adapter without an address.
            using (StandInMachine.Host("adapter.Quantum3.dhcp=Yes"))
            {
                WindowsActivationFinishedArgs result = await Activate();

                Assert.False(result.Success);
                Assert.Contains("no network connection", result.Message);
            }
        }
    }
}
