/*
 * Declares a tunnel that counts bytes each way, reports openness and closes.
 */
using Fiddler;

namespace Fiddler
{
    public interface ITunnel
    {
        long IngressByteCount { get; }

        long EgressByteCount { get; }

        void CloseTunnel();

        bool IsOpen { get; }
    }
}
