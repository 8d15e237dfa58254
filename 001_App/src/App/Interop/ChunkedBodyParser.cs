/*
 * Parses an HTTP chunked transfer-coded body incrementally, without copying data: it only tracks
 * where the body ends and how many data bytes it holds. ProcessBytes moves a state machine through
 * each size line, an optional chunk extension, the chunk data and its CRLF, and after a zero-size
 * chunk through any trailer lines to the final empty line. The fields persist between calls, so
 * callers can feed any slices of a stream, including ones that split a size or a CRLF. Once
 * Completed is reached, remaining bytes in the same or a later call are counted as leftover and
 * the state becomes Overread. Malformed input stops processing with the Malformed state.
 */
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Fiddler;

namespace App.Interop
{
	#region ChunkedTranferState
	/// <summary>
	/// Tracks a single chunked body; no method resets the fields, so each body needs a new
	/// instance.
	/// </summary>
	internal class ChunkedBodyParser
    {
        /// <summary>
        /// Current position in the chunked grammar, kept between ProcessBytes calls so parsing
        /// resumes where the previous buffer ended.
        /// </summary>
        private ChunkedTransferState _state;

        /// <summary>
        /// While a size line is being read this holds the size accumulated so far; while chunk data
        /// is being read it holds the bytes of the chunk not yet seen.
        /// </summary>
        private int _chunkRemaining;

        /// <summary>
        /// Set only when bytes remain after Completed: the count of bytes after the final LF in
        /// that call.
        /// </summary>
        private int _leftoverBytes;

        /// <summary>
        /// Sum of chunk data bytes only; size lines, extensions, CRLFs and trailers are not
        /// counted.
        /// </summary>
        private int _bodyBytesRead;

		internal ChunkedTransferState state
		{
			get { return _state; }
		}

		internal ChunkedBodyParser()
        {
            _state = ChunkedTransferState.ReadStartOfSize;
        }

        /// <summary>
        /// Consumes up to count bytes from offset and returns the resulting state, returning early
        /// on Malformed, on Overread, or when a buffer ends inside chunk data. For example,
        /// "3\r\nabc\r\n0\r\n\r\n" reads size 3, skips "abc" plus its CRLF, reads size 0, then
        /// takes the lone CRLF as the final line and ends in Completed with GetBodyBytesRead giving
        /// 3.
        /// </summary>
        internal ChunkedTransferState ProcessBytes(byte[] data, int offset, int count)
        {
            while (count > 0)
            {
                ChunkedTransferState chunkedTransferState = this._state;
				switch (chunkedTransferState)
                {
                    case Fiddler.ChunkedTransferState.ReadStartOfSize:
                    {
                        //Read the first hex chars of the size
                        count--;
                        // The first character must be a hex digit, so an empty size or a leading
                        // CR is Malformed.
                        int byteValue = HexValue(data[offset ++]);
                        if (byteValue < 0)
                        {
                            chunkedTransferState = this._state = ChunkedTransferState.Malformed;
                            return chunkedTransferState;
                        }
                        // Requires _chunkRemaining to be zero at the start of a size line;
                        // otherwise this throws InvalidDataException instead of returning
                        // Malformed.
                        if (this._chunkRemaining != 0) throw new InvalidDataException("?");
                        this._chunkRemaining = byteValue;
                        this._state = ChunkedTransferState.ReadingSize;
                        break;
                    }
                    case Fiddler.ChunkedTransferState.ReadingSize:
                    {
                        count--;
                        byte sizeByte = data[offset ++];
                        int digit = HexValue(sizeByte);
                        if (digit > -1)
                        {
                            // Size accumulates as hex, e.g. "1A" gives 1, then 1 * 16 + 10 = 26; a size
                            // past int.MaxValue is an error.
                            if (this._chunkRemaining > (int.MaxValue - digit) / 16)
                            {
                                chunkedTransferState = this._state = ChunkedTransferState.Malformed;
                                return chunkedTransferState;
                            }
                            this._chunkRemaining = this._chunkRemaining * 16 + digit;
                        }
                        else
                        {
                            FiddlerApplication.DebugSpew("Reached Non-Size character '0x{0:X}'; block size is {1}", new object[2]
                            {
                sizeByte,
                this._chunkRemaining
                            });
                            // A non-hex byte ends the size: CR (13) expects the LF next, ';' (59)
                            // starts a chunk extension that is skipped up to CR, and any other
                            // byte, such as a space, is Malformed.
                            switch (sizeByte)
                            {
                                case 13:
                                    this._state = ChunkedTransferState.ReadLFAfterChunkHeader;
                                    break;
                                case 59:
                                    this._state = ChunkedTransferState.ReadingChunkExtToCR;
                                    break;
                                default:
                                    chunkedTransferState = this._state = ChunkedTransferState.Malformed;
                                    return chunkedTransferState;
                            }
                        }
                        break;
                    }
                    case Fiddler.ChunkedTransferState.ReadingChunkExtToCR:
                    {
                        // Skips extension bytes without checking them; the break leaves only the
                        // do-loop, and if the buffer ends first the state stays here for the next
                        // call.
                        do
                        {
                            count --;
                            if (data[offset ++] == 13)
                            {
                                this._state = ChunkedTransferState.ReadLFAfterChunkHeader;
                                break;
                            }
                        }
                        while (count > 0);
                        break;
                    }
                    case Fiddler.ChunkedTransferState.ReadLFAfterChunkHeader:
                    {
                        count --;
                        if (data[offset ++] != 10)
                        {
                            chunkedTransferState = this._state = Fiddler.ChunkedTransferState.Malformed;
                            return chunkedTransferState;
                        }
                        else
                        {
                            // A zero-size chunk is the last one, so control moves to the trailer
                            // instead of to data.
                            this._state = this._chunkRemaining == 0 ? ChunkedTransferState.ReadStartOfTrailer : ChunkedTransferState.ReadingBlock;
                            break;
                        }
                    }
                    case Fiddler.ChunkedTransferState.ReadingBlock:
                    {
                        // Chunk data is skipped, not copied. With 5 bytes remaining and 3
                        // available, remaining drops to 2 and the call returns ReadingBlock; with
                        // 8 available, offset advances by 5, 3 bytes stay in count and the loop
                        // goes on to the CR after the block.
                        if (this._chunkRemaining > count)
                        {
                            this._chunkRemaining -= count;
                            this._bodyBytesRead += count;
                            return ChunkedTransferState.ReadingBlock;
                        }
                        // An exact fit returns at once, so the CRLF after the block is read on the
                        // next call.
                        if (this._chunkRemaining == count)
                        {
                            this._chunkRemaining = 0;
                            this._bodyBytesRead += count;
                            chunkedTransferState = this._state = ChunkedTransferState.ReadCRAfterBlock;
                            return chunkedTransferState;
                        }
                        this._bodyBytesRead += this._chunkRemaining;
                        count -= this._chunkRemaining;
                        offset += this._chunkRemaining;
                        this._chunkRemaining = 0;
                        this._state = ChunkedTransferState.ReadCRAfterBlock;
                        break;
                    }
                    case Fiddler.ChunkedTransferState.ReadCRAfterBlock:
                    {
                        count --;
                        if (data[offset ++] == 13)
                        {
                            this._state = ChunkedTransferState.ReadLFAfterBlock;
                            break;
                        }
                        chunkedTransferState = this._state = Fiddler.ChunkedTransferState.Malformed;
                        return chunkedTransferState;
                    }
                    case Fiddler.ChunkedTransferState.ReadLFAfterBlock:
                    {
                        count --;
                        if (data[offset ++] != 10)
                        {
                            chunkedTransferState = this._state = Fiddler.ChunkedTransferState.Malformed;
                            return chunkedTransferState;
                        }
                        else
                        {
                            this._state = ChunkedTransferState.ReadStartOfSize;
                            if (this._chunkRemaining != 0)
                                FiddlerApplication.Log.LogFormat("! BUG BUG BUG Expecting {0} more", new object[1]
                                {
                  this._chunkRemaining
                                });
                            break;
                        }
                    }
                    case Fiddler.ChunkedTransferState.ReadStartOfTrailer:
                    {
                        count --;
                        // A CR as the first byte is the empty line that ends the body; any other
                        // byte begins a trailer header line.
                        this._state = data[offset ++] == 13 ? ChunkedTransferState.ReadFinalLF : ChunkedTransferState.ReadToTrailerCR;
                        break;
                    }
                    case Fiddler.ChunkedTransferState.ReadToTrailerCR:
                    {
                        count --;
                        // Trailer header content is not parsed; bytes are skipped until CR, across
                        // calls if needed.
                        if (data[offset ++] == 13)
                        {
                            this._state = ChunkedTransferState.ReadTrailerLF;
                            break;
                        }
                        break;
                    }
                    case Fiddler.ChunkedTransferState.ReadTrailerLF:
                    {
                        count --;
                        // After a trailer line's CRLF, the next line may be another trailer or the
                        // final empty line.
                        this._state = data[offset ++] == 10 ? ChunkedTransferState.ReadStartOfTrailer : ChunkedTransferState.Malformed;
                        break;
                    }
                    case Fiddler.ChunkedTransferState.ReadFinalLF:
                    {
                        count --;
                        // If the final LF is the last byte of the buffer, the loop ends and
                        // Completed is returned with _leftoverBytes still zero.
                        this._state = data[offset ++] == 10 ? ChunkedTransferState.Completed : ChunkedTransferState.Malformed;
                        break;
                    }
                    case Fiddler.ChunkedTransferState.Completed:
                    {
                        // The leftover bytes are the last count bytes of the slice passed in this
                        // call; the caller learns how many through GetLeftoverBytes.
                        this._leftoverBytes = count;
                        chunkedTransferState = this._state = Fiddler.ChunkedTransferState.Overread;
                        return chunkedTransferState;
                    }
                    default:
                    {
                        // Reached if called again with bytes after Malformed or Overread.
                        throw new InvalidDataException("We should never get called in state: " + this._state.ToString());
                    }
                }
            }
            return this._state;
        }

        internal int GetLeftoverBytes()
        {
            return this._leftoverBytes;
        }

        internal int GetBodyBytesRead()
        {
            return this._bodyBytesRead;
        }

        /// <summary>
        /// Maps an ASCII hex digit ('0'-'9', 'A'-'F', 'a'-'f') to 0 through 15, e.g. 'c' (99) gives
        /// 10 + (99 - 97) = 12, and returns -1 for any other byte.
        /// </summary>
        private int HexValue(byte value)
        {
            if (value >= 48 && value <= 57) return value - 48;
            if (value >= 65 && value <= 70)
                return 10 + (value - 65);
            if (value >= 97 && value <= 102)
                return 10 + (value - 97);
            return -1;
        }
    }
    #endregion

}
