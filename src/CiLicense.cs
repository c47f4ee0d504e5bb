/*
 * Derives machine-bound and application-bound keys by reading hardware properties through WMI,
 * hashing the text with SHA-256 and returning the digest as Base64. GetServerBoundSiteKey joins
 * processor, BIOS and baseboard values into one labelled, newline-separated string.
 * GetNewServerBoundSiteKey uses only the BIOS serial number, and GetApplicationBoundSiteKey hashes
 * a caller-supplied name. Every hardware read goes through identifier, which returns an empty
 * string instead of throwing, so a missing property shortens the hashed input rather than failing
 * the call.
 */
using System;
using System.Management;
using System.Security.Cryptography;
using System.Text;

namespace bridazo
{
    public static class CiLicense
    {
        public static string GetServerBoundSiteKey()
        {
            
            // The labels and newlines are part of the hashed text, so renaming a label or
            // reordering the three sections changes the key for the same machine.
            string _strServerBoundCode = "CPU >> " + cpuId() + "\n" +
            "BIOS >> " + biosId() + "\n" +
            "BASE >> " + baseId();
            if (string.IsNullOrEmpty(_strServerBoundCode))
                return "";
            using (var sha256Hash = SHA256.Create())
            {                
                var hashedBytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(_strServerBoundCode));
                // SHA-256 yields 32 bytes, which always encode to a 44-character Base64 string
                // ending in one '=' pad.
                string _strSHA256 = Convert.ToBase64String(hashedBytes);
                return _strSHA256;
            }
        }

        public static string GetNewServerBoundSiteKey()
        {
            
            string _strServerBoundCode = GetBiosSerialNo();
            // identifier returns an empty serial when WMI fails or the property is absent, and
            // that case yields an empty key rather than the hash of an empty string.
            if (string.IsNullOrEmpty(_strServerBoundCode))
                return "";
            using (var sha256Hash = SHA256.Create())
            {                
                var hashedBytes = sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(_strServerBoundCode));
                string _strSHA256 = Convert.ToBase64String(hashedBytes);
                return _strSHA256;
            }
        }

        public static string GetApplicationBoundSiteKey(string AssemblyName)
        {
            // Null or empty names return an empty string; otherwise the UTF-8 bytes of the name
            // are the whole hash input, so this key depends on no hardware.
            if (string.IsNullOrEmpty(AssemblyName))
                return "";
            using (var sha256Hash = SHA256.Create())
            {
                var hashedBytes =  sha256Hash.ComputeHash(Encoding.UTF8.GetBytes(AssemblyName));
                string _strSHA256 = Convert.ToBase64String(hashedBytes);
                return _strSHA256;
            }
        }

        private static string GetBiosSerialNo()
        {
            string _strBiosbound = "";
            try
            {
                
                if (string.IsNullOrEmpty(_strBiosbound))
                    _strBiosbound = identifier("Win32_BIOS", "SerialNumber");
                else
                    _strBiosbound += identifier("Win32_BIOS", "SerialNumber");
            }
            catch
            {
            }
            return _strBiosbound;
        }
               
        /// <summary>
        /// Takes the property from the first instance of the WMI class whose value converts to a
        /// non-empty string, then stops; a failed query, or a null property whose ToString throws,
        /// leaves the result empty instead of raising.
        /// </summary>
        private static string identifier(string wmiClass, string wmiProperty)
        {
            string _strResult = "";
            try
            {
                ManagementClass mc = new ManagementClass(wmiClass);
                ManagementObjectCollection moc = mc.GetInstances();
                foreach (ManagementObject mo in moc)
                    if (_strResult == "")
                        try
                        {
                            _strResult = mo[wmiProperty].ToString();
                            break;
                        }
                        catch
                        {
                        }
            }
            catch
            {
            }
            return _strResult;
        }

        /// <summary>
        /// Gets unique processor id
        /// </summary>
        private static string cpuId()
        {
            //Uses first CPU identifier available in order of preference
            //Don't get all identifiers, as very time consuming
            string _strRetVal = identifier("Win32_Processor", "UniqueId");
            if (_strRetVal == "") //If no UniqueID, use ProcessorID
            {
                _strRetVal = identifier("Win32_Processor", "ProcessorId");
                if (_strRetVal == "") //If no ProcessorId, use Name
                {
                    _strRetVal = identifier("Win32_Processor", "Name");
                    if (_strRetVal == "") //If no Name, use Manufacturer
                    {
                        _strRetVal = identifier("Win32_Processor", "Manufacturer");
                    }
                    //Add clock speed for extra security
                    _strRetVal += identifier("Win32_Processor", "MaxClockSpeed");
                }
            }
            // Clock speed is appended only on the Name/Manufacturer path: with UniqueId and
            // ProcessorId both empty and Name "X", the result is "X" plus MaxClockSpeed, but a
            // non-empty ProcessorId is returned alone.
            return _strRetVal;
        }
        //BIOS Identifier
        private static string biosId()
        {
            // The six BIOS values are concatenated with no separator, so empty ones drop out and
            // the boundaries between values cannot be recovered from the string.
            return identifier("Win32_BIOS", "Manufacturer")
                + identifier("Win32_BIOS", "SMBIOSBIOSVersion")
                + identifier("Win32_BIOS", "IdentificationCode")
                + identifier("Win32_BIOS", "SerialNumber")
                + identifier("Win32_BIOS", "ReleaseDate")
                + identifier("Win32_BIOS", "Version");
        }

        //Motherboard ID
        private static string baseId()
        {
            // The four baseboard values are likewise joined without separators, in model,
            // manufacturer, name, serial order.
            return identifier("Win32_BaseBoard", "Model")
            + identifier("Win32_BaseBoard", "Manufacturer")
            + identifier("Win32_BaseBoard", "Name")
            + identifier("Win32_BaseBoard", "SerialNumber");
        }
    }
}
