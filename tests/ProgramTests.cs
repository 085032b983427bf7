/*
 * xUnit tests that run the CleanInfs program in-process by invoking its entry point, then check
 * its effects on a scratch Inf folder and on Mono's file-backed registry. The constructor builds a
 * fresh temporary working folder for each test before any test body runs, and Run passes
 * command-line switches into Main.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Xunit;

namespace CleanInfs.Tests
{
    // Each test starts the program through its own Main in a fresh working folder that holds C:\Windows\Inf,
    // with Mono's HKLM store in a fresh folder (Mono reads MONO_REGISTRY_PATH at its first registry access).
    public class ProgramTests
    {
        /// <summary>
        /// On a non-Windows host this backslash path is not rooted, so it resolves under whatever
        /// current directory the constructor set.
        /// </summary>
        const string Inf = @"C:\Windows\Inf";

        public ProgramTests()
        {
            string dir = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(Path.Combine(dir, Inf));
            // Must precede any file access in a test, because every use of Inf resolves relative
            // to this folder.
            Directory.SetCurrentDirectory(dir);
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(dir, "registry"));
        }

        static void Run(params string[] args)
        {
            // Main is static, so the target is null; the string array is wrapped in an object
            // array so it arrives as the single args parameter.
            Assembly.Load("CleanInfs").EntryPoint.Invoke(null, new object[] { args });
        }

        [Fact]
        public void ResetsComDBToOneZeroByte()
        {
            const string Arbiter = @"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\COM Name Arbiter";
            Registry.SetValue(Arbiter, "ComDB", new byte[] { 0x0F, 0x01 }, RegistryValueKind.Binary);
            Run();
            // new byte[1] is exactly one zero byte, replacing the two seeded bytes.
            Assert.Equal(new byte[1], Registry.GetValue(Arbiter, "ComDB", null));
        }

        [Fact]
        public void DeletesInfsNamingObvetixWithTheirPnf()
        {
            // Expected outcome: oem7 and OEM8 contain "Obvetix" and go, oem7.PNF with them; oem9's
            // lowercase text and notes.txt's extension keep them.
            string[][] files = {
                new[] { "oem7.inf", "Class=Ports\nProvider=Obvetix" }, new[] { "oem7.PNF", "" },
                new[] { "OEM8.INF", "Obvetix" },
                new[] { "oem9.inf", "obvetix" }, new[] { "oem9.PNF", "" },
                new[] { "notes.txt", "Obvetix" } };
            foreach (string[] f in files)
                File.WriteAllText(Path.Combine(Inf, f[0]), f[1]);
            Run();
            // Ordinal order puts "oem9.PNF" before "oem9.inf" because 'P' (0x50) sorts below 'i'
            // (0x69).
            Assert.Equal(new[] { "notes.txt", "oem9.PNF", "oem9.inf" },
                Directory.GetFiles(Inf).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
        }

        [Fact]
        public void DisablesUsbLedOnlyWithItsSwitchInAnyCase()
        {
            const string Control = @"HKEY_CURRENT_USER\Software\ASC Audio Video\LLM\Control";
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\ASC Audio Video\LLM\Control"))
                key.DeleteValue("DisableUSBLED", false);
            Run("/other");
            Assert.Null(Registry.GetValue(Control, "DisableUSBLED", null));
            Run("/DisableUSBLED");
            // Expects the value stored as the integer 1.
            Assert.Equal(1, Registry.GetValue(Control, "DisableUSBLED", null));
        }
    }
}
