/*
 * Drives the Scripts write-filter and netsh calls against a host state file made by
 * StandInMachine.Host, then checks both the return values and the keys left in that file. Each
 * test's using block clears the environment variable and deletes the file afterwards.
 */
using SolvaVex.Common;
using SolvaVex.Core.Network;
using Xunit;

namespace SolvaVex.Tests
{
    /// <summary>
    /// The write filter and netsh through Scripts, on the stand-in host.
    /// </summary>
    public class ScriptsTests
    {
        [Fact]
        public void LockingAndUnlockingChangeTheNextBootOnly()
        {
            using (StandInMachine host = StandInMachine.Host("uwf.current=False", "uwf.next=False"))
            {
                Assert.False(Scripts.IsUWFCurrentlyEnabled());

                // Enabling changes only the next-boot value, so the current state stays False
                // until a restart.
                Assert.True(Scripts.EnableUWF());
                Assert.True(Scripts.WillUWFBeEnabled());
                Assert.False(Scripts.IsUWFCurrentlyEnabled());

                Assert.True(Scripts.DisableUWF());
                Assert.False(Scripts.WillUWFBeEnabled());
                Assert.Equal("False", host["uwf.next"]);
            }
        }

        [Fact]
        public void WithoutAWriteFilterTheSystemReadsAsLockedAndCannotBeChanged()
        {
            // With no lines there are no uwf keys, which stands for a host without a write filter.
            using (StandInMachine host = StandInMachine.Host())
            {
                Assert.True(Scripts.IsUWFCurrentlyEnabled());
                Assert.False(Scripts.EnableUWF());
                Assert.False(Scripts.DisableUWF());
            }
        }

        [Fact]
        public void AnAdapterNameWithQuotesReachesNetshAsOneName()
        {
            // The name mixes a straight apostrophe, typographic quotes and spaces. Reading it back
            // through the file and through NetworkInterface shows that it arrived as one name.
            using (StandInMachine host = StandInMachine.Host("adapter.Bob's \u2019Lan\u2019 1.dhcp=Yes"))
            {
                Scripts.SetNetshIPAddress("Bob's \u2019Lan\u2019 1", "10.0.0.5", "255.255.255.0");

                Assert.Equal("10.0.0.5", host["adapter.Bob's \u2019Lan\u2019 1.ip"]);
                Assert.Equal("No", host["adapter.Bob's \u2019Lan\u2019 1.dhcp"]);
                Assert.Equal("10.0.0.5", new NetworkInterface("Bob's \u2019Lan\u2019 1", ConsoleDefines.ConsolePcManufacturerType.Unknown).GetEthernetIPAddress());
            }
        }
    }
}
