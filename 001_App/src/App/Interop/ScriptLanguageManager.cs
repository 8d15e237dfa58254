/*
 * Keeps the script language in a preference and builds the session's script object from it. The
 * static constructor creates the single instance. That instance sets up a two-way name/enum map,
 * resets an unknown preference to the default, and then creates CurrentSessionScript once. Setting
 * ScriptLanguageForNextSession only writes the preference and never replaces the current script.
 */
#pragma warning disable 1591
using Fiddler;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace App.Interop
{
    internal class ScriptLanguageManager
    {
        private const string LanguagePrefName = "fiddler.script.language";
        private const string CSharpName = "C#";
        private const string JScriptName = "JScript.NET";
        /// <summary>
        /// Must equal one of the mapped names, or the reset in EnsureValidLanguageSetting would
        /// store a value that the later lookup cannot find.
        /// </summary>
        private const string DefaultLanguageName = "JScript.NET";
        private static ScriptLanguageManager instance;
        /// <summary>
        /// Maps each preference string to its enum value; namesByLanguage is the reverse map,
        /// filled from the same pairs.
        /// </summary>
        private Dictionary<string, ScriptLanguage> languagesByName;
        private Dictionary<ScriptLanguage, string> namesByLanguage;
        private ScriptBase currentSessionScript;

        static ScriptLanguageManager()
        {
            instance = new ScriptLanguageManager();
        }
        private ScriptLanguageManager()
        {
            InitializeLanguageMappings();
            EnsureValidLanguageSetting();
            CurrentSessionScript = CreateScript(languagesByName[ScriptLanguageInSettings]);
        }
        public static ScriptLanguageManager Instance
        {
            get
            {
                return instance;
            }
        }
        public ScriptBase CurrentSessionScript
        {
            get
            {
                return currentSessionScript;
            }
            private set
            {
                currentSessionScript = value;
            }
        }
        public IEnumerable<ScriptLanguage> AvailableLanguages
        {
            get
            {
                // Only languages that have a name mapping are offered.
                return namesByLanguage.Keys;
            }
        }
        public ScriptLanguage ScriptLanguageForNextSession
        {
            get
            {
                // Reads the preference on every call, so a value stored later that has no mapping
                // raises KeyNotFoundException here.
                return languagesByName[ScriptLanguageInSettings];
            }
            set
            {
                // An unmapped value throws KeyNotFoundException before anything is written.
                ScriptLanguageInSettings = namesByLanguage[value];
            }
        }
        public string GetLanguageName(ScriptLanguage language)
        {
            return namesByLanguage[language];
        }
        private string ScriptLanguageInSettings
        {
            get
            {
                // If the preference was never set, this returns "JScript.NET".
                return FiddlerApplication.Prefs.GetStringPref(LanguagePrefName, DefaultLanguageName);
            }
            set
            {
                FiddlerApplication.Prefs.SetStringPref(LanguagePrefName, value);
            }
        }
        private void EnsureValidLanguageSetting()
        {
            // For example, a stored value of "VB" has no entry, so the preference is overwritten
            // with "JScript.NET".
            if (!languagesByName.ContainsKey(ScriptLanguageInSettings))
            {
                ScriptLanguageInSettings = DefaultLanguageName;
            }
        }

        private void InitializeLanguageMappings()
        {
            languagesByName = new Dictionary<string, ScriptLanguage>();
            namesByLanguage = new Dictionary<ScriptLanguage, string>();
            // Dictionary.Add throws on a repeated key, so each name and each language may appear
            // in only one mapping.
            foreach (LanguageMapping mapping in new LanguageMapping[]
            {
                new LanguageMapping(ScriptLanguage.JScript, JScriptName),
                new LanguageMapping(ScriptLanguage.CSharp, CSharpName)
            })
            {
                languagesByName.Add(mapping.StringRepresentation, mapping.Language);
                namesByLanguage.Add(mapping.Language, mapping.StringRepresentation);
            }
        }
        private ScriptBase CreateScript(ScriptLanguage language)
        {
            switch (language)
            {
                case ScriptLanguage.JScript:
                    // The JScript language is backed by FiddlerScript.
                    return new FiddlerScript();
                case ScriptLanguage.CSharp:
                    return new CSharpScript();
                default:
                    // Reached only by an enum value that has no case above.
                    throw new Exception("Unknown script language.");
            }
        }

        /// <summary>
        /// Pairs a language enum value with the string stored in the preferences.
        /// </summary>
        private class LanguageMapping
        {
            private ScriptLanguage language;
            private string stringRepresentation;
            public LanguageMapping(ScriptLanguage language, string stringRepresentation)
            {
                Language = language;
                StringRepresentation = stringRepresentation;
            }
            public ScriptLanguage Language
            {
                get
                {
                    return this.language;
                }
                private set
                {
                    this.language = value;
                }
            }
            public string StringRepresentation
            {
                get
                {
                    return this.stringRepresentation;
                }
                private set
                {
                    this.stringRepresentation = value;
                }
            }
        }
    }
}
