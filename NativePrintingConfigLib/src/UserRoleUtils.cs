/*
 * Reports whether the current Windows identity belongs to the built-in Administrators role, and
 * disposes the identity obtained from WindowsIdentity.GetCurrent after the check.
 */
using System.Security.Principal;

namespace NativePrintingConfigLib
{
    public class UserRoleUtils
    {
        public static bool IsAdministrator()
        {
            bool isAdmin;
            WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            WindowsPrincipal windowsPrincipal = new WindowsPrincipal(windowsIdentity);
            isAdmin = windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
            windowsIdentity.Dispose();
            return isAdmin;
        }
    }


}
