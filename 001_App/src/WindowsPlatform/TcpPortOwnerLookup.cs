/*
 * Finds which process owns a local TCP port by reading the system TCP table through
 * GetExtendedTcpTable. LookupPortOwner searches the connections table and LookupProcessOwner
 * searches the listeners table, which also gives the process name. Both try IPv4 first and search
 * IPv6 only when IPv4 gave no owner. FindOwningProcessId does the search for one table, and a
 * process id of 0 with no error text means no row matched.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace WindowsPlatform
{
	internal static class TcpPortOwnerLookup
	{
		/// <summary>
		/// The member order gives values 0 to 8, and these must match the native TCP_TABLE_CLASS
		/// values passed to the API, so the order must not change.
		/// </summary>
		private enum TcpTableClass
		{
			BasicListener,
			BasicConnections,
			BasicAll,
			OwnerPidListener,
			OwnerPidConnections,
			OwnerPidAll,
			OwnerModuleListener,
			OwnerModuleConnections,
			OwnerModuleAll
		}

		private const int AfInet = 2;

		private const int AfInet6 = 23;

		/// <summary>
		/// ERROR_INSUFFICIENT_BUFFER: the call failed and tableSize now holds the size the table
		/// needs.
		/// </summary>
		private const int ErrorInsufficientBuffer = 122;

		private const int NoError = 0;

		[DllImport("iphlpapi.dll", ExactSpelling = true, SetLastError = true)]
		private static extern uint GetExtendedTcpTable(IntPtr tcpTable, ref uint tableSize, [MarshalAs(UnmanagedType.Bool)] bool sort, uint addressFamily, TcpTableClass tableClass, uint reserved);

		internal static bool LookupPortOwner(int port, bool includeIPv6, out int processId, out string error)
		{
			// A null or empty error counts as success even when no owner was found, which the
			// caller sees as processId 0.
			processId = GetConnectionOwner(port, includeIPv6, out error);
			if (String.IsNullOrEmpty(error))
			{
				return true;
			}
			return false;
		}

		internal static bool LookupProcessOwner(int port, out string processName, out int processId, out string error)
		{
			int ownerProcessId = 0;
			try
			{
				ownerProcessId = FindOwningProcessId(port, AfInet, TcpTableClass.OwnerPidListener, out error);
				if (ownerProcessId < 1)
				{
					ownerProcessId = FindOwningProcessId(port, AfInet6, TcpTableClass.OwnerPidListener, out error);
				}
				processId = ownerProcessId;
				if (ownerProcessId < 1)
				{
					processName = string.Empty;
					if (string.IsNullOrEmpty(error))
					{
						return true;
					}
					return false;
				}
				// GetProcessById throws if the process has already exited. The catch below turns
				// that into a false result.
				processName = Process.GetProcessById(ownerProcessId).ProcessName.ToLower();
				if (string.IsNullOrEmpty(processName))
				{
					processName = "unknown";
				}
				return true;
			}
			catch (Exception ex)
			{
				processName = string.Empty;
				processId = 0;
				error = "Unable to call IPHelperAPI function" + ex.Message;
				return false;
			}
		}

		private static int GetConnectionOwner(int port, bool includeIPv6, out string error)
		{
			int ownerProcessId = 0;
			try
			{
				ownerProcessId = FindOwningProcessId(port, AfInet, TcpTableClass.OwnerPidConnections, out error);
				if (ownerProcessId <= 0 && includeIPv6)
				{
					return FindOwningProcessId(port, AfInet6, TcpTableClass.OwnerPidConnections, out error);
				}
				return ownerProcessId;
			}
			catch (Exception ex)
			{
				error = string.Format("Fiddler.Network.TCPTable> Unable to call IPHelperAPI function: {0}", ex.Message);
			}
			return 0;
		}

		private static int FindOwningProcessId(int port, uint addressFamily, TcpTableClass tableClass, out string error)
		{
			IntPtr tcpTable = IntPtr.Zero;
			uint tableSize = 32768u;
			try
			{
				tcpTable = Marshal.AllocHGlobal(32768);
				uint result = GetExtendedTcpTable(tcpTable, ref tableSize, false, addressFamily, tableClass, 0u);
				while (ErrorInsufficientBuffer == result)
				{
					Marshal.FreeHGlobal(tcpTable);
					// The API has set tableSize to the size it needs, and the 2048 extra bytes
					// allow for rows added before the retry. The loop repeats while the table
					// keeps growing.
					tableSize += 2048u;
					tcpTable = Marshal.AllocHGlobal((int)tableSize);
					result = GetExtendedTcpTable(tcpTable, ref tableSize, false, addressFamily, tableClass, 0u);
				}
				if (result != NoError)
				{
					error = string.Format("!GetExtendedTcpTable() returned error #0x{0:x} when looking for port {1}", result, port);
					return 0;
				}
				int ofsFirstLocalPort;
				int ofsProcessId;
				int rowSize;
				// The buffer starts with a DWORD row count. IPv4 rows are MIB_TCPROW_OWNER_PID
				// (six DWORDs, 24 bytes), so the local port sits at 4 + 8 = 12. The PID is 12
				// bytes past the port. IPv6 rows are MIB_TCP6ROW_OWNER_PID (56 bytes), so the port
				// sits at 4 + 20 = 24 and the PID is 32 bytes past it.
				if (addressFamily == AfInet)
				{
					ofsFirstLocalPort = 12;
					ofsProcessId = 12;
					rowSize = 24;
				}
				else
				{
					ofsFirstLocalPort = 24;
					ofsProcessId = 32;
					rowSize = 56;
				}
				// The table keeps the port in network byte order, so on a little-endian machine
				// 8888 (0x22B8) is read back as 0xB822.
				int portInNetworkOrder = ((port & 0xFF) << 8) + ((port & 0xFF00) >> 8);
				int rowCount = Marshal.ReadInt32(tcpTable);
				if (rowCount == 0)
				{
					error = null;
					return 0;
				}
				IntPtr localPortPtr = IntPtr.Add(tcpTable, ofsFirstLocalPort);
				for (int i = 0; i < rowCount; i++)
				{
					// The first row whose local port matches wins.
					if (portInNetworkOrder == Marshal.ReadInt32(localPortPtr))
					{
						error = null;
						return Marshal.ReadInt32(localPortPtr, ofsProcessId);
					}
					localPortPtr = IntPtr.Add(localPortPtr, rowSize);
				}
			}
			finally
			{
				// This frees the last buffer on every path.
				Marshal.FreeHGlobal(tcpTable);
			}
			error = null;
			return 0;
		}
	}
}
