/*
 * Decompresses a buffer of consecutive blocks using the Windows Compression API's raw Xpress
 * decompressor. Each block has an 8-byte header, a 4-byte uncompressed size then a 4-byte
 * compressed size, read by BitConverter in machine byte order, followed by that many compressed
 * bytes. One decompressor handle is created, reused for every block and closed in the finally
 * block. Each block's output is appended to a memory stream, which is returned as one array.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace WindowsPlatform
{
	internal static class ByteTransformer
	{
		/// <summary>
		/// Values 1 to 5 are sequential algorithm ids, not separate bits; Raw is combined with one
		/// of them.
		/// </summary>
		[Flags]
		private enum CompressorOptions : uint
		{
			None,
			Null,
			MsZip,
			Xpress,
			XpressHuff,
			Lzms,
			Raw = 0x20000000u
		}

		[DllImport("cabinet", EntryPoint = "CreateDecompressor", SetLastError = true)]
		private static extern bool CreateDecompressor(CompressorOptions algorithm, IntPtr allocationRoutines, out IntPtr decompressorHandle);

		[DllImport("cabinet", EntryPoint = "CloseCompressor", SetLastError = true)]
		private static extern bool CloseCompressor(IntPtr compressorHandle);

		[DllImport("cabinet", EntryPoint = "Decompress", SetLastError = true)]
		private static extern bool Decompress(IntPtr decompressorHandle, byte[] compressedData, UIntPtr compressedDataSize, byte[] uncompressedBuffer, IntPtr uncompressedBufferSize, out UIntPtr uncompressedDataSize);

		[DllImport("cabinet", EntryPoint = "CloseDecompressor", SetLastError = true)]
		private static extern bool CloseDecompressor(IntPtr decompressorHandle);

		public static byte[] DecompressBlocks(byte[] data)
		{
			// Inputs under 9 bytes return an empty array instead of throwing.
			if (data.Length < 9)
			{
				return new byte[0];
			}
			MemoryStream memoryStream = new MemoryStream();
			IntPtr phContext;
			if (!CreateDecompressor(CompressorOptions.Raw | CompressorOptions.Xpress, IntPtr.Zero, out phContext))
			{
				throw new Win32Exception(Marshal.GetLastWin32Error());
			}
			try
			{
				int offset = 0;
				UIntPtr puiUncompressedDataSize = default(UIntPtr);
				do
				{
					// A trailing fragment after a block, such as 3 leftover bytes, fails here.
					if (data.Length - offset < 8)
					{
						throw new InvalidDataException(string.Format("Expecting a block header of 8 bytes, but only {0:N0} bytes remain in this stream", data.Length - offset));
					}
					int uncompressedSize = BitConverter.ToInt32(data, offset);
					offset += 4;
					// Caps each output allocation at one billion bytes.
					if (uncompressedSize < 0 || uncompressedSize > 1000000000)
					{
						throw new InvalidDataException(string.Format("Uncompressed data was too large {0:N0} bytes", uncompressedSize));
					}
					int compressedSize = BitConverter.ToInt32(data, offset);
					offset += 4;
					// Keeps the block copy and the offset advance within data.
					if (compressedSize < 0 || compressedSize > data.Length - offset)
					{
						throw new InvalidDataException(string.Format("Expecting {0:N0} bytes of compressed data, but only {1:N0} bytes remain in this stream", compressedSize, data.Length - offset));
					}
					byte[] compressedBlock = new byte[compressedSize];
					Buffer.BlockCopy(data, offset, compressedBlock, 0, compressedBlock.Length);
					byte[] uncompressedBlock = new byte[uncompressedSize];
					if (!Decompress(phContext, compressedBlock, (UIntPtr)(ulong)compressedBlock.Length, uncompressedBlock, (IntPtr)uncompressedBlock.Length, out puiUncompressedDataSize))
					{
						throw new InvalidDataException(string.Format("Unable to decompress a block of {0:N0} bytes (error {1})", compressedSize, Marshal.GetLastWin32Error()));
					}
					// Writes only the count the decompressor reports, which may be less than the
					// header's size.
					memoryStream.Write(uncompressedBlock, 0, (int)puiUncompressedDataSize.ToUInt32());
					offset += compressedSize;
				}
				while (offset < data.Length);
			}
			finally
			{
				CloseDecompressor(phContext);
			}
			return memoryStream.ToArray();
		}
	}
}
