/*
 * Holds the user-scoped IsRestarting flag, false until set, read and written through the single
 * synchronized instance that Default returns.
 */
using System.Configuration;

namespace GARLALIX.Properties
{
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static readonly Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("False")]
        public bool IsRestarting
        {
            get { return (bool)this["IsRestarting"]; }
            set { this["IsRestarting"] = value; }
        }
    }
}
