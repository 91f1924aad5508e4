using System;
using Microsoft.Win32;
using NativePrintingConfigLib;
using Xunit;

namespace NativePrintingConfigTests
{
    public class LibraryTests : RegistryTest
    {
        [Fact]
        public void RemoveRegistryKeysUndoesPrintCommandsOfCurrentUserAssociations()
        {
            InstallIrfanView();
            Run("-i");

            IrfanViewUtils.RemoveRegistryKeys();

            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"Test.ProgA\shell\print"));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(@"Test.ProgB\shell\print"));
            // The fixed ProgIDs keep theirs.
            Assert.Equal(PrintCommand, Read(Registry.ClassesRoot, @"giffile\shell\print\command", ""));

            Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\Classes\IrfanView");
            Exception ex = Assert.Throws<Exception>(() => IrfanViewUtils.RemoveRegistryKeys());
            Assert.Equal("IrfanView has not been installed.", ex.Message);
        }

        [Fact]
        public void IsAdministratorIsTrueForRoot()
        {
            Assert.Equal(Environment.UserName == "root", UserRoleUtils.IsAdministrator());
        }
    }
}
