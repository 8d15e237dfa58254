/*
 * Holds one responder rule: a match string, an action, an optional comment, a latency, enabled and
 * disable-on-match flags, and a group. A rule may also carry an imported response as headers plus
 * body bytes. SaveImportedResponse writes that response to a desktop file, then makes the file's
 * path the rule's action and shows it in the rule's list item. Property setters normalize their
 * inputs before storing them.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace Fiddler
{
	public class ResponderRule
	{
		private string match;

		private string action;

		private int latency;

		private bool enabled = true;

		private bool disableOnMatch = false;

		internal byte[] responseBytes = null;

		internal HTTPResponseHeaders responseHeaders = null;

		internal ListViewItem ruleListItem;

		internal UIARRuleEditor editor;

		private string comment = null;

		private ResponderGroup group = null;

		public string sComment
		{
			get
			{
				return comment;
			}
			set
			{
				comment = value;
			}
		}

		public bool bDisableOnMatch
		{
			get
			{
				return disableOnMatch;
			}
			set
			{
				disableOnMatch = value;
			}
		}

		/// <summary>
		/// Replaces each invalid file-name character with '-' and cuts the result to 160
		/// characters; for example, "a/b" becomes "a-b".
		/// </summary>
		private static string SanitizeFileName(string name)
		{
			char[] invalidFileNameChars = Path.GetInvalidFileNameChars();
			if (name.IndexOfAny(invalidFileNameChars) >= 0)
			{
				StringBuilder stringBuilder = new StringBuilder(name);
				for (int ix = 0; ix < stringBuilder.Length; ix++)
				{
					if (Array.IndexOf(invalidFileNameChars, name[ix]) > -1)
					{
						stringBuilder[ix] = '-';
					}
				}
				return Utilities.TrimTo(stringBuilder.ToString(), 160);
			}
			return Utilities.TrimTo(name, 160);
		}

		/// <summary>
		/// Does nothing unless headers are present. ruleListItem must already be set, because its
		/// second subitem is updated at the end.
		/// </summary>
		internal void SaveImportedResponse()
		{
			if (HasImportedResponse)
			{
				string path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
				string sFilename = path + Path.DirectorySeparatorChar + ResponderRule.SanitizeFileName(action);
				sFilename += Utilities.FileExtensionForMIMEType(Utilities.TrimAfter(responseHeaders["Content-Type"], ";"));
				FileStream fileStream = File.Create(sFilename);
				try
				{
					bool bWriteHeaders = true;
					// A 200 response with an image Content-Type is saved as the body alone; every
					// other response gets its headers written before the body.
					if (responseHeaders.HTTPResponseCode == 200 && responseHeaders["Content-Type"].OICStartsWith("image/"))
					{
						bWriteHeaders = false;
					}
					if (bWriteHeaders)
					{
						byte[] arrHeaders = responseHeaders.ToByteArray(true, true);
						fileStream.Write(arrHeaders, 0, arrHeaders.Length);
					}
					if (responseBytes != null)
					{
						fileStream.Write(responseBytes, 0, responseBytes.Length);
					}
				}
				finally
				{
					fileStream.Close();
				}
				// Clearing the headers makes HasImportedResponse false, so a second call does
				// nothing.
				responseHeaders = null;
				responseBytes = null;
				action = sFilename;
				ruleListItem.SubItems[1].Text = action;
			}
		}

		public int iLatency
		{
			get
			{
				return latency;
			}
			set
			{
				// Zero and negative values are stored as 0; for example, -5 gives 0.
				if (value > 0)
				{
					latency = value;
				}
				else
				{
					latency = 0;
				}
			}
		}

		public string sMatch
		{
			get
			{
				return match;
			}
			internal set
			{
				// A null or whitespace-only value becomes "*"; any other value is stored trimmed.
				if (value == null || value.Trim().Length < 1)
				{
					match = "*";
				}
				else
				{
					match = value.Trim();
				}
			}
		}

		public string sAction
		{
			get
			{
				return action;
			}
			internal set
			{
				if (string.IsNullOrEmpty(value))
				{
					action = string.Empty;
				}
				else
				{
					// Trims spaces first, then quotes; for example, ' "x.txt" ' becomes x.txt.
					action = value.Trim().Trim('"');
				}
			}
		}

		internal ResponderRule(string strMatch, HTTPResponseHeaders oResponseHeaders, byte[] arrResponseBytes, string strAction, string strComment, int iLatencyMS, bool bEnabled)
		{
			sMatch = strMatch;
			sAction = strAction;
			sComment = strComment;
			iLatency = iLatencyMS;
			responseHeaders = oResponseHeaders;
			responseBytes = arrResponseBytes;
			// Once headers are supplied, the body is never left null.
			if (responseHeaders != null && responseBytes == null)
			{
				responseBytes = Utilities.emptyByteArray;
			}
			enabled = bEnabled;
		}

		internal bool HasImportedResponse
		{
			get
			{
				return responseHeaders != null;
			}
		}

		internal bool IsEnabled
		{
			get
			{
				return enabled;
			}
			set
			{
				enabled = value;
			}
		}

		public ResponderGroup Group
		{
			get
			{
				return group;
			}
			set
			{
				group = value;
			}
		}
	}
}
