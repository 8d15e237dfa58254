using System;
using System.IO;
using System.Net.Sockets;
using App.Interop;

namespace Fiddler
{
    /// <summary>
    /// One connection of the proxy, to a client or to a server, with a read buffer: bytes read
    /// past the end of one message stay for the next one.
    /// </summary>
    internal class Pipe : IDisposable
    {
        private readonly Socket oSocket;

        private byte[] arrPending = new byte[0];

        // "host:port" of a server pipe, null for a client pipe
        internal readonly string sPoolKey;

        // client pipes: the process that owns the other end ("name:pid"), looked up once
        internal int iProcessID;

        internal string sProcess;

        // TLS over the socket (a decrypted tunnel's client, an https server); null: the socket itself
        internal Stream oStream;

        internal Pipe(Socket oSocket, string sPoolKey)
        {
            this.oSocket = oSocket;
            this.sPoolKey = sPoolKey;
        }

        internal Socket GetRawSocket()
        {
            return oSocket;
        }

        /// <summary>
        /// A pooled pipe is reusable while the server has neither closed it nor sent anything.
        /// </summary>
        internal bool IsAlive()
        {
            try
            {
                return arrPending.Length == 0 && !(oSocket.Poll(0, SelectMode.SelectRead) && oSocket.Available == 0);
            }
            catch (Exception)
            {
                return false;
            }
        }

        private bool Fill()
        {
            byte[] arrRead = new byte[16384];
            int iRead = (oStream != null) ? oStream.Read(arrRead, 0, arrRead.Length) : oSocket.Receive(arrRead);
            if (iRead < 1)
            {
                return false;
            }
            byte[] arrNew = new byte[arrPending.Length + iRead];
            Buffer.BlockCopy(arrPending, 0, arrNew, 0, arrPending.Length);
            Buffer.BlockCopy(arrRead, 0, arrNew, arrPending.Length, iRead);
            arrPending = arrNew;
            return true;
        }

        private byte[] Take(int iCount)
        {
            byte[] arrResult = new byte[iCount];
            Buffer.BlockCopy(arrPending, 0, arrResult, 0, iCount);
            byte[] arrRest = new byte[arrPending.Length - iCount];
            Buffer.BlockCopy(arrPending, iCount, arrRest, 0, arrRest.Length);
            arrPending = arrRest;
            return arrResult;
        }

        /// <summary>
        /// The bytes already read and not yet handed out.
        /// </summary>
        internal byte[] TakeBuffered()
        {
            return Take(arrPending.Length);
        }

        /// <summary>
        /// Reads a message head up to and including its empty line (CRLFCRLF, or LFLF); null when
        /// the peer closes before sending a byte of it.
        /// </summary>
        internal byte[] ReadHead()
        {
            int iScanned = 0;
            while (true)
            {
                if (iScanned == 0)
                {
                    // stray line ends between messages are dropped
                    int iSkip = 0;
                    while (iSkip < arrPending.Length && (arrPending[iSkip] == 13 || arrPending[iSkip] == 10)) iSkip++;
                    Take(iSkip);
                }
                for (int i = Math.Max(iScanned, 1); i < arrPending.Length; i++)
                {
                    if (arrPending[i] == 10 && (arrPending[i - 1] == 10 || (i >= 2 && arrPending[i - 1] == 13 && arrPending[i - 2] == 10)))
                    {
                        return Take(i + 1);
                    }
                }
                iScanned = arrPending.Length;
                if (!Fill())
                {
                    if (arrPending.Length == 0)
                    {
                        return null;
                    }
                    throw new IOException("The connection closed inside the message headers.");
                }
            }
        }

        /// <summary>
        /// Moves up to iMax bytes (all there are when iMax is negative) into oBody, reading from the
        /// socket only when none are buffered; false at the end of the stream.
        /// </summary>
        private bool MoveTo(MemoryStream oBody, long iMax)
        {
            if (arrPending.Length == 0 && !Fill())
            {
                return false;
            }
            byte[] arrMoved = Take((int)((iMax < 0) ? arrPending.Length : Math.Min(iMax, arrPending.Length)));
            lock (oBody)
            {
                oBody.Write(arrMoved, 0, arrMoved.Length);
            }
            return true;
        }

        /// <summary>
        /// Reads a body of lLength bytes into oBody (which a COMETPeek may read meanwhile).
        /// </summary>
        internal byte[] ReadBody(MemoryStream oBody, long lLength)
        {
            while (oBody.Length < lLength)
            {
                if (!MoveTo(oBody, lLength - oBody.Length))
                {
                    throw new IOException(string.Format("The connection closed after {0} of {1} body bytes.", oBody.Length, lLength));
                }
            }
            return oBody.ToArray();
        }

        /// <summary>
        /// Reads a chunked body, raw, up to where ChunkedBodyParser says it ends.
        /// </summary>
        internal byte[] ReadChunkedBody(MemoryStream oBody)
        {
            ChunkedBodyParser oParser = new ChunkedBodyParser();
            while (true)
            {
                if (arrPending.Length == 0 && !Fill())
                {
                    throw new IOException("The connection closed inside a chunked body.");
                }
                ChunkedTransferState oState = oParser.ProcessBytes(arrPending, 0, arrPending.Length);
                if (oState == ChunkedTransferState.Malformed)
                {
                    throw new InvalidDataException("The chunked body is malformed.");
                }
                MoveTo(oBody, arrPending.Length - (oState == ChunkedTransferState.Overread ? oParser.GetLeftoverBytes() : 0));
                if (oState == ChunkedTransferState.Completed || oState == ChunkedTransferState.Overread)
                {
                    return oBody.ToArray();
                }
            }
        }

        internal byte[] ReadToEnd(MemoryStream oBody)
        {
            while (MoveTo(oBody, -1))
            {
            }
            return oBody.ToArray();
        }

        internal void Send(byte[] arrData)
        {
            if (arrData != null && arrData.Length > 0)
            {
                if (oStream != null)
                {
                    oStream.Write(arrData, 0, arrData.Length);
                }
                else
                {
                    oSocket.Send(arrData);
                }
            }
        }

        public void Dispose()
        {
            try
            {
                oSocket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }
            oSocket.Close();
            try
            {
                if (oStream != null)
                {
                    oStream.Dispose();
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
