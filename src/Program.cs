/*
 * Clears registry state and removes driver setup files that mention a fixed text. Main sets a
 * per-user DWORD flag only when given a switch, then always rewrites the ComDB value under the
 * machine's COM Name Arbiter key, then deletes each INF in the Windows Inf folder containing the
 * text, plus its matching PNF.
 */
using System;
using System.IO;
using System.Linq;

namespace CleanInfs
{
    class Program
    {
        private static void ResetComDB() {
            Microsoft.Win32.RegistryKey key = null;

            key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\Control\COM Name Arbiter");
            if (key != null)
            {
                // Any value in the key triggers the delete; ComDB is then rewritten as one zero
                // byte, whatever it held before.
                if (key.ValueCount > 0)
                    key.DeleteValue("ComDB");
                key.SetValue("ComDB", new Byte[1], Microsoft.Win32.RegistryValueKind.Binary);
                key.Close();
            }
        }

        private static void DisableUSBLED() {
            Microsoft.Win32.RegistryKey key = null;

            key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"Software\ASC Audio Video\LLM\Control");
            if (key != null) {
                // CreateSubKey makes the key if it is missing, so the flag is stored as 1 either
                // way.
                key.SetValue("DisableUSBLED", 0x01, Microsoft.Win32.RegistryValueKind.DWord);
                key.Close();
            }
        }

        private static void CleanInfs(string srchString, bool bIgnoreCase) {
            bool bFound = false;
            StreamReader file = null;
            string infPath = @"C:\Windows\Inf";
            string line = String.Empty;

            // Only files directly in the folder are scanned; bFound is reset per file, so non-INF
            // files are never deleted.
            foreach (string s in Directory.GetFiles(infPath))
            {
                bFound = false;
                if (String.Compare(Path.GetExtension(s), ".inf", true) == 0)
                {
                    file = new StreamReader(s);
                    // Reading stops at the first matching line; in ignore-case mode both strings
                    // are upper-cased, so "abc" matches a line holding "xABCy".
                    while (!file.EndOfStream)
                    {
                        line = file.ReadLine();
                        if (bIgnoreCase)
                        {
                            if (!line.ToUpper().Contains(srchString.ToUpper()))
                                continue;

                            bFound = true;
                            break;
                        }
                        else
                        {
                            if (line.Contains(srchString))
                            {
                                bFound = true;
                                break;
                            }
                        }
                    }
                    file.Close();
                    file = null;
                }
                if (bFound)
                {
                    File.Delete(s);
                    string file2Delete = Path.GetFileNameWithoutExtension(s);
                    // The PNF with the same base name goes too: deleting oem12.inf also removes
                    // oem12.PNF.
                    string pnfPath = Path.Combine(infPath, file2Delete + ".PNF");
                    if (File.Exists(pnfPath))
                        File.Delete(pnfPath);
                }
            }
        }
        static void Main(string[] args)
        {
            if (args.Length > 0)
            {
                for (int index = 0; index < args.Length; index++)
                {
                    // The switch matches case-insensitively at any position; a repeat just writes
                    // the flag again.
                    if (String.Compare(args[index], "/disableusbled", true) == 0)
                        DisableUSBLED();
                }
            }
            // Both steps run whatever the arguments, and the search here is case-sensitive.
            ResetComDB();
            CleanInfs("Obvetix", false);
        }
    }
}
