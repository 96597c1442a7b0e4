using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.Win32;
using System.Windows;
using System.Management;
using System.Web;
using System.Deployment.Application;
using System.Web.Services;
using TORVALIX.Security.Cryptography;
using TORVALIX.Windows.Controls;
using TORVALIX.Web;

namespace TORVALIX.Security.Cryptography
{
	/// <summary>
	/// Binds a license file to this computer's hardware id. The file is signed by the activation
	/// service and stored encrypted with a date stamp used to notice a clock set back.
	/// </summary>
	public class LicenseManager
	{
        /// <summary>
        /// Latest local time seen. ReadLicense loads it from the file's last line, and WriteLicense
        /// only moves it forward.
        /// </summary>
        private static DateTime lastKnownGoodDate;

		public LicenseManager()
		{
		}

        /// <summary>
        /// (Re)authorize and/or check the authorization for this copy of the program.
        /// </summary>
        /// <param name="enableAuto">Enable automatic reauthorization if the authorization was found to be expired.</param>
        /// <param name="enableManual">Enable manual (dialog) reauthorization.</param>
        /// <returns>True if license is OK, false if not.</returns>
        public bool CheckLicenseReauth(bool enableAuto, bool enableManual)
        {
            string msg;

            bool ret = CheckLicense(out msg);

            if ((enableAuto) && (!ret))
            {
                // automatic reauthorization is enabled, let's do it
                try
                {
                    string name;
                    // Serial and name come from serial.txt, which is written after a successful
                    // activation. Without that file no automatic request is made.
                    string sn = ReadActivationInfo(out name);
                    if ((sn != "") && (name.Trim().Length > 0))
                    {
                        ret = RequestLicense(sn.Trim(), name.Trim(), true, out msg);
                    }
                }
                catch (Exception ex)
                {
                    // Failures only go to the console, and ret stays false.
                    System.Console.WriteLine("Exception: " + ex);
                }
            }

            if (enableManual && !ret)
            {
                if (ret)
                {
                    MessageDialog.Alert("Thank you for activating your kReader PC!");
                }
            }

            return ret;
        }

        /// <summary>
        /// Check the local PC's license for validity.
        /// </summary>
        /// <returns>true if license is good, false if bad, license not found, etc.</returns>
        public bool CheckLicense(out string message)
        {
            License license = ReadLicense();
            message = "";
            string type;
            bool by = true;

            // Checks run in order: signature, then hardware id, then expiry, then clock rollback.
            // expdate is parsed before any check, and a bad value throws out of this method.
            if (license == null)
            {
                message = "no license file was found";
                by = false;
            }
            else
            {
                // gather up license information
                DateTime exp = DateTime.Parse(license.GetValue("expdate"));

                // check license signature
                if (license.VerifySignature() != true)
                {
                    message = "the license signature could not be verified";
                    by = false;
                }
                else if (license.GetValue("hwid") != GetIdentifyingInfo(out type))
                {
                    message = "this computer is not authorized with the current license";
                    by = false;
                }
                else
                {      
                    // make sure the license is not expired
                    DateTime nt = System.DateTime.Now;
                    // Expiry is compared with UTC time, so expdate is read as UTC. A local time
                    // earlier than lastKnownGoodDate is then treated as the clock having been set
                    // back.
                    if (exp.CompareTo(nt.ToUniversalTime()) < 0)
                    {
                        message = "this license has expired";
                        by = false;
                    }
                    else if (System.DateTime.Now.CompareTo(lastKnownGoodDate) < 0)
                    {
                        // questionable dates found, deny the license
                        message = "there is a calendar date problem with this computer";
                        by = false;
                    }
                }
            }

            try
            {
                // Rewriting the file on success moves its date stamp forward to now. This is what
                // lets a later rollback be detected.
                if (by)
                {
                    // need to write the license file back out just to 
                    // update the datetime
                    WriteLicense(license);
                    // save it out to the registry for testing by the installer
                    RegistryKey reg = Registry.CurrentUser.CreateSubKey("SOFTWARE").CreateSubKey("TORVALIXReading").CreateSubKey("kReader");
                    // The registry value mirrors the result for the installer. Registry failures
                    // are ignored and never change the returned result.
                    reg.SetValue("testing", by);
                }
                else
                {
                    // clear out the info as needed
                    RegistryKey reg = Registry.CurrentUser.CreateSubKey("SOFTWARE").CreateSubKey("TORVALIXReading").CreateSubKey("kReader");
                    // With false, DeleteValue does not throw when the value is absent.
                    reg.DeleteValue("testing", false);
                }
            }
            catch { }

            return by;
        }

        /// <summary>
        /// Request a new license from the web service.
        /// </summary>
        /// <param name="serialNumber">Serial number.</param>
        /// <param name="name">Name for the license (usually the user).</param>
        /// <param name="autoFlag">If this is default license check (the typical case).</param>
        /// <param name="message">Output of any error messages from the call.</param>
        /// <returns>true if the license operation succeeded.</returns>
        public bool RequestLicense(string serialNumber, string name, bool autoFlag, out string message)
        {
            PostSubmitter post = new PostSubmitter();
            message = "";

            try
            {
                post.Url = LicenseVariables.activationUrl;
                string hwType;
                post.PostItems.Add("hwid", GetIdentifyingInfo(out hwType));
                post.PostItems.Add("hwtype", hwType);
                post.PostItems.Add("serial", serialNumber);
                // The "u" format is universal sortable time, yyyy-MM-dd HH:mm:ssZ.
                post.PostItems.Add("datetime", System.DateTime.Now.ToUniversalTime().ToString("u"));
                post.PostItems.Add("name", name);
                post.PostItems.Add("automatic", (autoFlag ? "1" : "0"));

                // check if this application is network deployed
                string version = "unknown";
                // Network deployments send their deployment version, other installs the fixed
                // programVersion.
                if (ApplicationDeployment.IsNetworkDeployed)
                {
                    ApplicationDeployment AD = ApplicationDeployment.CurrentDeployment;
                    version = AD.CurrentVersion.ToString();
                }
                else
                {
                    version = LicenseVariables.programVersion;
                }
                
                post.PostItems.Add("client_version", version);

                post.Type = PostSubmitter.PostTypeEnum.Post;
                string ret = post.Post();

                // Response layout: a status line that is "OK" on success, then a signature line,
                // then the license body. Any other status is returned in message with false.
                StringReader strReader = new StringReader(ret);
                message = strReader.ReadLine();
                if (message == "OK")
                {
                    // read in the package and save it
                    string sig = strReader.ReadLine();
                    string content = strReader.ReadToEnd();
                    License license = new License(sig, content);
                    
                    // validate the license
                    if (license.VerifySignature() == false)
                    {
                        // A license that fails verification is not written, so the existing
                        // license file stays in place.
                        MessageDialog.Alert("New license failed to verify.");
                        message = "Client license failed to verify";
                        return false;
                    }

                    // save it out to our directory
                    WriteLicense(license);

                    // write it out do the serial.txt file so we don't have
                    // to enter it in each time
                    WriteActivationInfo(serialNumber, name);

                    // save it out to the registry for testing by the installer
                    try
                    {
                        RegistryKey reg = Registry.CurrentUser.CreateSubKey("SOFTWARE").CreateSubKey("TORVALIXReading").CreateSubKey("kReader");
                        reg.SetValue("testing", true);
                    }
                    catch { }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are shown to the user and reported as false. message keeps any status
                // line already read.
                MessageDialog.Alert(string.Format("Exception during licensing: {0}", ex.Message));
            }

            return false;

        }

        /// <summary>
        /// Get the properties that constitute this computer's identity.
        /// The hash of this should always be the same for this computer.
        /// </summary>
        /// <returns>Identifying string.</returns>
        private string GetIdentifyingInfo(out string type)
        {
            // Sources are tried in a fixed order: volume serial of C:, then MAC, then CPU id.
            // Changing the order changes the id of machines already licensed, and CheckLicense
            // then rejects their files. An exception from a source is not caught, so a later
            // source is tried only after an empty string.
            string id;

            id = GetDriveID();
            if (id.Length > 0)
            {
                type = "drive";
                return id;
            }

            id = GetCurrentMacAddress();
            if (id.Length > 0)
            {
                type = "mac";
                return id;
            }

            id = GetProcessorID();
            if (id.Length > 0)
            {
                type = "cpu";
                return id;
            }

            type = "default";
            // Every machine with no id shares this value.
            return "no IDs found";
        }

        /// <summary>
        /// Get the serial ID string for the processor which is just the text baked onto the CPU chip.
        /// This is change-able in the BIOS but that's pretty rare, if not then the value is unique per system.
        /// </summary>
        /// <returns></returns>
        private string GetProcessorID()
        {
            string cpuInfo = string.Empty;
            // Only the first processor's id is used.
            ManagementClass mc = new ManagementClass("win32_processor");
            ManagementObjectCollection moc = mc.GetInstances();

            foreach (ManagementObject mo in moc)
            {
                if (cpuInfo == "")
                {
                    //Get only the first CPU's ID
                    cpuInfo = mo.Properties["processorID"].Value.ToString();
                    break;
                }
            }
            return cpuInfo;
        }

        /// <summary>
        /// Get the drive ID string.  This is the result of running "vol c:" on the Windows command line.
        /// </summary>
        /// <returns></returns>
        private string GetDriveID()
        {
            // The volume serial is assigned when the volume is formatted, so reformatting C:
            // changes this id.
            ManagementObject disk = new ManagementObject("win32_logicaldisk.deviceid=\"C:\"");
            disk.Get();

            string volumeSerial = disk["VolumeSerialNumber"].ToString();

            return volumeSerial;
        }

        /// <summary>
        /// location of our license mechanism, per-user directories
        /// </summary>
        /// <returns>the directory to look in</returns>
		private static string GetLicenseDirectory()
		{
            // Network deployments keep license files in the deployment's data directory, other
            // installs in the startup directory.
            if (ApplicationDeployment.IsNetworkDeployed)
            {
                ApplicationDeployment AD = ApplicationDeployment.CurrentDeployment;
                return AD.DataDirectory;
            }
            else
            {
                return TORVALIX.Configuration.Directories.Startup;
            }
        }

		private static string GetLicenseFilePath()
		{
			return Path.Combine(GetLicenseDirectory(), "license.dat");
		}

        /// <summary>
        /// reads in a license
        /// </summary>
        /// <returns>a license, or null</returns>
		public static License ReadLicense()
		{
			// Decrypted layout: a signature line, the license body lines, then a final
			// "LastDate=..." line. For "S\nA\nB\nLastDate=X" the split gives 4 lines and the body
			// is "A\nB".
			String lical = GetLicenseFilePath();
            try
            {
                if (File.Exists(lical))
                {
                    string all = Utilities.StringFromFile(lical);
                    // decrypts the license info first
                    string line = Encryption.SymDecrypt(all, LicenseVariables.symKey);

                    string[] lines = line.Split('\n');
                    string sig = lines[0];
                    // the last line holds the date stamp and is not part of the license body
                    string content = string.Join("\n", lines, 1, lines.Length-2);

                    // retrieves the current "last seen" date stamp in the license file
                    // this will help set the last known good date
                    string lastknowngoodline = lines[lines.Length - 1];
                    // Everything after the first '='.
                    string lastknowngoodval = lastknowngoodline.Substring(lastknowngoodline.IndexOf('=') + 1);  // extracts everything after equals sign to EOL
                    // WriteLicense writes this with the default DateTime format of the current
                    // culture, so both ends must use the same format.
                    lastKnownGoodDate = DateTime.Parse(lastknowngoodval);
                    return new License(sig, content);
                }
                return null;
            }
            catch (Exception ex)
            {
                // Any read, decrypt or parse failure is reported as no license.
                System.Console.WriteLine("Licensing Exception: {0}\n{1}", ex.Message, ex.Source);
                return null;
            }
		}

        /// <summary>
        /// Two lines, serial then name, in the order ReadActivationInfo reads them back.
        /// </summary>
        private void WriteActivationInfo(string sn, string name)
        {
            Utilities.StringToFile(Path.Combine(GetLicenseDirectory(), "serial.txt"),
                string.Format("{0}\n{1}", sn, name));
        }

        public static string ReadActivationInfo(out string name)
        {
            string sn = "";
            name = "";
            try
            {
                // Carriage returns are removed so CRLF line endings still split cleanly. A missing
                // file gives two empty strings. A file with one line gives the serial and an empty
                // name.
                string data = Utilities.StringFromFile(Path.Combine(GetLicenseDirectory(), "serial.txt")).Replace("\r", "");
                string[] arr = data.Split('\n');
                sn = arr[0];
                name = arr[1];
            }
            catch { }
            return sn;
        }

        private void WriteLicense(License l)
        {
            // update this now if needed
            if (DateTime.Now.CompareTo(lastKnownGoodDate) > 0)
            {
                lastKnownGoodDate = System.DateTime.Now;
            }

            // ReadLicense splits this layout back apart, so both must change together.
            string lictxt = string.Format("{0}\n{1}\nLastDate={2}", l.GetSignature(), l.content, lastKnownGoodDate);   // last known good date stamp, read back when the license is loaded
            var at = Encryption.SymEncrypt(lictxt, LicenseVariables.symKey);

            Utilities.StringToFile(GetLicenseFilePath(), at);
        }

        /// <summary>
        /// Computes the lowercase hexadecimal MD5 hash of a string.
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        private string GetMD5Hash(string input)
        {
            MD5 md5Hasher = MD5.Create();

            // Convert the input string to a byte array and compute the hash.
            byte[] data = md5Hasher.ComputeHash(Encoding.UTF8.GetBytes(input));

            // Create a new Stringbuilder to collect the bytes
            // and create a string.
            StringBuilder sBuilder = new StringBuilder();

            // Loop through each byte of the hashed data 
            // and format each one as a hexadecimal string.
            for (int i = 0; i < data.Length; i++)
            {
                sBuilder.Append(data[i].ToString("x2"));
            }

            // Return the hexadecimal string.
            return sBuilder.ToString();
        }

        /// <summary>
        /// Returns the MAC address of the first enabled network connection,
        /// or a hash of an empty string if none is found.
        /// </summary>
        /// <returns>A MAC address string</returns>
        private string GetCurrentMacAddress()
        {
            // Returns the first enabled adapter's MAC address as WMI reports it. With none found,
            // the MD5 of an empty string is returned, which is 32 hex characters and never empty.
            // So GetIdentifyingInfo does not reach the processor id after this.
            string temp = @"select * FROM Win32_NetworkAdapterConfiguration WHERE IPEnabled = 'TRUE'";
            ObjectQuery oquery = new ObjectQuery(temp);
            ManagementObjectSearcher searcher = new ManagementObjectSearcher(oquery);
            ManagementObjectCollection collection = searcher.Get();
            string macAddress = "";
            foreach (ManagementObject wmi in collection)
            {
                if (wmi["MACAddress"] != null)
                {
                    macAddress += wmi["MACAddress"].ToString();
                    return macAddress;
                }
            }
            return GetMD5Hash(macAddress);
        }
	} // end LicenseManager
}
