using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace FSE {
    static public class CONFIG {
        // fields
        public static string OpenScriptFilename;    // file loaded in the editor  
        public static string SaveScriptFilename;    // file saved in the editor  
        public static bool bDirty = false;  // flag signaling when you should prompt to save

        // fields for debugging
        // line number in the OpenScriptFilename where an error is detected when the file is loaded
        public static int iErrorLine = -1;

        static CONFIG()
        {
            // Restore the last loaded file, if it still exists
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(EditorRegistryKey))
            {
                if (key != null)
                {
                    string lastLoadedFile = key.GetValue(LastLoadedFileValueName) as string;
                    if (lastLoadedFile != null && File.Exists(lastLoadedFile))
                    {
                        OpenScriptFilename = lastLoadedFile;
                    }
                }
            }
        }

        // method to get various paths that are used in the editor
            // fiddler parameter returns the full path of Fiddler.exe, after verifying its digital signature

        // editorsettings means it'll return a string with the fullpath to "ScriptEditorSettings.xml"

        public static string GetPath(string sWhat) {
            switch (sWhat.ToLower()) {
                case "editorsettings":
                    return (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Fiddler2" + Path.DirectorySeparatorChar + "ScriptEditorSettings.xml");
                case "fiddler":
                    {
                        // The installing path may be saved in the registry
                        // We'll try to use that first.
                        string fiddlerPath = GetFullPathFromRegistryWithFileName("InstallPath", "Fiddler.exe");

                        // When the registry fails, the filepath is generated in the traditional way. We assume it to be relative to the executable
                        // location of this editor, with Fiddler.exe sitting in the parent folder
                        if (string.IsNullOrEmpty(fiddlerPath))
                        {
                            fiddlerPath = Path.Combine(Path.GetDirectoryName(typeof(Program).Assembly.Location), "..", "Fiddler.exe");
                        }

                        if (File.Exists(fiddlerPath))
                        {
                            // Verify that fiddler's signature exists and matches the expected value
                            X509Certificate2 signingCertificate = new X509Certificate2(X509Certificate2.CreateFromSignedFile(fiddlerPath));
                            if (signingCertificate == null || !Regex.IsMatch(signingCertificate.Subject, @"(^|,)\s*O\s*=\s*(Progress|Telerik)", RegexOptions.IgnoreCase))
                            {
                                throw new InvalidOperationException("The script editor cannot verify the digital signature of \"" + fiddlerPath + "\" file! Make sure the file contains the expected signature.");
                            }
                            return fiddlerPath;
                        }
                        else
                        {
                            throw new InvalidOperationException("Fiddler.exe not found! Make sure Fiddler is correctly installed.");
                        }
                    }
                case "userscript":
                    return GetPath("userscriptfolder") + "CustomRules.js";
                case "defaultscript":
                    return GetFullPathFromRegistryWithFileName("ScriptPath", "SampleRules.js");
                case "userscriptfolder":
                    return (Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\Fiddler2\\Scripts\\");
                default:
                    return (string.Empty);
            }
        }

        /// <summary>
        /// Saves the global settings that we're storing, statically, in the CONFIG class
        /// </summary>
        internal static void SaveSettings()
        {
            try
            {
                // Nothing to save when no file is loaded
                if (OpenScriptFilename != null)
                {
                    using (RegistryKey key = Registry.CurrentUser.OpenSubKey(EditorRegistryKey, true))
                    {
                        if (key != null)
                        {
                            key.SetValue(LastLoadedFileValueName, OpenScriptFilename);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Program.ReportException(ex, "Save settings failed");
            }
        }

        internal static bool IsAnalyticsEnabled
        {
            get
            {
                using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FiddlerRegistryKey))
                {
                    if (key != null)
                    {
                        var isAnalyticsEnabledString = key.GetValue("SendTelemetry", true).ToString();
                        bool isAnalyticsEnabledBool = true;
                        if (bool.TryParse(isAnalyticsEnabledString, out isAnalyticsEnabledBool))
                        {
                            return isAnalyticsEnabledBool;
                        }
                    }
                }

                // Send telemetry by default
                return true;
            }
        }

        private const string FiddlerRegistryKey = @"Software\Microsoft\Fiddler2";
        private const string LastLoadedFileValueName = "LastLoadedFile";
        private const string EditorRegistryKey = FiddlerRegistryKey + @"\Editor";

        // The key name holding the installer settings
        private const string FiddlerInstallerSettingsRegistrySubKey = @"SOFTWARE\Microsoft\Fiddler2\InstallerSettings";

        /// <summary>
        /// Reads a value from the installer settings stored in the registry, such as the fiddler install path
        /// </summary>
        private static string GetValueAsStringFromRegistry(string valueName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(FiddlerInstallerSettingsRegistrySubKey, false))
            {
                if (key == null)
                {
                    return null;
                }

                return key.GetValue(valueName, String.Empty).ToString();
            }
        }

        private static string GetFullPathFromRegistryWithFileName(string valueName, string fileName)
        {
            string path = GetValueAsStringFromRegistry(valueName);

            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            else
            {
                return path.Trim(new char[] { ' ', '"', '\t' }) + fileName;
            }
        }
    }
}
