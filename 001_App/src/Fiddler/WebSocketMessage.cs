/*
 * Declares an empty WebSocket message class, flags that describe a message, and the frame type
 * codes.
 */
using System;

namespace Fiddler
{
    /// <summary>
    /// One message of a WebSocket connection (handed to IWSMInspector).
    /// </summary>
    public class WebSocketMessage
    {
    }

    /// <summary>
    /// Bit flags, so a message that is both aborted and breakpointed carries 9.
    /// </summary>
    [Flags]
    public enum WSMFlags
    {
        None = 0,
        Aborted = 1,
        GeneratedByFiddler = 2,
        Assembled = 4,
        Breakpointed = 8
    }

    /// <summary>
    /// The byte values follow the 4-bit WebSocket opcode, so every value from 0 to 15 has a name;
    /// 0x8 and above are control frames.
    /// </summary>
    public enum WebSocketFrameTypes : byte
    {
        Continuation = 0x0,
        Text = 0x1,
        Binary = 0x2,
        Reservedx3 = 0x3,
        Reservedx4 = 0x4,
        Reservedx5 = 0x5,
        Reservedx6 = 0x6,
        Reservedx7 = 0x7,
        Close = 0x8,
        Ping = 0x9,
        Pong = 0xA,
        ReservedxB = 0xB,
        ReservedxC = 0xC,
        ReservedxD = 0xD,
        ReservedxE = 0xE,
        ReservedxF = 0xF
    }
}
