/*
 * Keeps named string settings in a dictionary that ignores case and is loaded once from an XML
 * file when the object is built. Each change made through the indexer, or through the typed
 * setters that call it, rewrites the whole file before the lock is let go. The typed getters read
 * the stored string and parse it, and they return the caller's default when the setting is missing
 * or doesn't parse. If the file is missing or can't be read, the object starts with whatever was
 * read before the failure, and the failure is only logged.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Fiddler
{
    /// <summary>
    /// Named settings, kept between runs in an XML file (CONFIG.GetPath("Prefs")); each change is
    /// written at once. Names compare ignoring case.
    /// </summary>
    public class Preferences
    {
        private readonly string m_sFilename;

        private readonly Dictionary<string, string> dictPrefs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Preferences(string sFilename)
        {
            m_sFilename = sFilename;
            // With no file there are no settings yet; the first change creates the file, and Save
            // creates its folder too.
            if (!File.Exists(sFilename))
            {
                return;
            }
            try
            {
                XmlDocument oDoc = new XmlDocument();
                oDoc.Load(sFilename);
                // Only Pref elements directly under a Preferences root are read; when a name
                // appears twice the later element wins, because the dictionary entry is
                // overwritten.
                foreach (XmlElement oPref in oDoc.SelectNodes("/Preferences/Pref"))
                {
                    dictPrefs[oPref.GetAttribute("name")] = oPref.GetAttribute("value");
                }
            }
            catch (Exception eX)
            {
                // Entries read before the failure stay in the dictionary, so a file that breaks
                // partway through still yields its first settings.
                FiddlerApplication.Log.LogFormat("Preferences in {0} could not be read: {1}", sFilename, eX.Message);
            }
        }

        /// <summary>
        /// The value, or null when the pref is not set; setting null removes it.
        /// </summary>
        public string this[string sPrefName]
        {
            get
            {
                string sValue;
                lock (dictPrefs)
                {
                    return dictPrefs.TryGetValue(sPrefName, out sValue) ? sValue : null;
                }
            }
            set
            {
                // Save runs inside the lock, so the file is never written while another thread
                // changes the dictionary, and two saves never interleave.
                lock (dictPrefs)
                {
                    if (value == null)
                    {
                        // Removing a name that isn't set changes nothing but still rewrites the
                        // file.
                        dictPrefs.Remove(sPrefName);
                    }
                    else
                    {
                        dictPrefs[sPrefName] = value;
                    }
                    Save();
                }
            }
        }

        public string GetStringPref(string sPrefName, string sDefault)
        {
            return this[sPrefName] ?? sDefault;
        }

        public bool GetBoolPref(string sPrefName, bool bDefault)
        {
            bool bValue;
            // A missing pref gives null, which TryParse rejects, so the default is returned;
            // "True" or "false" parse in any case, while "1" or "yes" fall back to the default.
            return bool.TryParse(this[sPrefName], out bValue) ? bValue : bDefault;
        }

        public int GetInt32Pref(string sPrefName, int iDefault)
        {
            int iValue;
            // "8888" gives 8888, while "abc", an empty value or a number past Int32's range gives
            // iDefault.
            return int.TryParse(this[sPrefName], out iValue) ? iValue : iDefault;
        }

        public void SetStringPref(string sPrefName, string sValue)
        {
            this[sPrefName] = sValue;
        }

        public void SetBoolPref(string sPrefName, bool prefValue)
        {
            // bool.ToString writes "True" or "False", which GetBoolPref reads back.
            this[sPrefName] = prefValue.ToString();
        }

        public void SetInt32Pref(string sPrefName, int iValue)
        {
            this[sPrefName] = iValue.ToString();
        }

        private void Save()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(m_sFilename));
                // XmlWriter.Create replaces the file, so it always holds exactly the current
                // dictionary, never a merge with older contents.
                using (XmlWriter oXML = XmlWriter.Create(m_sFilename, new XmlWriterSettings { Indent = true }))
                {
                    oXML.WriteStartElement("Preferences");
                    foreach (KeyValuePair<string, string> oPref in dictPrefs)
                    {
                        oXML.WriteStartElement("Pref");
                        oXML.WriteAttributeString("name", oPref.Key);
                        oXML.WriteAttributeString("value", oPref.Value);
                        oXML.WriteEndElement();
                    }
                    oXML.WriteEndElement();
                }
            }
            catch (Exception eX)
            {
                // A failed save only logs; the change stays in memory for this run but is lost at
                // the next start.
                FiddlerApplication.Log.LogFormat("Preferences could not be saved to {0}: {1}", m_sFilename, eX.Message);
            }
        }
    }
}
