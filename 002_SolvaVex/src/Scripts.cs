/*
 * Runs Windows commands through an in-process PowerShell instance. netsh commands read or set an
 * adapter's IPv4 address, and WMI calls on UWF_Filter read or change the Unified Write Filter.
 * Every public method goes through RunPowerShellCommand or RunBooleanPowerShellCommand, and both
 * swallow exceptions. EnableUWF and DisableUWF confirm a change by reading the filter's next-boot
 * setting afterwards.
 */
using System;
using System.Collections.Generic;
using System.Management.Automation;
using System.Text.RegularExpressions;

namespace SolvaVex
{
    public class Scripts
    {
        public static List<string> GetNetshIPAddress(string adapter_name)
        {
            // Returns netsh's output as one string per PowerShell output object, or an empty list
            // if nothing was produced or the call threw.
            return RunPowerShellCommand("netsh interface ip show address name=" + QuoteForPowerShell(adapter_name));
        }

        public static void SetNetshIPAddress(string adapter_name, string ip_address, string subnet_mask)
        {
            // The output is discarded, so this method does not report whether netsh accepted the
            // address.
            RunPowerShellCommand("netsh interface ip set address name=" + QuoteForPowerShell(adapter_name) + " static " + QuoteForPowerShell(ip_address) + " " + QuoteForPowerShell(subnet_mask));
        }

        public static void SetNetshIPAddressDHCP(string adapter_name)
        {
            RunPowerShellCommand("netsh interface ip set address name=" + QuoteForPowerShell(adapter_name) + " dhcp");
        }

        private static string QuoteForPowerShell(string value)
        {
            // Wraps the value in single quotes and doubles every straight or typographic single
            // quote, since PowerShell treats each of them as a quote mark: it's becomes 'it''s',
            // and null becomes ''.
            return "'" + Regex.Replace(value ?? "", "['\u2018\u2019\u201A\u201B]", "$0$0") + "'";
        }

        public static bool IsUWFCurrentlyEnabled()
        {
            // CurrentEnabled is the filter state in the running session. If the class is missing
            // nothing is output, and the helper's default of true is returned.
            return RunBooleanPowerShellCommand(
                    @"
                        $NAMESPACE = 'root\standardcimv2\embedded'
                        function IsFilterEnabled() {
                            $objUWFInstance = Get-WmiObject -namespace $NAMESPACE -class UWF_Filter;
                            if ($objUWFInstance) {
                                return $objUWFInstance.CurrentEnabled
                            }
                        }
                        IsFilterEnabled"
            );
        }

        public static bool WillUWFBeEnabled()
        {
            // NextEnabled is the setting that takes effect after the next restart.
            return RunBooleanPowerShellCommand(
                @"
                        $NAMESPACE = 'root\standardcimv2\embedded'
                        function IsFilterEnabled() {
                            $objUWFInstance = Get-WmiObject -namespace $NAMESPACE -class UWF_Filter;
                            if ($objUWFInstance) {
                                return $objUWFInstance.NextEnabled
                            }
                        }
                        IsFilterEnabled"
            );
        }

        public static bool EnableUWF()
        {
            bool result = false;
            // Invoking the WMI Enable method outputs a result object. No output means the instance
            // was missing or the script failed, and false is returned.
            if (RunPowerShellCommand(
                      @"
                        $NAMESPACE = 'root\standardcimv2\embedded'
                        function EnableFilter() {
                            $objUWFInstance = Get-WmiObject -namespace $NAMESPACE -class UWF_Filter;
                            if ($objUWFInstance) {
                                $objUWFInstance.Enable();
                            }
                        }
                        EnableFilter").Count > 0)
            {
                result = WillUWFBeEnabled();
            }

            return result;
        }

        public static bool DisableUWF()
        {
            bool result = false;
            if (RunPowerShellCommand(
                      @"
                        $NAMESPACE = 'root\standardcimv2\embedded'
                        function DisableFilter() {
                            $objUWFInstance = Get-WmiObject -namespace $NAMESPACE -class UWF_Filter;
                            if ($objUWFInstance) {
                                $objUWFInstance.Disable();
                            }
                        }
                        DisableFilter").Count > 0)
            {
                // Success means NextEnabled now reads false. Because the boolean helper defaults
                // to true, an unreadable state counts as a failure.
                result = !WillUWFBeEnabled();
            }

            return result;
        }

        private static bool RunBooleanPowerShellCommand(string commands)
        {
            // Defaults to true: an exception, no output, more than one output item, or text other
            // than True/False all return true. Convert.ToBoolean throws on other text, and the
            // catch absorbs it.
            bool value = true;
            try
            {
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddScript(commands); 
                    var outputCollection = ps.Invoke();
                    if (outputCollection.Count == 1)
                    {
                        value = Convert.ToBoolean(outputCollection[0].ToString());
                    }
                }
            }
            catch (Exception) {}

            return value;
        }

        public static List<string> RunPowerShellCommand(string commands)
        {
            var return_values = new List<string>();
            try
            {
                // A new PowerShell instance is created for each call and disposed by using. Errors
                // the script writes without terminating do not throw, so whatever output was
                // produced is still returned.
                using (PowerShell ps = PowerShell.Create())
                {
                    ps.AddScript(commands); 
                    var outputCollection = ps.Invoke();
                    if (outputCollection.Count > 0)
                    {
                        foreach(PSObject outputItem in outputCollection)
                        {
                            return_values.Add(outputItem.ToString());
                        }
                    }
                }
            }
            catch (Exception) {}

            return return_values;
        }
    }
}
