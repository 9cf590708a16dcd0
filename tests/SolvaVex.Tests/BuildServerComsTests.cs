using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using SolvaVex.Core.Developer;
using SolvaVex.Properties;
using Stubs.BuildServer;
using Xunit;

namespace SolvaVex.Tests
{
    /// <summary>
    /// The builds list from the build server stand-in, serving a folder of packages.
    /// </summary>
    public class BuildServerComsTests : IDisposable
    {
        private readonly string m_folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

        public BuildServerComsTests()
        {
            TestSettings.Apply();
            Directory.CreateDirectory(m_folder);
            foreach (string build in new[] { "main-101", "feature-Audio-102", "main-103", "release-104", "FEATURE-audio-mix-105" })
            {
                using (ZipArchive package = ZipFile.Open(Path.Combine(m_folder, build + ".zip"), ZipArchiveMode.Create))
                {
                    package.CreateEntry("Quantum3.exe");
                }
            }
        }

        public void Dispose()
        {
            Directory.Delete(m_folder, true);
        }

        private BuildServer Start()
        {
            // The port comes from Settings.Default.BuildServerUrl so that the code under test
            // reaches this listener; the using block around the call closes it again.
            return new BuildServer(new Uri(Settings.Default.BuildServerUrl).Port, m_folder);
        }

        [Fact]
        public void TheNewestBuildsComeFirst()
        {
            using (Start())
            {
                var builds = BuildServerComs.ReadBuildInformation(3);

                Assert.Equal(new[] { "FEATURE-audio-mix", "release", "main" }, builds.Select(build => build.Branch));
                Assert.Equal(new[] { 105, 104, 103 }, builds.Select(build => build.BuildNumber));
                Assert.EndsWith("/packages/main-103.zip", builds[2].PackageUrl);
            }
        }

        [Fact]
        public void TheFilterKeepsMatchingBranchesIgnoringCase()
        {
            using (Start())
            {
                // A count of 5000 exceeds the five packages, so only the filter decides.
                // "feature-Audio" (102) and "FEATURE-audio-mix" (105) match despite the different
                // case, while main and release are dropped.
                var builds = BuildServerComs.ReadAndFilterBuildInformation(5000, "Feature-AUDIO");

                Assert.Equal(new[] { 105, 102 }, builds.Select(build => build.BuildNumber));
            }
        }

        [Fact]
        public void AnUnreachableServerGivesNoBuilds()
        {
            Assert.Empty(BuildServerComs.ReadBuildInformation(200));
        }
    }
}
