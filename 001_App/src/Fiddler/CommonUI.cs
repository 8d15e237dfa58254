/*
 * Opens the suggestions page in the default browser, or shows its address in a message box if
 * starting it throws.
 */
using System;
using System.Diagnostics;
using System.Reflection.Emit;
using System.Windows.Forms;
using Fiddler;
namespace Fiddler
{
	static class CommonUI
	{
		public static void NavigateToFeatureSuggestionsPortal()
		{
			try
			{
				System.Diagnostics.Process.Start("https://suggestions.example/");
			}
			catch (Exception)
			{
				// Any exception from starting the browser ends up here, so the user can still open
				// the address by hand.
				MessageBox.Show("Looks like we can't find your default browser.\nPlease, go to https://suggestions.example/\n", "Oops");
			}
		}
	}
}
