// Stand-in for the WMI classes of System.Management (Windows only; Mono's throw
// NotImplementedException). Only the members bridazo.CiLicense calls: ManagementClass(string),
// GetInstances(), the collection's enumeration and ManagementObject's indexer. It answers the
// Win32_Processor, Win32_BIOS and Win32_BaseBoard properties CiLicense asks for from this
// machine's /proc/cpuinfo and /sys/class/dmi/id. A property this machine does not have (or that
// is not readable, like the root-only serial numbers) has no value (null), as in WMI; a class
// or property WMI does not know throws.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace System.Management
{
    public class ManagementClass
    {
        static readonly Dictionary<string, string[]> Properties = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "Win32_Processor", new[] { "UniqueId", "ProcessorId", "Name", "Manufacturer", "MaxClockSpeed" } },
            { "Win32_BIOS", new[] { "Manufacturer", "SMBIOSBIOSVersion", "IdentificationCode", "SerialNumber", "ReleaseDate", "Version" } },
            { "Win32_BaseBoard", new[] { "Model", "Manufacturer", "Name", "SerialNumber" } },
        };

        const string DmiDir = "/sys/class/dmi/id";
        readonly string className;

        public ManagementClass(string path)
        {
            className = path;
        }

        public ManagementObjectCollection GetInstances()
        {
            if (!Properties.TryGetValue(className ?? "", out var names))
                throw new ArgumentException("Invalid class " + className);
            var found = new List<Dictionary<string, object>>();
            switch (className.ToLowerInvariant())
            {
                case "win32_processor":
                    foreach (var cpu in CpuInfo())
                        found.Add(Processor(cpu));
                    break;
                case "win32_bios":
                    if (Directory.Exists(DmiDir))
                        found.Add(new Dictionary<string, object>
                        {
                            { "Manufacturer", Dmi("bios_vendor") },
                            { "SMBIOSBIOSVersion", Dmi("bios_version") },
                            { "SerialNumber", Dmi("product_serial") },
                            { "ReleaseDate", CimDate(Dmi("bios_date")) },
                        });
                    break;
                case "win32_baseboard":
                    if (Directory.Exists(DmiDir))
                        found.Add(new Dictionary<string, object>
                        {
                            { "Manufacturer", Dmi("board_vendor") },
                            { "Name", "Base Board" },
                            { "SerialNumber", Dmi("board_serial") },
                        });
                    break;
            }
            return new ManagementObjectCollection(found.Select(v => new ManagementObject(names, v)).ToList());
        }

        static string Dmi(string file)
        {
            try
            {
                var v = File.ReadAllText(Path.Combine(DmiDir, file)).Trim();
                return v.Length == 0 ? null : v;
            }
            catch (Exception)
            {
                return null;
            }
        }

        // WMI gives dates as CIM_DATETIME; DMI as MM/DD/YYYY.
        static string CimDate(string dmiDate)
        {
            if (dmiDate != null && DateTime.TryParseExact(dmiDate, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d))
                return d.ToString("yyyyMMdd", CultureInfo.InvariantCulture) + "000000.000000+000";
            return null;
        }

        // The first block of /proc/cpuinfo for each physical package, as WMI has one instance per socket.
        static IEnumerable<Dictionary<string, string>> CpuInfo()
        {
            string text;
            try { text = File.ReadAllText("/proc/cpuinfo"); }
            catch (Exception) { yield break; }
            var seen = new HashSet<string>();
            foreach (var block in text.Split(new[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries))
            {
                var fields = new Dictionary<string, string>();
                foreach (var line in block.Split('\n'))
                {
                    int colon = line.IndexOf(':');
                    if (colon > 0 && !fields.ContainsKey(line.Substring(0, colon).Trim()))
                        fields[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
                }
                if (!fields.ContainsKey("processor"))
                    continue;
                fields.TryGetValue("physical id", out var package);
                if (seen.Add(package ?? ""))
                    yield return fields;
            }
        }

        // CPUID leaf 1 EDX feature bits as /proc/cpuinfo names them (bits 10 and 20 are reserved).
        static readonly string[] EdxFlags =
        {
            "fpu", "vme", "de", "pse", "tsc", "msr", "pae", "mce", "cx8", "apic", null, "sep", "mtrr", "pge", "mca", "cmov",
            "pat", "pse36", "pn", "clflush", null, "dts", "acpi", "mmx", "fxsr", "sse", "sse2", "ss", "ht", "tm", "ia64", "pbe",
        };

        static Dictionary<string, object> Processor(Dictionary<string, string> cpu)
        {
            string Field(string key) => cpu.TryGetValue(key, out var v) && v.Length > 0 ? v : null;
            var result = new Dictionary<string, object>
            {
                { "Name", Field("model name") },
                { "Manufacturer", Field("vendor_id") },
            };

            // ProcessorId is CPUID leaf 1 EDX then EAX (the signature), as 16 hex digits.
            if (uint.TryParse(Field("cpu family"), out var family) && uint.TryParse(Field("model"), out var model) &&
                uint.TryParse(Field("stepping"), out var stepping) && Field("flags") != null)
            {
                var flags = new HashSet<string>(Field("flags").Split(' '));
                uint edx = 0;
                for (int bit = 0; bit < 32; bit++)
                    if (EdxFlags[bit] != null && flags.Contains(EdxFlags[bit]))
                        edx |= 1u << bit;
                uint baseFamily = Math.Min(family, 0xF);
                uint eax = stepping | (model & 0xF) << 4 | baseFamily << 8 | (model >> 4) << 16 | (family - baseFamily) << 20;
                result["ProcessorId"] = edx.ToString("X8") + eax.ToString("X8");
            }

            // MaxClockSpeed is an integer in MHz.
            string maxKHz = null;
            try { maxKHz = File.ReadAllText("/sys/devices/system/cpu/cpu" + Field("processor") + "/cpufreq/cpuinfo_max_freq").Trim(); }
            catch (Exception) { }
            if (uint.TryParse(maxKHz, out var khz))
                result["MaxClockSpeed"] = khz / 1000;
            else if (double.TryParse(Field("cpu MHz"), NumberStyles.Float, CultureInfo.InvariantCulture, out var mhz))
                result["MaxClockSpeed"] = (uint)Math.Round(mhz);
            return result;
        }
    }

    public class ManagementObjectCollection : IEnumerable
    {
        readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ManagementObject
    {
        readonly string[] names;
        readonly Dictionary<string, object> values;

        internal ManagementObject(string[] names, Dictionary<string, object> values)
        {
            this.names = names;
            this.values = values;
        }

        public object this[string propertyName]
        {
            get
            {
                if (!names.Contains(propertyName, StringComparer.OrdinalIgnoreCase))
                    throw new ArgumentException("Not found: " + propertyName);
                return values.FirstOrDefault(kv => string.Equals(kv.Key, propertyName, StringComparison.OrdinalIgnoreCase)).Value;
            }
        }
    }
}
