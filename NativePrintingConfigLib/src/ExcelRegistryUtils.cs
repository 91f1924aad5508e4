using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NativePrintingConfigLib
{
    public class ExcelRegistryUtils
    {
        #region Private Static Members ...

        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static void processKeyPart1()
        {
            if (Type.GetTypeFromProgID("Word.Application") == null && Type.GetTypeFromProgID("Excel.Application") == null && Type.GetTypeFromProgID("PowerPoint.Application") == null)
            {
                logger.Error("Microsoft Office has not been installed.");
                return;
            }

            RegistryKey rkInstallRoot;
            HashSet<string> officeVersionSet = new HashSet<string>();

            List<RegistryKey> listHklmOffice = new List<RegistryKey>();
            if (Environment.Is64BitOperatingSystem)
            {
                listHklmOffice.Add(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node\Microsoft\Office", false));
            }
            listHklmOffice.Add(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Office", false));

            foreach (var rkOffice in listHklmOffice)
            {
                if (rkOffice != null)
                {
                    string[] strVersionArray = rkOffice.GetSubKeyNames();
                    foreach (string strVersionItem in strVersionArray)
                    {
                        rkInstallRoot = rkOffice.OpenSubKey(string.Format(@"{0}\Common\InstallRoot", strVersionItem), false);
                        if (rkInstallRoot != null && rkInstallRoot.GetValue("Path") != null)
                        {
                            officeVersionSet.Add(strVersionItem);
                        }
                        if (rkInstallRoot != null) rkInstallRoot.Close();
                        rkInstallRoot = rkOffice.OpenSubKey(string.Format(@"{0}\Word\InstallRoot", strVersionItem), false);
                        if (rkInstallRoot != null && rkInstallRoot.GetValue("Path") != null)
                        {
                            officeVersionSet.Add(strVersionItem);
                        }
                        if (rkInstallRoot != null) rkInstallRoot.Close();
                        rkInstallRoot = rkOffice.OpenSubKey(string.Format(@"{0}\Excel\InstallRoot", strVersionItem), false);
                        if (rkInstallRoot != null && rkInstallRoot.GetValue("Path") != null)
                        {
                            officeVersionSet.Add(strVersionItem);
                        }
                        if (rkInstallRoot != null) rkInstallRoot.Close();
                        rkInstallRoot = rkOffice.OpenSubKey(string.Format(@"{0}\PowerPoint\InstallRoot", strVersionItem), false);
                        if (rkInstallRoot != null && rkInstallRoot.GetValue("Path") != null)
                        {
                            officeVersionSet.Add(strVersionItem);
                        }
                        if (rkInstallRoot != null) rkInstallRoot.Close();
                    }
                    rkOffice.Close();
                }
            }

            if (officeVersionSet.Count == 0)
            {
                logger.Error("Microsoft Office has not been installed.");
                return;
            }

            List<RegistryKey> listHkcu = new List<RegistryKey>();
            listHkcu.Add(Registry.CurrentUser.OpenSubKey(@"Software", true));
            try
            {
                listHkcu.Add(Registry.Users.OpenSubKey(@".DEFAULT\Software", true));
            }
            catch { }


            foreach (string strOfficeVersion in officeVersionSet)
            {
                foreach (var rk in listHkcu)
                {
                    if (rk != null)
                    {
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\Common", strOfficeVersion)), "QMEnable", 0, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\Common\General", strOfficeVersion)), "ShownFirstRunOptin", 1, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\Common\General", strOfficeVersion)), "ShownFileFmtPrompt", 1, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\Common\Internet", strOfficeVersion)), "UseOnlineContent", 0, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\Common\PTWatson", strOfficeVersion)), "PTWOptIn", 0, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\FirstRun", strOfficeVersion)), "BootedRTM", 1, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\FirstRun", strOfficeVersion)), "disablemovie", 1, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\Excel\Options", strOfficeVersion)), "FullCalcOnLoadOldFile", 0, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\Excel\Security", strOfficeVersion)), "ExtensionHardening", 0, RegistryValueKind.DWord);
                        RegistryUtils.SetSubKeyValue(rk.CreateSubKey(string.Format(@"Microsoft\Office\{0}\Excel\Security\FileValidation", strOfficeVersion)), "EnableOnLoad", 0, RegistryValueKind.DWord);
                    }
                }
            }
            foreach (var rk in listHkcu)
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
