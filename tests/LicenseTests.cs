using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Xunit;

namespace bridazo.Tests
{
    public class LicenseTests
    {
        [Fact]
        public void SetLicenseKey_EmptyKeyStaysUnlicensed_UnknownKeyThrows()
        {
            // An empty key gives false and no exception.
            Assert.False(SDSigner.SetLicenseKey("user", "site", ""));
            Assert.Throws<Exception>(() => SDSigner.SetLicenseKey("user", "site", "XYZ-not-a-key"));
            // The unknown key has not left the library licensed.
            Assert.False(SDSigner.SetLicenseKey("user", "site", ""));
        }

        // An SRV key is checked against this machine's site key (and the licence server, which does
        // not answer here), an APP key against the entry assembly's; neither was made for them.
        [Theory]
        [InlineData("SRV")]
        [InlineData("APP")]
        public void SetLicenseKey_BoundKeyIsRefused_LibraryStaysUnlicensed(string kind)
        {
            // Key form: the kind prefix, then the Base64 of the JSON payload.
            string key = kind + Convert.ToBase64String(Encoding.UTF8.GetBytes("{\"PN\":\"BridaZo.lib\",\"Ver\":\"99\"}"));
            Assert.ThrowsAny<Exception>(() => SDSigner.SetLicenseKey("user", "site", key));
            // After the refusal an empty key still reports unlicensed.
            Assert.False(SDSigner.SetLicenseKey("user", "site", ""));
        }

        [Fact]
        public void GetServerBoundSiteKey_IsSha256OfThisMachinesIdentifiers()
        {
            // The BIOS date is put in WMI datetime form: "03/15/2020" becomes
            // "20200315000000.000000+000"; an unparsable date adds nothing.
            string bios = Dmi("bios_vendor") + Dmi("bios_version") + Dmi("product_serial") + DmiDate(Dmi("bios_date"));
            // "Base Board" is added only where the DMI folder exists.
            string board = Dmi("board_vendor") + (Directory.Exists(DmiDir) ? "Base Board" : "") + Dmi("board_serial");
            // The three labelled lines are joined with "\n" and hashed.
            string expected = Sha256("CPU >> " + CpuIdentifier() + "\nBIOS >> " + bios + "\nBASE >> " + board);

            Assert.Equal(expected, CiLicense.GetServerBoundSiteKey());
        }

        [Fact]
        public void GetNewServerBoundSiteKey_IsSha256OfBiosSerial_OrEmptyWithoutOne()
        {
            string serial = Dmi("product_serial");
            // No serial gives an empty key, not the hash of an empty string.
            Assert.Equal(serial == "" ? "" : Sha256(serial), CiLicense.GetNewServerBoundSiteKey());
        }

        [Fact]
        public void GetApplicationBoundSiteKey_IsSha256OfName_EmptyForNoName()
        {
            Assert.Equal(Sha256("MyApp"), CiLicense.GetApplicationBoundSiteKey("MyApp"));
            Assert.Equal("", CiLicense.GetApplicationBoundSiteKey(""));
            // Null is treated like an empty name.
            Assert.Equal("", CiLicense.GetApplicationBoundSiteKey(null));
        }

        // The licence server's hosts do not answer here: both checks come back with the
        // connectivity failure's empty error code, not the success (null).
        [Fact]
        public void CheckSiteKey_LicenceServerUnreachable_Refuses()
        {
            string siteKey = CiLicense.GetServerBoundSiteKey();
            // An empty string is the connectivity failure; success would be null.
            Assert.Equal("", SharedAPI.CheckSiteKey("user", "site", siteKey, "1.0"));
            Assert.Equal("", SharedAPI.CheckSiteKeyV2("user", "site", siteKey));
        }

        const string DmiDir = "/sys/class/dmi/id";

        static string Sha256(string s)
        {
            // Base64 of the 32-byte digest, 44 characters.
            using (var sha = SHA256.Create())
                return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(s)));
        }

        static string Dmi(string name)
        {
            // A missing or unreadable file counts as empty.
            try { return File.ReadAllText(Path.Combine(DmiDir, name)).Trim(); }
            catch (Exception) { return ""; }
        }

        static string DmiDate(string mmddyyyy) =>
            DateTime.TryParseExact(mmddyyyy, "MM/dd/yyyy", CultureInfo.InvariantCulture, DateTimeStyles.None, out var d)
                ? d.ToString("yyyyMMdd") + "000000.000000+000" : "";

        // WMI's order: ProcessorId (CPUID leaf 1 EDX and EAX) where the processor has one, else
        // name and clock speed.
        static string CpuIdentifier()
        {
            // Only the first processor's block, up to the first blank line.
            string block = File.ReadAllText("/proc/cpuinfo").Split(new[] { "\n\n" }, StringSplitOptions.None)[0];
            var f = new Dictionary<string, string>();
            foreach (var line in block.Split('\n').Where(l => l.Contains(':')))
            {
                string k = line.Substring(0, line.IndexOf(':')).Trim();
                // The first value for a key wins.
                if (!f.ContainsKey(k))
                    f[k] = line.Substring(line.IndexOf(':') + 1).Trim();
            }
            // Without "cpu family" and "flags" there is no ProcessorId to rebuild, so name and
            // speed are used.
            if (f.ContainsKey("cpu family") && f.ContainsKey("flags"))
            {
                var flags = f["flags"].Split(' ');
                // One name per EDX bit from bit 0 to 31; "-" marks bits with no flag, so they stay
                // 0.
                string edxBits = "fpu vme de pse tsc msr pae mce cx8 apic - sep mtrr pge mca cmov pat pse36 pn clflush - dts acpi mmx fxsr sse sse2 ss ht tm ia64 pbe";
                uint edx = 0, bit = 1;
                foreach (var name in edxBits.Split(' '))
                {
                    if (flags.Contains(name)) edx |= bit;
                    bit <<= 1;
                }
                uint family = uint.Parse(f["cpu family"]), model = uint.Parse(f["model"]), stepping = uint.Parse(f["stepping"]);
                // Families above 15 are stored as 15 plus an extended family.
                uint extFamily = family > 15 ? family - 15 : 0;
                // Extended family in bits 20-27, model high nibble 16-19, base family 8-11, model
                // low nibble 4-7, stepping 0-3: family 6, model 158, stepping 10 gives 000906EA.
                uint eax = extFamily << 20 | (model >> 4) << 16 | (family - extFamily) << 8 | (model & 15) << 4 | stepping;
                // EDX then EAX, 8 hex digits each, 16 in all.
                return edx.ToString("X8") + eax.ToString("X8");
            }
            f.TryGetValue("model name", out var cpuName);
            f.TryGetValue("vendor_id", out var vendor);
            string khz = "";
            // cpufreq gives the maximum in kHz; without it speed falls back to "cpu MHz".
            try { khz = File.ReadAllText("/sys/devices/system/cpu/cpu" + f["processor"] + "/cpufreq/cpuinfo_max_freq").Trim(); }
            catch (Exception) { }
            // kHz to whole MHz: 3600000 becomes 3600; "cpu MHz" is rounded instead.
            string speed = khz != "" ? (uint.Parse(khz) / 1000).ToString()
                : f.ContainsKey("cpu MHz") ? Math.Round(double.Parse(f["cpu MHz"], CultureInfo.InvariantCulture)).ToString() : "";
            // The model name, else the vendor, then the speed.
            return (cpuName ?? vendor ?? "") + speed;
        }
    }
}
