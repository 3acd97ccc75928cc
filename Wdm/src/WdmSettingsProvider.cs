/*
 * A settings provider keyed by the Wdm module id, which it makes public.
 */
using Mars.Common.Profiles;

namespace Mars.inPhoto.Wdm
{
    internal class WdmSettingsProvider : CoreSettingsProvider
    {
        public const string WdmModuleId = "Wdm";

        public WdmSettingsProvider()
            : base(WdmModuleId)
        {
        }
    }
}
