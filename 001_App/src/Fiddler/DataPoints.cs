/*
 * Holds local statistics: an awaiting-request counter and the process's thread count, queried
 * fresh on each read.
 */
using System.Windows.Forms;
using System.Diagnostics;

#pragma warning disable 1591

namespace Fiddler
{
	#region LocalStats

	internal class DataPoints
	{
		internal long AwaitingRequest = 0;
		internal int iThreadCount
		{
			get
			{
				return Process.GetCurrentProcess().Threads.Count;
			}
		}
	}
	#endregion LocalStats
}
