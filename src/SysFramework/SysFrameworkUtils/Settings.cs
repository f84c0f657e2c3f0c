using System.Configuration;

namespace SysFrameworkUtils
{
    public static class Settings
    {
        /// <summary>
        /// The named value of the appSettings in the program's App.config; null when it is not set.
        /// </summary>
        public static string GetSettingValue(string p_strName)
        {
            return ConfigurationManager.AppSettings[p_strName];
        }
    }
}
