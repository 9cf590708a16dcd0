using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using SolvaVex.Properties;
using Xunit;

// The stand-in machines are named by environment variables, which the whole process shares.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SolvaVex.Tests
{
    /// <summary>
    /// A machine file for one of the stand-ins, named by its environment variable while the test
    /// runs.
    /// </summary>
    internal sealed class StandInMachine : IDisposable
    {
        private readonly string m_variable;

        public StandInMachine(string variable, params string[] lines)
        {
            m_variable = variable;
            Path = System.IO.Path.GetTempFileName();
            File.WriteAllLines(Path, lines);
            Environment.SetEnvironmentVariable(variable, Path);
        }

        public string Path { get; }

        /// <summary>
        /// A Windows host (PowerShell stand-in) with the console's adapter and the given state.
        /// </summary>
        public static StandInMachine Host(params string[] lines)
        {
            return new StandInMachine("SOLVAVEX_HOST_STATE", lines);
        }

        public static StandInMachine Displays(params string[] lines)
        {
            return new StandInMachine("SOLVAVEX_DISPLAYS", lines);
        }

        /// <summary>
        /// A value of a host machine, or null when it has none.
        /// </summary>
        public string this[string key]
        {
            get
            {
                return File.ReadAllLines(Path).Where(line => line.StartsWith(key + "="))
                    .Select(line => line.Substring(key.Length + 1)).FirstOrDefault();
            }
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable(m_variable, null);
            File.Delete(Path);
        }

        /// <summary>
        /// Waits for an event raised from a worker, failing after ten seconds.
        /// </summary>
        public static async Task<T> Within<T>(TaskCompletionSource<T> raised)
        {
            Assert.True(await Task.WhenAny(raised.Task, Task.Delay(10000)) == raised.Task, "the event was not raised");
            return raised.Task.Result;
        }
    }

    /// <summary>
    /// Mono's settings provider reads the config file of the entry assembly, which a test run
    /// does not have, so the test App.config's values for SolvaVex's settings are set here.
    /// </summary>
    internal static class TestSettings
    {
        public static void Apply()
        {
            ClientSettingsSection section = (ClientSettingsSection)ConfigurationManager.GetSection("applicationSettings/SolvaVex.Properties.Settings");
            foreach (SettingElement setting in section.Settings)
            {
                Settings.Default[setting.Name] = Convert.ChangeType(setting.Value.ValueXml.InnerText, Settings.Default.Properties[setting.Name].PropertyType);
            }
        }
    }
}
