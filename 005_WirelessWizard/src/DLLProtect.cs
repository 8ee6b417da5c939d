using System;
using System.ComponentModel;
using Microsoft.Win32;
using WirelessWizard;

namespace WirelessWizard
{
    /// <summary>
    /// Checks run in this order: the stored paid marker, then a code entered in the dialog, then
    /// the compile-settings value, then the trial start date. Any path returning null means no
    /// license was granted.
    /// </summary>
    public class MyLicenseProvider : LicenseProvider
    {
        public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
        {
            // Declared outside the try so the outer catch can close it.
            RegistryKey subKey = null;
            try
            {
                //check in registry to see if the valid License is there
                subKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Advanced Wireless Technologies, Inc.", true);
                // Opened writable because the later steps write "magic" and "initDat". A missing
                // key ends the check with no license.
                if (subKey == null)
                {
                    System.Windows.Forms.MessageBox.Show("Please reinstall the Wi-Fi Access Manager application and get a valid license key from http://www.vendor.example!", "Program Alert", System.Windows.Forms.MessageBoxButtons.OK);
                    return null;
                }

                //check against our own License Check if it has been written before to the registry
                String magicValueInRegistry = "";
                String magicValue = (String)subKey.GetValue("magic");
                // A missing or empty "magic" value, or a failed decrypt, leaves
                // magicValueInRegistry empty, so the marker check falls through to the code
                // prompt.
                if (magicValue != null && magicValue.Length > 0)
                {
                    try
                    {
                        // These Decrypt arguments must match every Encrypt call in this method
                        // exactly, or stored values can no longer be read back.
                        magicValueInRegistry = EncDec.EncDec.Decrypt(magicValue, "YOUR_PASSPHRASE", "YOUR_SALT", "SHA1", 1, "YOUR_INIT_VECTOR", 256);
                    }
                    catch (Exception exDe)
                    {
                        //if the decryption fails, there probably a bug, so we should hard code that the user does not have access
                        magicValueInRegistry = "";
                    }
                }

                //check to see if it's a paying customer, if so, give them what they paid for
                if (magicValueInRegistry.CompareTo("YOUR_LICENSE_MARKER") == 0)
                {
                    subKey.Close();
                    return new RuntimeRegistryLicense(type);
                }

                String LI_CODE = "XXXX-XXXX-XXXX-XXXX";

                //if not a paying user, then see if the License code is been entered before
                FormLicCode f = new FormLicCode();
                f.ShowDialog();
                String licCodeEntered = f.LICCode;

                // The comparison is case-sensitive. On a match the encrypted marker is stored, so
                // later runs pass the first check without showing the dialog.
                if (String.Compare(LI_CODE, licCodeEntered) == 0)
                {
                    String encyptedMagicValue = EncDec.EncDec.Encrypt("YOUR_LICENSE_MARKER", "YOUR_PASSPHRASE", "YOUR_SALT", "SHA1", 1, "YOUR_INIT_VECTOR", 256);
                    subKey.SetValue("magic", encyptedMagicValue, RegistryValueKind.String);
                    subKey.Close();
                    return new RuntimeRegistryLicense(type);
                }

                //test to see if code jiting is enabled
                RegistryKey jitSubKey;
                int DontJITFlags0or1or2or4;
                // A missing .NET key or value makes the cast or GetValue throw. The catch then
                // lets the trial check go on.
                try
                {
                    jitSubKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", true);
                    DontJITFlags0or1or2or4 = (int)jitSubKey.GetValue("CLRCompileSettings");
                    if ((DontJITFlags0or1or2or4 & 7) > 0)
                    {
                        jitSubKey.Close();
                        subKey.Close();
                        return null;
                    }
                    jitSubKey.Close();
                }
                catch (Exception e2)
                {
                    //ignore this error
                }


                String daysSinceFirstTimeString = (String)subKey.GetValue("initDat");
                String daysSinceFirsttimeStringDecrypted = string.Empty;
                DateTime initalDate = DateTime.MaxValue;

                // Decrypt sits outside the inner try, so a decrypt failure reaches the outer catch
                // and returns null.
                if (daysSinceFirstTimeString != null && daysSinceFirstTimeString.Length > 0)
                {
                    //next is decrypt the InitialDate value from the registry
                    daysSinceFirsttimeStringDecrypted = EncDec.EncDec.Decrypt(daysSinceFirstTimeString, "YOUR_PASSPHRASE", "YOUR_SALT", "SHA1", 1, "YOUR_INIT_VECTOR", 256);
                    try
                    {
                        // Parse uses the current culture, matching the ToString() that wrote the
                        // value below. A value that will not parse expires the trial.
                        initalDate = DateTime.Parse(daysSinceFirsttimeStringDecrypted);
                    }
                    catch (Exception exFormat)
                    {
                        //if we can't parse it, the value has been tampered with
                        RegistryKey hardclrKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", true);
                        hardclrKey.SetValue("CLRCompileSettings", 0x0005, RegistryValueKind.DWord);
                        hardclrKey.Close();

                        //expire the date
                        String setRegistryValueAtZero = "4/17/1900 2:22:48 PM";
                        String encZero = EncDec.EncDec.Encrypt(setRegistryValueAtZero, "YOUR_PASSPHRASE", "YOUR_SALT", "SHA1", 1, "YOUR_INIT_VECTOR", 256);
                        subKey.SetValue("initDat", encZero, RegistryValueKind.String);
                        subKey.Close();
                        //exit with saying "trial has expire.. get a paid version"
                        System.Windows.Forms.MessageBox.Show("The trial license for this application has expired, please get a new version of software and a new license key from http://www.vendor.example.", "Program Alert", System.Windows.Forms.MessageBoxButtons.OK);
                        return null;
                    }
                }
                else
                {
                    // Year 1776 is the first-run marker, used when no start date has been stored
                    // yet.
                    initalDate = new DateTime(1776, 11, 21, 3, 23, 31);
                }

                //once the date is valid, 
                if (initalDate.Year == 1776)//if this is the first time the program is run (and has not been broken into)
                {
                    //write the time to the registry
                    DateTime timeNow = DateTime.Now;
                    // Written with the current culture's format and read back with DateTime.Parse
                    // under the same rule.
                    String timeString = timeNow.ToString();
                    String encryptedTimeString = EncDec.EncDec.Encrypt(timeString, "YOUR_PASSPHRASE", "YOUR_SALT", "SHA1", 1, "YOUR_INIT_VECTOR", 256);
                    subKey.SetValue("initDat", encryptedTimeString, RegistryValueKind.String);
                    subKey.Close();

                    //set the value again to disable the hard setting
                    try
                    {
                        RegistryKey enablejitKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", true);
                        enablejitKey.SetValue("CLRCompileSettings", 0x0120, RegistryValueKind.DWord);
                        enablejitKey.Close();
                    }
                    catch (Exception ernk)
                    {
                        //Ignore this error
                    }

                    //allow license to allow the user to give it a test drive
                    return new RuntimeRegistryLicense(type);
                }
                else //otherwise, let's just check to see if the trail has expired or not
                {
                    if (initalDate.Year == 1900)//tested and it migth have been expired
                    {
                        System.Windows.Forms.MessageBox.Show("The trial license for this application has expired, please get a new version of software and a new license key from http://www.vendor.example.", "Program Alert", System.Windows.Forms.MessageBoxButtons.OK);
                        return null;
                    }
                    DateTime timeNow = System.DateTime.Now;
                    TimeSpan timeLapse = timeNow-initalDate;
                    // A negative span, meaning the clock is earlier than the stored start, also
                    // expires. For example, 120.5 days elapsed expires, while exactly 120 still
                    // passes.
                    if (timeLapse.TotalDays > 120 || timeLapse.TotalDays < 0)
                    {

                        //test to make sure the user has not meddle with the trial license requirement
                        RegistryKey hardclrKey;
                        try
                        {
                            hardclrKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\.NETFramework", true);
                            hardclrKey.SetValue("CLRCompileSettings", 0x0005, RegistryValueKind.DWord);
                            hardclrKey.Close();
                        }
                        catch (Exception ernk)
                        {
                            //Ignore this error
                        }

                        //expire the date
                        String setRegistryValueAtZero = "4/17/1900 2:22:48 PM";
                        String encZero = EncDec.EncDec.Encrypt(setRegistryValueAtZero, "YOUR_PASSPHRASE", "YOUR_SALT", "SHA1", 1, "YOUR_INIT_VECTOR", 256);
                        subKey.SetValue("initDat", encZero, RegistryValueKind.String);
                        subKey.Close();
                        //exit with saying "trial has expire.. get a paid version"
                        System.Windows.Forms.MessageBox.Show("The 120-day trial license for this application has expired, please get a new version of software and a new license key from http://www.vendor.example.", "Program Alert", System.Windows.Forms.MessageBoxButtons.OK);
                        return null;
                    }
                    else //in this case, we are within the time frame of trial license
                    {
                        subKey.Close();
                        return new RuntimeRegistryLicense(type);
                    }
                }
            }
            catch (Exception e)//exception when opening the subkey or reading its values
            {
                // Any exception from the steps above ends here and then falls through to the final
                // message, so the user sees two boxes.
                if (subKey != null)
                    subKey.Close();
                System.Windows.Forms.MessageBox.Show("Exception when checking license");
            }
            //toast if all the code above failed to let the user to move forward
            System.Windows.Forms.MessageBox.Show("Could not find a valid license key, program will exit. Please get a new version of software and a new license key from http://www.vendor.example.", "Program Alert", System.Windows.Forms.MessageBoxButtons.OK);
            return null;
        }
    }
    public class RuntimeRegistryLicense : License
    {
        private Type type;
        /// <summary>
        /// A null type is rejected up front because LicenseKey reads type.GUID.
        /// </summary>
        public RuntimeRegistryLicense(Type type)
        {
            if (type == null)
                throw new NullReferenceException("The licensed type reference may not be null.");
            this.type = type;
        }
        public override string LicenseKey
        {
            // The key is the licensed type's GUID, so it is the same on every install.
            get { return type.GUID.ToString(); }
        }
        public override void Dispose()
        {
        }
    }
}
