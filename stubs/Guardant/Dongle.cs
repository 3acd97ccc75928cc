// Stand-in for the protection dongle's API. The dongle is a device that is not here, so no key
// is ever found on it and every check is refused.
namespace Guardant
{
    public static class Dongle
    {
        /// <summary>
        /// Whether a dongle holding the key answers.
        /// </summary>
        public static bool Check(string key)
        {
            return false;
        }
    }
}
