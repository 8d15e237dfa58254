/*
 * Collects interop-side constants, a per-session callback delegate, state and status enumerations,
 * and small value structs. HandleUnion places every field at offset zero, so all its fields alias
 * the same bytes, and ValueEntry pairs one such union with a ValueKind.
 */
using System;
using System.Runtime.InteropServices;

namespace App.Interop
{
    internal static class AppConstants
    {
        public const string ProductName = "Contoso Fiddler";
    }
}
namespace App.Interop
{
    /// <summary>
    /// Callback shape for handlers that receive one Fiddler session.
    /// </summary>
    internal delegate void SessionHandler(Fiddler.Session oSession);

    internal enum ToggleState : uint
    {
        Off,

        On
    }

    internal enum WorkerState
    {
        None,

        Started,

        Running,

        Paused,

        Stopped,

        Failed
    }

    internal enum ValueKind : uint
    {
        Small = 3u,

        Large = 8u
    }

    /// <summary>
    /// Backed by uint so that codes above int.MaxValue, such as InvalidHandle, fit without
    /// unchecked casts.
    /// </summary>
    internal enum SecurityStatus : uint
    {
        Success = 0u,

        InvalidHandle = 2148204545u,

        InvalidToken = 2148204546u,

        ContinueNeeded = 2148204547u,

        CompleteNeeded = 2148204548u,

        CompleteAndContinue = 2148204800u,

        ContextExpired = 2148204817u,

        BufferTooSmall = 2148098064u,

        OutOfSequence = 2148204801u,

        UnsupportedFunction = 134262800u,

        NoCredentials = 2148073480u
    }

    /// <summary>
    /// Numbering starts at 1, so the implicit values are Normal = 2, High = 3 and Critical = 4.
    /// </summary>
    internal enum LogLevel : uint
    {
        Low = 1u,

        Normal,

        High,

        Critical
    }

    internal enum SwitchState : uint
    {
        Disabled = 0u,

        Enabled = 1u
    }

    internal enum StageKind : uint
    {
        Initial = 1u,

        Connecting,

        Negotiating,

        Established,

        Closed
    }

    internal enum ConnectionState : uint
    {
        Idle,

        Connecting,

        Connected,

        Closing,

        Closed
    }

    /// <summary>
    /// Members are single bits meant to be combined with bitwise OR, for example Read | Write = 3.
    /// </summary>
    [Flags]
    internal enum AccessFlags : uint
    {
        Read = 1u,

        Write = 2u,

        Append = 4u,

        Create = 16u,

        Delete = 32u,

        Hidden = 64u,

        Archive = 128u,

        Shared = 256u,

        Locked = 512u,

        Compressed = 1024u,

        Encrypted = 2048u,

        Temporary = 4096u,

        Sparse = 8192u
    }

    internal struct LargeIntegerParts
    {
        public uint Tag;

        public IntPtr Address;
    }

    internal struct HandleParts
    {
        public uint Tag;

        public IntPtr Address;
    }

    [StructLayout(LayoutKind.Explicit)]
    internal struct HandleUnion
    {
        [FieldOffset(0)]
        public IntPtr RawHandle;

        [FieldOffset(0)]
        public IntPtr RawPointer;

        [FieldOffset(0)]
        public IntPtr RawValue;

        /// <summary>
        /// HandleParts is wider than an IntPtr, so the union grows to its size, and writing Tag
        /// overwrites the first four bytes of every IntPtr field here.
        /// </summary>
        [FieldOffset(0)]
        public HandleParts Parts;

        [FieldOffset(0)]
        public IntPtr ExtraPointer;

        [FieldOffset(0)]
        public HandleParts SecondParts;

        [FieldOffset(0)]
        public IntPtr TailPointer;

        internal struct ValueEntry
        {
            public ValueKind Kind;

            public HandleUnion Value;
        }
    }
}
