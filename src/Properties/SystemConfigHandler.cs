/*
 * Builds a one-line description of the machine and returns it with a flag. The line joins the
 * application version label and setting, OS and processor properties queried through WMI, and the
 * .NET Framework version read from the registry. The flag is true only when the registry Release
 * value maps to 4.7.2 or later. A WMI failure is appended to the text as a message rather than
 * thrown. A registry failure replaces the version with fixed text and leaves the flag false.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Microsoft.Win32;

namespace FFME.Properties {
    public static class SystemConfigHandler {

        /// <summary>
        /// Each entry gets the prefix "Win32_" to form a WMI class name, and this order sets the
        /// order of the output text.
        /// </summary>
        static private readonly List<string> configs = new List<string> { "OperatingSystem", "Processor" };

        static public (string, bool) SystemConfig() {
            string system_config = "";
            string dotnet_framework = "";
            // Stays false unless GetDotNETFrameworkVersion returns normally.
            bool export_status = false;
            try {

                foreach (string str in configs) {
                    string classname = "Win32_" + str;
                    using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("\\root\\CIMV2", "SELECT * FROM " + classname)) {

                        // One object is returned per instance, so a machine with several
                        // processors appends one set of processor entries per processor.
                        foreach (ManagementObject mobject in searcher.Get()) {

                            foreach (PropertyData prop in mobject.Properties) {
                                // Null properties are skipped, so a missing value leaves no label
                                // in the text.
                                if (prop.Value == null) { continue; }
                                switch (prop.Name) {
                                    case "TotalVisibleMemorySize":
                                        // Kilobytes are converted to MB by integer division, e.g.
                                        // 16777216 / 1024 gives 16384 MB.
                                        system_config += "Memory: " + (Int32.Parse(prop.Value.ToString()) / 1024).ToString() + " MB; ";
                                        break;
                                    case "Caption":
                                        // Caption and Name appear on both classes; the class check
                                        // keeps only the OS caption and the processor name.
                                        if (str.Equals("OperatingSystem")) system_config += "OS: " + prop.Value?.ToString() + "; ";
                                        break;
                                    case "BuildNumber":
                                        system_config += "OS Build: " + prop.Value?.ToString() + "; ";
                                        break;
                                    case "OSArchitecture":
                                        system_config += "System Type: " + prop.Value?.ToString() + "; ";
                                        break;
                                    case "Name":
                                        if (str.Equals("Processor")) system_config += "Processor: " + prop.Value?.ToString() + "; ";
                                        break;
                                    case "NumberOfCores":
                                        system_config += "Physical Cores: " + prop.Value?.ToString() + "; ";
                                        break;
                                    case "NumberOfLogicalProcessors":
                                        system_config += "Logical Cores: " + prop.Value?.ToString() + "; ";
                                        break;
                                }
                            }
                        }
                    }
                }

            } catch (Exception exc_sys) {
                // Any exception ends all WMI reading, keeps the text gathered so far and appends
                // the message.
                system_config += "Read system config by exception! (" + exc_sys.Message + "); ";
            }

            try {
                (dotnet_framework, export_status) = GetDotNETFrameworkVersion();
            } catch(Exception) {
                dotnet_framework = "Dot Version Not Available ";
            }

            // A missing resource becomes an empty string through ?. and concatenation.
            return ( System.Windows.Application.Current.Resources["application_info_version"]?.ToString() + " " +
                Settings.Default.Version + "; " +
                system_config + 
                dotnet_framework, export_status);
                
        }

        private static (string, bool) GetDotNETFrameworkVersion() {
            // Reads the 32-bit registry view; a Release value under v4\Full is mapped by
            // CheckFor45PlusVersion, and otherwise the code falls back to the NDP subkeys.
            using (RegistryKey key = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32).OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\")) {
                if (key != null && key.GetValue("Release") != null) {
                    // The cast requires the Release value to be stored as an int.
                    var (version, valid_version) = CheckFor45PlusVersion((int)key.GetValue("Release"));
                    return (".NET Framework Version: " + version, valid_version);
                }

                RegistryKey ndpKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\NET Framework Setup\NDP");

                var v_strings = ndpKey.GetSubKeyNames();
                // The last subkey name is taken, its first character dropped, and the rest parsed
                // with invariant culture, e.g. "v3.5" gives 3.5.
                var v = Convert.ToDouble(v_strings[v_strings.Length - 1].Remove(0, 1), System.Globalization.CultureInfo.InvariantCulture);
                // SP defaults to 0 when the value is absent.
                var sp = Convert.ToInt32(ndpKey.OpenSubKey(v_strings[v_strings.Length - 1]).GetValue("SP", 0));
                // The fallback path always reports false.
                return ((".NET Framework Version: " + v.ToString() + " SP: " + sp.ToString()), false);
            }
        }

        // Checking the version using >= enables forward compatibility.
        internal static (string, bool) CheckFor45PlusVersion(int releaseKey) {

            // Thresholds run from highest to lowest and the first match wins, e.g. 461814 is at
            // least 461808 but below 528040, giving ("4.7.2", true). Only the first two branches
            // return true.
            if (releaseKey >= 528040)
                return ("4.8 or later", true);
            if (releaseKey >= 461808)
                return ("4.7.2", true);
            if (releaseKey >= 461308)
                return ("4.7.1", false);
            if (releaseKey >= 460798)
                return ("4.7", false);
            if (releaseKey >= 394802)
                return ("4.6.2", false);
            if (releaseKey >= 394254)
                return ("4.6.1", false);
            if (releaseKey >= 393295)
                return ("4.6", false);
            if (releaseKey >= 379893)
                return ("4.5.2", false);
            if (releaseKey >= 378675)
                return ("4.5.1", false);
            if (releaseKey >= 378389)
                return ("4.5", false);

            // This code should never execute. A non-null release key should mean
            // that 4.5 or later is installed.
            return ("No 4.5 or later version detected", false);
        }

    }

}
