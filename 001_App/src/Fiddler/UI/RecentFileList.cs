using System;
using System.Collections.Generic;
using System.IO;

namespace Fiddler
{
    /// <summary>
    /// The most recently used files (newest first), kept between runs in a pref as a '|'-separated list.
    /// </summary>
    public class RecentFileList
    {
        private readonly string m_sPrefName;
        private readonly int m_iMaxEntries;
        private List<string> m_listFiles;

        /// <summary>
        /// Raised after the list has changed.
        /// </summary>
        public event EventHandler Changed;

        public RecentFileList(string sPrefName, int iMaxEntries)
        {
            m_sPrefName = sPrefName;
            m_iMaxEntries = iMaxEntries;
        }

        /// <summary>
        /// Reads the list from its pref, once.
        /// </summary>
        public void CreateRecentsList()
        {
            if (null != m_listFiles) return;
            m_listFiles = new List<string>();
            foreach (string sPath in FiddlerApplication.Prefs.GetStringPref(m_sPrefName, String.Empty).Split('|'))
            {
                if (sPath.Length > 0 && m_listFiles.Count < m_iMaxEntries) m_listFiles.Add(sPath);
            }
        }

        public string[] GetRecentsArray()
        {
            CreateRecentsList();
            return m_listFiles.ToArray();
        }

        /// <summary>
        /// Puts the file at the top of the list.
        /// </summary>
        public void AddToList(string sPath)
        {
            CreateRecentsList();
            sPath = Path.GetFullPath(sPath);
            m_listFiles.RemoveAll(s => String.Equals(s, sPath, StringComparison.OrdinalIgnoreCase));
            m_listFiles.Insert(0, sPath);
            if (m_listFiles.Count > m_iMaxEntries) m_listFiles.RemoveRange(m_iMaxEntries, m_listFiles.Count - m_iMaxEntries);
            Save();
        }

        public void RemoveFromList(string sPath)
        {
            CreateRecentsList();
            m_listFiles.RemoveAll(s => String.Equals(s, sPath, StringComparison.OrdinalIgnoreCase));
            Save();
        }

        /// <summary>
        /// Drops the files that no longer exist.
        /// </summary>
        public void PruneList()
        {
            CreateRecentsList();
            m_listFiles.RemoveAll(s => !File.Exists(s));
            Save();
        }

        public void ClearList()
        {
            CreateRecentsList();
            m_listFiles.Clear();
            Save();
        }

        private void Save()
        {
            FiddlerApplication.Prefs.SetStringPref(m_sPrefName, String.Join("|", m_listFiles.ToArray()));
            EventHandler oChanged = Changed;
            if (null != oChanged) oChanged(this, EventArgs.Empty);
        }
    }
}
