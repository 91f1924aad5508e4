using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace NativePrintingConfigLib
{
    public class AcrobatRegistryUtils
    {
        #region Private Static Members ...

        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static void processKeyPart1()
        {
            if (Type.GetTypeFromProgID("AcroExch.Document") == null)
            {
                logger.Error("Adobe Reader/Acrobat has not been installed.");
                return;
            }

            RegistryKey rkAppPath;
            List<string> listAcroVersion = new List<string>();
            List<string> listAdobeVersion = new List<string>();
            Dictionary<string, List<string>> dictAdobeProducts = new Dictionary<string, List<string>>();
            dictAdobeProducts.Add("Acrobat Reader", listAcroVersion);
            dictAdobeProducts.Add("Adobe Acrobat", listAdobeVersion);
            foreach (KeyValuePair<string, List<string>> kv in dictAdobeProducts)
            {
                List<RegistryKey> listHklmAdobe = new List<RegistryKey>();
                if (Environment.Is64BitOperatingSystem)
                {
                    listHklmAdobe.Add(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Adobe\" + kv.Key, false));
                }
                listHklmAdobe.Add(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Adobe\" + kv.Key, false));

                foreach (var rk in listHklmAdobe)
                {
                    if (rk != null)
                    {
                        string[] strVersionArray = rk.GetSubKeyNames();
                        foreach (string strVersionItem in strVersionArray)
                        {
                            rkAppPath = rk.OpenSubKey(string.Format("{0}\\InstallPath", strVersionItem), false);
                            if (rkAppPath != null && rkAppPath.GetValue("") != null)
                            {
                                kv.Value.Add(strVersionItem);
                            }
                            if (rkAppPath != null) rkAppPath.Close();
                        }
                        rk.Close();
                    }
                }
            }
            if (listAcroVersion.Count == 0 && listAdobeVersion.Count == 0)
            {
                logger.Error("Adobe Reader/Acrobat has not been installed.");
                return;
            }

            List<RegistryKey> listHkcu = new List<RegistryKey>();
            listHkcu.Add(Registry.CurrentUser.OpenSubKey(@"Software", true));
            try
            {
                listHkcu.Add(Registry.Users.OpenSubKey(@".DEFAULT\Software", true));
            }
            catch { }
            List<RegistryKey> listHklm = new List<RegistryKey>();
            try
            {
                listHklm.Add(Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true));
                listHklm.Add(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node", true));
            }
            catch { }


            foreach (KeyValuePair<string, List<string>> kv in dictAdobeProducts)
            {
                foreach (string strVersionItem in kv.Value)
                {
                    foreach (var rk in listHkcu)
                    {
                        if (rk != null)
                        {
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\Accessibility", kv.Key, strVersionItem)), "bCheckReadMode", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\Accessibility", kv.Key, strVersionItem)), "iWizardRun", 0, RegistryValueKind.DWord);

                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\AdobeViewer", kv.Key, strVersionItem)), "EULA", 1, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\AdobeViewer", kv.Key, strVersionItem)), "TrustedMode", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\Privileged", kv.Key, strVersionItem)), "bProtectedMode", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\Security\cDigSig", kv.Key, strVersionItem)), "iImportAddressBook", 2, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\Security\cDigSig\cAdobeDownload", kv.Key, strVersionItem)), "bAskBeforeInstalling", 1, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\Security\cDigSig\cAdobeDownload", kv.Key, strVersionItem)), "bLoadSettingsFromURL", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\TrustManager", kv.Key, strVersionItem)), "bEnhancedSecurityInBrowser", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\TrustManager", kv.Key, strVersionItem)), "bEnhancedSecurityStandalone", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\TrustManager", kv.Key, strVersionItem)), "iProtectedView", 0, RegistryValueKind.DWord);
                        }
                    }

                    foreach (var mrk in listHklm)
                    {
                        if (mrk != null)
                        {
                            RegistryUtils.SetSubKeyValue(mrk.CreateSubKey(string.Format(@"Policies\Adobe\{0}\{1}\FeatureLockDown", kv.Key, strVersionItem)), "bCommercialPDF", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(mrk.CreateSubKey(string.Format(@"Policies\Adobe\{0}\{1}\FeatureLockDown", kv.Key, strVersionItem)), "bProtectedMode", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(mrk.CreateSubKey(string.Format(@"Policies\Adobe\{0}\{1}\FeatureLockDown", kv.Key, strVersionItem)), "bPurchaseAcro", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(mrk.CreateSubKey(string.Format(@"Policies\Adobe\{0}\{1}\FeatureLockDown", kv.Key, strVersionItem)), "bShowEbookMenu", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(mrk.CreateSubKey(string.Format(@"Policies\Adobe\{0}\{1}\FeatureLockDown", kv.Key, strVersionItem)), "bUpdater", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(mrk.CreateSubKey(string.Format(@"Policies\Adobe\{0}\{1}\FeatureLockDown", kv.Key, strVersionItem)), "bUsageMeasurement", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(mrk.CreateSubKey(string.Format(@"Policies\Adobe\{0}\{1}\FeatureLockDown", kv.Key, strVersionItem)), "iProtectedView", 0, RegistryValueKind.DWord);
                            RegistryUtils.SetSubKeyValue(mrk.CreateSubKey(string.Format(@"Adobe\{0}\{1}\AdobeViewer", kv.Key, strVersionItem)), "EULA", 1, RegistryValueKind.DWord);
                        }
                    }
                }
            }
            foreach (var rk in listHkcu.Concat(listHklm))
            {
                if (rk != null) rk.Close();
            }
        }
        #endregion

        #region Public Static Member ...

        public static void ProcessRegistryKeys()
        {
            processKeyPart1();
        }
        #endregion
    }
}
