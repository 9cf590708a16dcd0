using System;
using System.Threading.Tasks;
using SolvaVex.Common;
using SolvaVex.Core.Network;
using SolvaVex.Properties;
using Stubs.Engine;
using Xunit;

namespace SolvaVex.Tests
{
    /// <summary>
    /// The console's adapter through netsh on the stand-in host, and the engine through its
    /// stand-in on this machine.
    /// </summary>
    public class NetworkInterfaceTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so TestSettings.Apply runs again before every
        /// test.
        /// </summary>
        public NetworkInterfaceTests()
        {
            TestSettings.Apply();
        }

        private static StandInMachine StaticAdapter()
        {
            return StandInMachine.Host("adapter.Quantum3.dhcp=No", "adapter.Quantum3.ip=192.168.1.10", "adapter.Quantum3.mask=255.255.255.0");
        }

        /// <summary>
        /// Every call makes a new object, so reads after a change come from a fresh instance and
        /// not from anything an earlier one kept.
        /// </summary>
        private static NetworkInterface Console()
        {
            return new NetworkInterface("Quantum3", ConsoleDefines.ConsolePcManufacturerType.Unknown);
        }

        [Fact]
        public void ReadsTheConsolesAdapterOnly()
        {
            using (StandInMachine host = StandInMachine.Host("adapter.Quantum3.dhcp=No", "adapter.Quantum3.ip=10.0.0.7", "adapter.Quantum3.mask=255.255.0.0",
                                                             "adapter.Ethernet.dhcp=Yes", "adapter.Ethernet.ip=172.16.0.2", "adapter.Ethernet.mask=255.255.255.0"))
            {
                // The Ethernet adapter's values must not appear, which shows the reads are limited
                // to the named adapter.
                Assert.Equal("10.0.0.7", Console().GetEthernetIPAddress());
                Assert.Equal("255.255.0.0", Console().GetEthernetSubnetMask());
                Assert.False(Console().GetEthernetDHCPEnabled());

                NetworkInterface missing = new NetworkInterface("Quantum2", ConsoleDefines.ConsolePcManufacturerType.Unknown);
                // An adapter name that the host does not have gives empty strings and false
                // instead of an exception.
                Assert.Equal("", missing.GetEthernetIPAddress());
                Assert.Equal("", missing.GetEthernetSubnetMask());
                Assert.False(missing.GetEthernetDHCPEnabled());
            }
        }

        [Fact]
        public void DhcpIsSwitchedOn()
        {
            using (StandInMachine host = StaticAdapter())
            {
                Console().SetEthernetAdapterSettingsDHCP();

                Assert.True(Console().GetEthernetDHCPEnabled());
                // The change must reach the host's state as "Yes", not just be reported by the
                // next read.
                Assert.Equal("Yes", host["adapter.Quantum3.dhcp"]);
            }
        }

        [Fact]
        public async Task ApplyingMovesTheAdapterAndThenTheEngine()
        {
            using (StandInMachine host = StaticAdapter())
            using (EngineDevice engine = new EngineDevice(Settings.Default.EnginePort, "192.168.1.11"))
            {
                NetworkInterface network = Console();
                bool started = false;
                var adapter_finished = new TaskCompletionSource<ApplyAdapterSettingsFinishedArgs>();
                var engine_finished = new TaskCompletionSource<ApplyEngineSettingsFinishedArgs>();
                // Started is set synchronously, so asserting it right after the call shows that
                // the event is raised before SetNetworkAdapterSettings returns.
                network.applyingAdapterSettingsStarted += (s, e) => started = true;
                // TrySetResult does not throw if the event is raised more than once.
                network.applyingAdapterSettingsFinished += (s, e) => adapter_finished.TrySetResult(e);
                network.applyingEngineSettingsFinished += (s, e) => engine_finished.TrySetResult(e);

                network.SetNetworkAdapterSettings("10.1.2.3", "255.255.255.0", true);

                Assert.True(started);
                ApplyAdapterSettingsFinishedArgs adapter = await StandInMachine.Within(adapter_finished);
                Assert.True(adapter.success);
                Assert.Contains("10.1.2.3", adapter.message);
                Assert.Equal("10.1.2.3", host["adapter.Quantum3.ip"]);
                Assert.True((await StandInMachine.Within(engine_finished)).success);
                Assert.Equal("10.1.2.4", engine.Address);
            }
        }

        [Fact]
        public async Task ApplyingForTheAdapterOnlyLeavesTheEngineAlone()
        {
            using (StandInMachine host = StaticAdapter())
            using (EngineDevice engine = new EngineDevice(Settings.Default.EnginePort, "192.168.1.11"))
            {
                NetworkInterface network = Console();
                var adapter_finished = new TaskCompletionSource<ApplyAdapterSettingsFinishedArgs>();
                bool engine_told = false;
                network.applyingAdapterSettingsFinished += (s, e) => adapter_finished.TrySetResult(e);
                network.applyingEngineSettingsFinished += (s, e) => engine_told = true;

                network.SetNetworkAdapterSettings("10.1.2.3", "255.255.255.0", false);

                Assert.True((await StandInMachine.Within(adapter_finished)).success);
                // The half-second pause gives a late engine notice time to arrive before its
                // absence is asserted.
                await Task.Delay(500);
                Assert.False(engine_told);
                // The engine keeps its starting address because no SET ADDRESS reached it.
                Assert.Equal("192.168.1.11", engine.Address);
            }
        }

        [Fact]
        public async Task AnAddressTheAdapterRefusesFailsAndTheEngineIsNotTold()
        {
            using (StandInMachine host = StaticAdapter())
            {
                NetworkInterface network = Console();
                var adapter_finished = new TaskCompletionSource<ApplyAdapterSettingsFinishedArgs>();
                bool engine_told = false;
                network.applyingAdapterSettingsFinished += (s, e) => adapter_finished.TrySetResult(e);
                network.applyingEngineSettingsFinished += (s, e) => engine_told = true;

                // 300 is not a valid octet, so the adapter must refuse the address.
                network.SetNetworkAdapterSettings("10.1.2.300", "255.255.255.0", true);

                ApplyAdapterSettingsFinishedArgs adapter = await StandInMachine.Within(adapter_finished);
                Assert.False(adapter.success);
                Assert.StartsWith("Failed", adapter.message);
                Assert.Equal("192.168.1.10", host["adapter.Quantum3.ip"]);
                await Task.Delay(500);
                Assert.False(engine_told);
            }
        }

        [Fact]
        public async Task ASilentEngineIsAFailure()
        {
            // No EngineDevice is started, so nothing answers on the engine port. Both the apply
            // and the query must end in failure rather than wait forever.
            using (StandInMachine host = StaticAdapter())
            {
                NetworkInterface network = Console();
                var engine_finished = new TaskCompletionSource<ApplyEngineSettingsFinishedArgs>();
                var query_finished = new TaskCompletionSource<QueryEngineSettingsFinishedArgs>();
                network.applyingEngineSettingsFinished += (s, e) => engine_finished.TrySetResult(e);
                network.queryingEngineSettingsFinished += (s, e) => query_finished.TrySetResult(e);

                network.SetNetworkAdapterSettings("10.1.2.3", "255.255.255.0", true);
                // The query starts right after the apply without waiting for it, so both run while
                // the engine stays silent.
                network.QueryEngineNetworkSettings();

                Assert.False((await StandInMachine.Within(engine_finished)).success);
                QueryEngineSettingsFinishedArgs query = await StandInMachine.Within(query_finished);
                Assert.False(query.success);
                // A failed query reports an empty address, not null.
                Assert.Equal("", query.ip_address);
            }
        }

        [Fact]
        public async Task TheEngineIsAskedForItsAddress()
        {
            using (EngineDevice engine = new EngineDevice(Settings.Default.EnginePort, "192.168.1.11"))
            {
                NetworkInterface network = Console();
                bool started = false;
                var query_finished = new TaskCompletionSource<QueryEngineSettingsFinishedArgs>();
                network.queryingEngineSettingsStarted += (s, e) => started = true;
                network.queryingEngineSettingsFinished += (s, e) => query_finished.TrySetResult(e);

                network.QueryEngineNetworkSettings();

                Assert.True(started);
                QueryEngineSettingsFinishedArgs query = await StandInMachine.Within(query_finished);
                Assert.True(query.success);
                Assert.Equal("192.168.1.11", query.ip_address);
            }
        }
    }
}
