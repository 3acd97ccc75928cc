using Guardant;
using Mars.Common.Exceptions;

namespace Mars.inPhoto.Core.Protection
{
    public static class ProtectionStatus
    {
        /// <summary>
        /// The key that the protection dongle must hold; null where the program is not bound to
        /// a dongle.
        /// </summary>
        public static string GuardantKey { get; set; }
    }

    public static class GuardantCheck
    {
        /// <summary>
        /// Throws unless the protection dongle answers to the key, so that nothing goes ahead
        /// without it.
        /// </summary>
        public static void HandleStrict()
        {
            if (!Dongle.Check(ProtectionStatus.GuardantKey))
                throw new MarsException("The protection key is not found");
        }
    }
}
