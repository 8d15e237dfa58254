using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace WindowsPlatform
{
	internal static class TcpPortOwnerLookup
	{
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

		private const int ErrorInsufficientBuffer = 122;

		private const int NoError = 0;

		[DllImport("iphlpapi.dll", ExactSpelling = true, SetLastError = true)]
		private static extern uint GetExtendedTcpTable(IntPtr tcpTable, ref uint tableSize, [MarshalAs(UnmanagedType.Bool)] bool sort, uint addressFamily, TcpTableClass tableClass, uint reserved);

		internal static bool LookupPortOwner(int port, bool includeIPv6, out int processId, out string error)
		{
			processId = GetConnectionOwner(port, includeIPv6, out error);
			if (String.IsNullOrEmpty(error))
			{
				return true;
			}
			return false;
		}

		internal static bool LookupProcessOwner(int port, out string processName, out int processId, out string error)
		{
			int num = 0;
			try
			{
				num = FindOwningProcessId(port, 2u, TcpTableClass.OwnerPidListener, out error);
				if (num < 1)
				{
					num = FindOwningProcessId(port, 23u, TcpTableClass.OwnerPidListener, out error);
				}
				processId = num;
				if (num < 1)
				{
					processName = string.Empty;
					if (string.IsNullOrEmpty(error))
					{
						return true;
					}
					return false;
				}
				processName = Process.GetProcessById(num).ProcessName.ToLower();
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
			int num = 0;
			try
			{
				num = FindOwningProcessId(port, 2u, TcpTableClass.OwnerPidConnections, out error);
				if (num <= 0 && includeIPv6)
				{
					return FindOwningProcessId(port, 23u, TcpTableClass.OwnerPidConnections, out error);
				}
				return num;
			}
			catch (Exception ex)
			{
				error = string.Format("Fiddler.Network.TCPTable> Unable to call IPHelperAPI function: {0}", ex.Message);
			}
			return 0;
		}

		private static int FindOwningProcessId(int port, uint addressFamily, TcpTableClass tableClass, out string error)
		{
			IntPtr intPtr = IntPtr.Zero;
			uint num = 32768u;
			try
			{
				intPtr = Marshal.AllocHGlobal(32768);
				uint num2 = GetExtendedTcpTable(intPtr, ref num, false, addressFamily, tableClass, 0u);
				while (122u == num2)
				{
					Marshal.FreeHGlobal(intPtr);
					num += 2048u;
					intPtr = Marshal.AllocHGlobal((int)num);
					num2 = GetExtendedTcpTable(intPtr, ref num, false, addressFamily, tableClass, 0u);
				}
				if (num2 != 0)
				{
					error = string.Format("!GetExtendedTcpTable() returned error #0x{0:x} when looking for port {1}", num2, port);
					return 0;
				}
				int num3;
				int ofsProcessId;
				int num4;
				if (addressFamily == 2)
				{
					num3 = 12;
					ofsProcessId = 12;
					num4 = 24;
				}
				else
				{
					num3 = 24;
					ofsProcessId = 32;
					num4 = 56;
				}
				int num5 = ((port & 0xFF) << 8) + ((port & 0xFF00) >> 8);
				int num6 = Marshal.ReadInt32(intPtr);
				if (num6 == 0)
				{
					error = null;
					return 0;
				}
				IntPtr intPtr2 = IntPtr.Add(intPtr, num3);
				for (int i = 0; i < num6; i++)
				{
					if (num5 == Marshal.ReadInt32(intPtr2))
					{
						error = null;
						return Marshal.ReadInt32(intPtr2, ofsProcessId);
					}
					intPtr2 = IntPtr.Add(intPtr2, num4);
				}
			}
			finally
			{
				Marshal.FreeHGlobal(intPtr);
			}
			error = null;
			return 0;
		}
	}
}
