/*
 * Finds the command that opens images in IrfanView and registers that command plus " /print" as
 * the shell print verb for a fixed set of image extensions. ProcessRegistryKeys reads the open
 * command and first checks that HKEY_CLASSES_ROOT is writable. For each extension it then gathers
 * class keys from the current user's Explorer FileExts entry and from HKLM SOFTWARE\Classes, and
 * writes shell\print\command under each one. After that it writes the same value under five fixed
 * ProgIDs. RemoveRegistryKeys walks only the per-user class keys and deletes their shell\print
 * subtree. The gathering methods return open keys, and their callers close them.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;


namespace NativePrintingConfigLib
{
    public class IrfanViewUtils
    {
        /// <summary>
        /// Logger named after the declaring type, found by reflection, so log lines carry this
        /// class's full name.
        /// </summary>
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Reads the default value of HKLM SOFTWARE\Classes\IrfanView\shell\open\command through a
        /// read-only key. It returns null only when that key is absent; a key that exists but has
        /// no default value yields an empty string, because String.Empty is passed as the fallback
        /// to GetValue.
        /// </summary>
        public static string GetIrfanViewOpenCommandPath()
        {            
            RegistryKey irfanViewOpenCommand = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Classes\IrfanView\shell\open\command", false);
            if (irfanViewOpenCommand != null)
            {
                string openCommand = irfanViewOpenCommand.GetValue(
                    String.Empty, String.Empty,
                    RegistryValueOptions.None).ToString();
                irfanViewOpenCommand.Close();
                return openCommand;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// It will go through all registry keys related to extensions() and try to find the the shell/print/command subkey.
        /// And then it will change the (default) value of shell/print/command subkey to the corresponding "irfanview path".
        /// </summary>
        public static void ProcessRegistryKeys()
        {
            logger.Debug("Start ProcessRegistryKeys");
            // RemoveRegistryKeys has its own copy of these seven extensions, and removal only
            // reaches the extensions in that copy.
            List<string> extensions = new List<string>
            {
                ".jpg",
                ".jpeg",
                ".gif",
                ".png",
                ".bmp",
                ".tiff",
                ".tif"
            };

            // A null result is only logged here, whereas RemoveRegistryKeys throws in the same
            // case.
            string irfanViewOpenCommandPath = GetIrfanViewOpenCommandPath();

            if (irfanViewOpenCommandPath != null)
            {
                // Opening HKCR\* for writing serves as a write-access probe: without the rights it
                // throws, and the method logs the error and returns before writing any key.
                try
                {
                    RegistryKey userClasses = Registry.ClassesRoot.OpenSubKey("*", true);
                    if (userClasses != null) userClasses.Close();
                }
                catch(Exception ex)
                {
                    logger.Error(ex.Message);
                    return;
                }
                
                logger.DebugFormat("irfanViewOpenCommandPath: {0}", irfanViewOpenCommandPath);
                // Example: an open command of "X:\viewer.exe" "%1" becomes "X:\viewer.exe" "%1"
                // /print, so the file argument stays before the switch.
                string irfanViewOpenCommandPathPrintValue = string.Format("{0} /print", irfanViewOpenCommandPath);
                logger.DebugFormat("irfanViewOpenCommandPathPrintValue: {0}", irfanViewOpenCommandPathPrintValue);

                foreach (var ext in extensions)
                {
                    logger.DebugFormat("extension: {0}", ext);
                    // Each extension is handled in full, per-user keys first and then machine
                    // keys, before the fixed ProgIDs are written.
                    addIrfanViewRegistryForPrint(ext, irfanViewOpenCommandPathPrintValue);
                }

                // Runs after the per-extension loop and writes the print command under fixed
                // ProgIDs whether or not any extension resolved to them.
                addDefaultIrfanViewPrintRegistryValues(irfanViewOpenCommandPathPrintValue);
            }
            else
            {
                logger.Error("IrfanView has not been installed.");
            }
        }

        /// <summary>
        /// Deletes the print verb only from the class keys reached through the current user's
        /// FileExts entries. Class keys found through HKLM, and the fixed ProgIDs written by
        /// addDefaultIrfanViewPrintRegistryValues, are left unchanged. The method throws when no
        /// IrfanView open-command key exists, so nothing is removed in that case.
        /// </summary>
        public static void RemoveRegistryKeys()
        {
            List<string> extensions = new List<string>
            {
                ".jpg",
                ".jpeg",
                ".gif",
                ".png",
                ".bmp",
                ".tiff",
                ".tif"
            };

            string irfanViewOpenCommandPath = GetIrfanViewOpenCommandPath();
            if (irfanViewOpenCommandPath != null)
            {                
                foreach (var ext in extensions)
                {
                    removeIrfanViewRegistryForPrint(ext);
                }
            }
            else
            {
                throw new Exception("IrfanView has not been installed.");
            }
        }

        /// <summary>
        /// 파일 형식에 대한 기본값에서 앱 이름자 값을 읽음
        /// </summary>
        public static List<RegistryKey> GetDefaultLocalMachineRegAssociatedFiles(string fileType)
        {
            // Resolves an extension to writable HKEY_CLASSES_ROOT keys through HKLM
            // SOFTWARE\Classes\<ext>. It first uses the key's default value, or the ProgID value
            // when the default is null or empty. It then adds every named value under
            // OpenWithProgids. Names that cannot be opened in HKCR are skipped, and duplicates are
            // not removed, so one class can appear twice. When the extension key is missing the
            // list is empty. The caller owns every returned key and must close it.
            List<RegistryKey> classesKeys = new List<RegistryKey>();
            string subKeyPath = string.Format(@"SOFTWARE\Classes\{0}", fileType);
            logger.DebugFormat("get {0}", subKeyPath);
            // The key is opened with write access even though it is only read, so this call needs
            // write rights under HKLM.
            RegistryKey filetype = Registry.LocalMachine.OpenSubKey(subKeyPath, true);            
            if (filetype != null)
            {
                logger.DebugFormat("get {0} ok", subKeyPath);
                logger.DebugFormat("going to get default app value {0}", "");
                // An empty name reads the key's unnamed default value, which for an extension key
                // names its class.
                object defaultAppValue = filetype.GetValue("");                
                if (defaultAppValue != null && defaultAppValue.ToString() != "")
                {
                    logger.DebugFormat("default app value {0}", defaultAppValue.ToString());
                    RegistryKey classesKey = Registry.ClassesRoot.OpenSubKey(defaultAppValue.ToString(), true);
                    if (classesKey != null)
                    {
                        logger.DebugFormat("can open the sub key {0}", defaultAppValue.ToString());
                        classesKeys.Add(classesKey);
                    }
                }
                else
                {
                    logger.Debug("cannot get _defaultapp value");

                    logger.Debug("get ProgID");
                    // ProgID is consulted only when the default value is missing or empty, so at
                    // most one of the two ever adds a key.
                    defaultAppValue = filetype.GetValue("ProgID");
                    if (defaultAppValue != null && defaultAppValue.ToString() != "")
                    {
                        logger.DebugFormat("get ProgID value : {0}", defaultAppValue.ToString());
                        RegistryKey classesKey = Registry.ClassesRoot.OpenSubKey(defaultAppValue.ToString(), true);
                        if (classesKey != null)
                        {
                            logger.DebugFormat("can open the sub key {0}", defaultAppValue.ToString());
                            classesKeys.Add(classesKey);
                        }
                    }
                }

                // Example: OpenWithProgids holding value names pngfile and Paint.Picture adds
                // HKCR\pngfile and HKCR\Paint.Picture when both exist.
                string[] namesOfSubKeys = filetype.GetSubKeyNames();
                logger.DebugFormat("Next get subkey names count: {0}", namesOfSubKeys.Length);
                for (int i = 0; i < namesOfSubKeys.Length; i++)
                {
                    logger.DebugFormat("#{0} subkey name: {1}", i, namesOfSubKeys[i]);
                    // The match ignores case because registry key names are case-insensitive.
                    if (string.Equals(namesOfSubKeys[i], "OpenWithProgids", StringComparison.OrdinalIgnoreCase))
                    {
                        logger.DebugFormat("equals to OpenWithProgids", i, namesOfSubKeys[i]);
                        RegistryKey regKeyName = filetype.OpenSubKey(namesOfSubKeys[i], true);
                        string[] namesOfValues = regKeyName.GetValueNames();

                        logger.DebugFormat("values names count: {0}", namesOfValues.Length);
                        for (int j = 0; j < namesOfValues.Length; j++)
                        {
                            logger.DebugFormat("#{0} subkey name: {1}", j, namesOfValues[j]);                            
                            // The unnamed default value also shows up as an empty name and is not
                            // a ProgID.
                            if (namesOfValues[j] == "") continue;
                            RegistryKey classesKey = Registry.ClassesRoot.OpenSubKey(namesOfValues[j], true);
                            if (classesKey != null)
                            {
                                logger.DebugFormat("can open the sub key {0}", namesOfValues[j]);
                                classesKeys.Add(classesKey);
                            }
                        }
                        regKeyName.Close();
                    }                    
                }
                // Only the extension key is closed here; the class keys in the list stay open for
                // the caller.
                filetype.Close();
            }
            return classesKeys;
        }

        public static List<RegistryKey> GetDefaultCurrentUserRegAssociatedFiles(string fileType)
        {
            // Follows the same steps as the HKLM variant, but starts from HKCU
            // Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\<ext>. Every name found
            // there is still resolved against HKEY_CLASSES_ROOT. Returned keys are open and
            // writable, and the caller must close them.
            List<RegistryKey> classesKeys = new List<RegistryKey>();
            string subKeyPath = string.Format(@"Software\Microsoft\Windows\CurrentVersion\Explorer\FileExts\{0}", fileType);
            logger.DebugFormat("get {0}", subKeyPath);
            // The key is opened writable, so a per-user extension key that denies write access
            // makes this call throw rather than return an empty list.
            RegistryKey filetype = Registry.CurrentUser.OpenSubKey(subKeyPath, true);
            if (filetype != null)
            {
                logger.DebugFormat("get {0} ok", subKeyPath);
                logger.DebugFormat("going to get default app value {0}", "");
                object defaultAppValue = filetype.GetValue("");
                if (defaultAppValue != null && defaultAppValue.ToString() != "")
                {
                    logger.DebugFormat("default app value {0}", defaultAppValue.ToString());
                    RegistryKey classesKey = Registry.ClassesRoot.OpenSubKey(defaultAppValue.ToString(), true);
                    if (classesKey != null)
                    {
                        logger.DebugFormat("can open the sub key {0}", defaultAppValue.ToString());
                        classesKeys.Add(classesKey);
                    }
                }
                else
                {
                    logger.Debug("cannot get _defaultapp value");

                    logger.Debug("get ProgID");
                    // ProgID here is the value Explorer keeps under the per-user extension key for
                    // the chosen default handler, and it is read only when the default value is
                    // empty.
                    defaultAppValue = filetype.GetValue("ProgID");
                    if (defaultAppValue != null && defaultAppValue.ToString() != "")
                    {
                        logger.DebugFormat("get ProgID value : {0}", defaultAppValue.ToString());
                        RegistryKey classesKey = Registry.ClassesRoot.OpenSubKey(defaultAppValue.ToString(), true);
                        if (classesKey != null)
                        {
                            logger.DebugFormat("can open the sub key {0}", defaultAppValue.ToString());
                            classesKeys.Add(classesKey);
                        }
                    }
                }

                string[] namesOfSubKeys = filetype.GetSubKeyNames();
                logger.DebugFormat("Next get subkey names count: {0}", namesOfSubKeys.Length);
                for (int i = 0; i < namesOfSubKeys.Length; i++)
                {
                    logger.DebugFormat("#{0} subkey name: {1}", i, namesOfSubKeys[i]);
                    if (string.Equals(namesOfSubKeys[i], "OpenWithProgids", StringComparison.OrdinalIgnoreCase))
                    {
                        logger.DebugFormat("equals to OpenWithProgids", i, namesOfSubKeys[i]);
                        RegistryKey regKeyName = filetype.OpenSubKey(namesOfSubKeys[i], true);
                        string[] namesOfValues = regKeyName.GetValueNames();

                        logger.DebugFormat("values names count: {0}", namesOfValues.Length);
                        for (int j = 0; j < namesOfValues.Length; j++)
                        {
                            logger.DebugFormat("#{0} subkey name: {1}", j, namesOfValues[j]);
                            if (namesOfValues[j] == "") continue;
                            RegistryKey classesKey = Registry.ClassesRoot.OpenSubKey(namesOfValues[j], true);
                            if (classesKey != null)
                            {
                                logger.DebugFormat("can open the sub key {0}", namesOfValues[j]);
                                classesKeys.Add(classesKey);
                            }                            
                        }
                        regKeyName.Close();
                    }
                }
                filetype.Close();
            }
            return classesKeys;
        }

        /// <summary>
        /// Returns a writable handle to the named child, either by opening an existing child with
        /// write access or by creating it. The caller must close the returned key, while regKey
        /// itself is left open.
        /// </summary>
        public static RegistryKey createSubKeyIfNotExists(RegistryKey regKey, string subKeyName)
        {
            RegistryKey outputRegKey = regKey.OpenSubKey(subKeyName, true);
            if(outputRegKey == null)
            {
                outputRegKey = regKey.CreateSubKey(subKeyName);
            }
            return outputRegKey;
        }        

        /// <summary>
        /// Ensures the path regKey\shell\print\command exists, creating any missing level, and
        /// overwrites its default value with value. Example: regKey HKCR\pngfile leads to
        /// HKCR\pngfile\shell\print\command = "&lt;open command&gt; /print". The three intermediate
        /// keys are closed innermost first, and regKey stays open for the caller to close.
        /// </summary>
        public static void addShellKeyPrintCommand(RegistryKey regKey, string value)
        {            
            string shellSubKeyName = "shell";
            string printSubKeyName = "print";
            string commandKeyName = "command";

            RegistryKey shellKey = createSubKeyIfNotExists(regKey, shellSubKeyName);
            logger.DebugFormat("created: {0}", "shellKey");
            RegistryKey printKey = createSubKeyIfNotExists(shellKey, printSubKeyName);
            logger.DebugFormat("created: {0}", "printKey");
            RegistryKey commandKey = createSubKeyIfNotExists(printKey, commandKeyName);
            logger.DebugFormat("created: {0}", "commandKey");
            // Writing to the empty name sets the default value as REG_SZ, which the shell reads as
            // the command line for the print verb.
            commandKey.SetValue("", value, RegistryValueKind.String);
            logger.DebugFormat("set value for command key value: {0}", value);

            commandKey.Close();
            printKey.Close();
            shellKey.Close();
            logger.DebugFormat("Close All Keys", value);
        }

        /// <summary>
        /// Returns the open command strings for an extension looked up directly in HKCR: first the
        /// default ProgID's shell\open\command, then the same path for each named OpenWithProgids
        /// value. OpenWithProgids is visited only when the default ProgID has an open command. The
        /// method returns strings and closes every key it opens.
        /// </summary>
        private List<string> GetClassesRootRegAssociatedFiles(string FileType)
        {
            List<string> commands = new List<string>();
            RegistryKey filetype = Registry.ClassesRoot.OpenSubKey(FileType, true);
            if (filetype != null)
            {
                string defaultAppValue = filetype.GetValue("").ToString();
                RegistryKey childKey = Registry.ClassesRoot.OpenSubKey(defaultAppValue + @"\shell\open\command", true);
                if (childKey != null)
                {
                    commands.Add(childKey.GetValue("").ToString());
                    childKey.Close();

                    // Iterates the extension's subkeys just to find OpenWithProgids under any
                    // casing.
                    string[] namesOfSubKeys = filetype.GetSubKeyNames();
                    for (int i = 0; i < namesOfSubKeys.Length; i++)
                    {
                        if (string.Equals(namesOfSubKeys[i], "OpenWithProgids", StringComparison.OrdinalIgnoreCase))
                        {
                            RegistryKey regKeyName = filetype.OpenSubKey(namesOfSubKeys[i], true);
                            string[] namesOfValues = regKeyName.GetValueNames();

                            for (int j = 0; j < namesOfValues.Length; j++)
                            {
                                if (namesOfValues[j] == "") continue;
                                RegistryKey childKey2 = Registry.ClassesRoot.OpenSubKey(namesOfValues[j] + @"\shell\open\command", true);
                                commands.Add(childKey2.GetValue("").ToString());
                                childKey2.Close();
                            }
                        }
                    }
                }
                filetype.Close();
            }
            return commands;

        }

        /// <summary>
        /// Mirrors GetClassesRootRegAssociatedFiles but collects shell\print\command strings. It
        /// can be used to read back what addShellKeyPrintCommand wrote.
        /// </summary>
        private List<string> GetRegAssociatedPrintFiles(string FileType)
        {
            List<string> commands = new List<string>();
            RegistryKey filetype = Registry.ClassesRoot.OpenSubKey(FileType, true);
            if (filetype != null)
            {
                string defaultAppValue = filetype.GetValue("").ToString();
                RegistryKey childKey = Registry.ClassesRoot.OpenSubKey(defaultAppValue + @"\shell\print\command", true);
                if (childKey != null)
                {
                    commands.Add(childKey.GetValue("").ToString());
                    childKey.Close();

                    string[] namesOfSubKeys = filetype.GetSubKeyNames();
                    for (int i = 0; i < namesOfSubKeys.Length; i++)
                    {
                        if (string.Equals(namesOfSubKeys[i], "OpenWithProgids", StringComparison.OrdinalIgnoreCase))
                        {
                            RegistryKey regKeyName = filetype.OpenSubKey(namesOfSubKeys[i], true);
                            string[] namesOfValues = regKeyName.GetValueNames();

                            for (int j = 0; j < namesOfValues.Length; j++)
                            {
                                if (namesOfValues[j] == "") continue;
                                RegistryKey childKey2 = Registry.ClassesRoot.OpenSubKey(namesOfValues[j] + @"\shell\print\command", true);
                                commands.Add(childKey2.GetValue("").ToString());
                                childKey2.Close();
                            }
                        }
                    }
                }
                filetype.Close();
            }
            return commands;

        }

        /// <summary>
        /// Removes the print verb from each class key reached through the current user's FileExts
        /// entry for ext. It writes the extension, a separator, the key count and each key's name
        /// to the console, and closes each key after use.
        /// </summary>
        public static void removeIrfanViewRegistryForPrint(string ext)
        {
           List<RegistryKey> curUserClassesKeyList = IrfanViewUtils.GetDefaultCurrentUserRegAssociatedFiles(ext);
           Console.WriteLine(ext);
           Console.WriteLine("=====================");
           Console.WriteLine(curUserClassesKeyList.Count);
           foreach (RegistryKey curUserClassesKey in curUserClassesKeyList)
           {
              Console.WriteLine(curUserClassesKey.Name);
              removeShellKeyPrintCommand(curUserClassesKey);
              curUserClassesKey.Close();
           }
        }

        /// <summary>
        /// Deletes the whole shell\print subtree, including command, while leaving the shell key
        /// itself. When either shell or print is absent, nothing is deleted.
        /// </summary>
        private static void removeShellKeyPrintCommand(RegistryKey regKey)
        {
           string shellSubKeyName = "shell";
           string printSubKeyName = "print";
           RegistryKey shellKey = regKey.OpenSubKey(shellSubKeyName, true);
           RegistryKey printKey = shellKey == null ? null : shellKey.OpenSubKey(printSubKeyName, true);
           if(printKey != null) { 
              // The print handle is closed before its tree is deleted through the parent, which
              // was opened writable.
              printKey.Close();
              shellKey.DeleteSubKeyTree(printSubKeyName);
           }
           if (shellKey != null)
           {
              shellKey.Close();
           }

        }



        /// <summary>
        /// Writes the print command under per-user class keys first and then under HKLM-derived
        /// class keys. A class reachable both ways is written twice with the same value. Each key
        /// is closed right after it is written.
        /// </summary>
        public static void addIrfanViewRegistryForPrint(string ext, string irfanViewOpenCommandPathPrintValue)
        {
            logger.DebugFormat("start: {0}", "addIrfanViewRegistryForPrint");
            logger.DebugFormat("extension: {0}", ext);
            List<RegistryKey> curUserClassesKeyList = IrfanViewUtils.GetDefaultCurrentUserRegAssociatedFiles(ext);
            logger.DebugFormat("CurrentUser list count: {0}", curUserClassesKeyList.Count);
            foreach (RegistryKey curUserClassesKey in curUserClassesKeyList)
            {
                logger.DebugFormat("CurrentUser Registry Name: {0}", curUserClassesKey.Name);
                addShellKeyPrintCommand(curUserClassesKey, irfanViewOpenCommandPathPrintValue);
                curUserClassesKey.Close();
            }
            {
                // The HKLM lookup runs inside its own block so its list variable stays local to
                // this second pass.
                List<RegistryKey> localMachineClassesKeyList = IrfanViewUtils.GetDefaultLocalMachineRegAssociatedFiles(ext);
                logger.DebugFormat("LocalMachine list count: {0}", localMachineClassesKeyList.Count);
                foreach (RegistryKey localMachineClassesKey in localMachineClassesKeyList)
                {
                    logger.DebugFormat("LocalMachine Registry Name: {0}", localMachineClassesKey.Name);
                    addShellKeyPrintCommand(localMachineClassesKey, irfanViewOpenCommandPathPrintValue);
                    localMachineClassesKey.Close();
                }
            }            
        }

        /// <summary>
        /// Writes the print command under giffile, jpegfile, Paint.Picture, pngfile and
        /// TIFImage.Document through HKEY_CLASSES_ROOT. CreateSubKey opens or creates the full
        /// shell\print\command path, so the value can be set even when a ProgID has no print verb
        /// yet. These ProgIDs are written whether or not any extension currently maps to them.
        /// </summary>
        public static void addDefaultIrfanViewPrintRegistryValues(string irfanViewOpenCommandPathPrintValue)
        {
            RegistryKey classesRootKey = Registry.ClassesRoot;            
            RegistryUtils.SetSubKeyValue(classesRootKey.CreateSubKey(@"giffile\shell\print\command"), "", irfanViewOpenCommandPathPrintValue, RegistryValueKind.String);
            RegistryUtils.SetSubKeyValue(classesRootKey.CreateSubKey(@"jpegfile\shell\print\command"), "", irfanViewOpenCommandPathPrintValue, RegistryValueKind.String);
            RegistryUtils.SetSubKeyValue(classesRootKey.CreateSubKey(@"Paint.Picture\shell\print\command"), "", irfanViewOpenCommandPathPrintValue, RegistryValueKind.String);
            RegistryUtils.SetSubKeyValue(classesRootKey.CreateSubKey(@"pngfile\shell\print\command"), "", irfanViewOpenCommandPathPrintValue, RegistryValueKind.String);
            RegistryUtils.SetSubKeyValue(classesRootKey.CreateSubKey(@"TIFImage.Document\shell\print\command"), "", irfanViewOpenCommandPathPrintValue, RegistryValueKind.String);
        }


    }
}
