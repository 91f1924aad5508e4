/*
 * Writes one value into a registry key the caller opened, then closes that key; a null key is
 * skipped.
 */
using log4net;
using Microsoft.Win32;

namespace NativePrintingConfigLib
{
    public class RegistryUtils
    {
        #region Public Static Member ...

        public static void SetSubKeyValue(RegistryKey subKey, string name, object value, RegistryValueKind valueKind)
        {
            if (subKey != null)
            {
                subKey.SetValue(name, value, valueKind);
                // The caller's key is closed here, so it cannot be reused after this call.
                subKey.Close();
            }
        }
        #endregion
    }
}
