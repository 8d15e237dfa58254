/*
 * Holds one shared message text for operations this platform doesn't support.
 */
namespace PlatformSupport
{
    internal static class UnsupportedMessages
    {
        public const string UnsupportedPlatformMessage = "This method is not supported on your platform.";
    }
}
