/*
 * Holds the enums for a session's processing stages, connection reuse, header-parse warnings and
 * chunked-body parsing, plus a callback that takes one session.
 */
using System;
using System.Diagnostics.CodeAnalysis;

using Fiddler;

namespace Fiddler
{
    public delegate void SessionStateHandler(Session oSession);

    /// <summary>
    /// Stages are numbered in processing order, from Created 0 to Done 11; Aborted is 12, above
    /// Done, so a check like state &gt;= Done is true for both.
    /// </summary>
    public enum SessionStates
    {
        Created = 0,
        ReadingRequest = 1,
        AutoTamperRequestBefore = 2,
        HandTamperRequest = 3,
        AutoTamperRequestAfter = 4,
        SendingRequest = 5,
        ReadingResponse = 6,
        AutoTamperResponseBefore = 7,
        HandTamperResponse = 8,
        AutoTamperResponseAfter = 9,
        SendingResponse = 10,
        Done = 11,
        Aborted = 12
    }

    public enum ContinueTransactionReason : byte
    {
        None = 0,
        Authenticate = 1,
        Redirect = 2,
        Tunnel = 3
    }

    public enum PipeReusePolicy
    {
        NoRestrictions = 0,
        MarriedToClientProcess = 1,
        MarriedToClientPipe = 2,
        NoReuse = 3
    }

    /// <summary>
    /// Bit flags: headers that were malformed and ended with LFLF report 5.
    /// </summary>
    [Flags]
    public enum HTTPHeaderParseWarnings
    {
        None = 0,
        EndedWithLFLF = 1,
        EndedWithLFCRLF = 2,
        Malformed = 4
    }

    /// <summary>
    /// The reading states follow the order of the chunked-encoding parts on the wire: size line,
    /// optional extension up to CR, LF, data block, CRLF, then trailer lines and a final LF.
    /// </summary>
    internal enum ChunkedTransferState
    {
        Unknown = 0,
        ReadStartOfSize = 1,
        ReadingSize = 2,
        ReadingChunkExtToCR = 3,
        ReadLFAfterChunkHeader = 4,
        ReadingBlock = 5,
        ReadCRAfterBlock = 6,
        ReadLFAfterBlock = 7,
        ReadStartOfTrailer = 8,
        ReadToTrailerCR = 9,
        ReadTrailerLF = 10,
        ReadFinalLF = 11,
        Completed = 12,
        Overread = 13,
        Malformed = 14
    }
}
