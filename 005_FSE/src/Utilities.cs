/*
 * Clipboard-copy and link-launching helpers that report failures with a message box and an
 * analytics exception, returning false instead of throwing.
 */
using FSE.Analytics;
using System;
using System.Windows.Forms;
using System.Diagnostics;

// A few utility functions specific to FSE...
namespace FSE
{
	class Utilities
	{

		public static bool CopyToClipboard(string sText)
		{
			IDataObject oData = new DataObject();
			oData.SetData(DataFormats.Text, sText);
			try
			{
				// Passing true keeps the text on the clipboard after the program exits.
				Clipboard.SetDataObject(oData, true);
				return true;

			}
			catch (Exception eX)
			{
				AnalyticsFactory.Instance.Analytics.TrackException(eX);
				MessageBox.Show("Please disable any clipboard monitoring tools and try again.\n\n" + eX.Message, ".NET Framework Bug");
			}
			return false;
		}
		
		public static bool LaunchHyperlink(string sURL)
		{
			try
			{
				// The shell opens the URL with its default handler; the returned Process, if any,
				// is disposed at once because it is not needed.
				using (Process.Start(sURL)){}
				return true;
			}
			catch (Exception eX)
			{
				AnalyticsFactory.Instance.Analytics.TrackException(eX);
				MessageBox.Show("Your web browser is not correctly configured to launch hyperlinks.\n\nTo see this content, visit:\n\t" + sURL + "\n...in your web browser.\n\nError: " + eX.Message, "Error");
			}
			return false;
		}

	}
}
