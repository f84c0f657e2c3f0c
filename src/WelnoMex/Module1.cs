/*
 * Holds product identifier constants, the clock-check status values and an initialization hook.
 */
namespace WelnoMex
{
    public static class AutoGuid
    {
        public const string ProductId = "PRODUCT_ID_PLACEHOLDER";
        
        public const string ProductIdKey = "PRODUCT_ID_KEY_PLACEHOLDER";

        public const string ProuctIdEncryptionKey = "PRODUCT_ID_ENCRYPTION_KEY_PLACEHOLDER";
    }
}

namespace WelnoMex
{
    /// <summary>
    /// Success is true only for Valid; MachineClockGuard returns ReactivationRequired for every
    /// failure.
    /// </summary>
    internal enum MachineClockValidationStatus
    {
        Valid,
        ReactivationRequired
    }
}

class Module1
{
    internal static void Initialize()
    {
    }
}
