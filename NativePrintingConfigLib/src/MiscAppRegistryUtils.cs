using log4net;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Reflection;

namespace NativePrintingConfigLib
{
    public class MiscAppRegistryUtils
    {
        #region Private Static Members ...

        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private static void processKeyPart1()
        {
            List<RegistryKey> listHkcu = new List<RegistryKey>();
            listHkcu.Add(Registry.CurrentUser.OpenSubKey(@"Software", true));

            try
            {
                listHkcu.Add(Registry.Users.OpenSubKey(@".DEFAULT\Software", true));
            }
            catch { }

            foreach (var regKey in listHkcu)
            {
                if (regKey != null)
                {
                    RegistryUtils.SetSubKeyValue(regKey.CreateSubKey(@"Microsoft\NotePad"), "szHeader", "", RegistryValueKind.String);
                    RegistryUtils.SetSubKeyValue(regKey.CreateSubKey(@"Microsoft\NotePad"), "szTrailer", "", RegistryValueKind.String);
                    RegistryUtils.SetSubKeyValue(regKey.CreateSubKey(@"Microsoft\Internet Explorer\PageSetup"), "header", "", RegistryValueKind.String);
                    RegistryUtils.SetSubKeyValue(regKey.CreateSubKey(@"Microsoft\Internet Explorer\PageSetup"), "footer", "", RegistryValueKind.String);
                    regKey.Close();
                }
            }

            List<RegistryKey> listHklm = new List<RegistryKey>();

            try
            {
                listHklm.Add(Registry.LocalMachine.OpenSubKey(@"SOFTWARE", true));
                listHklm.Add(Registry.LocalMachine.OpenSubKey(@"SOFTWARE\WOW6432Node", true));
            }
            catch { }

            foreach (var regKey in listHklm)
            {
                if (regKey != null)
                {
                    RegistryUtils.SetSubKeyValue(regKey.CreateSubKey(@"Policies\Microsoft\Windows\Explorer"), "NoNewAppAlert", 1, RegistryValueKind.DWord);
                    regKey.Close();
                }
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
