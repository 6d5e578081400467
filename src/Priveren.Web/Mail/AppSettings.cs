/*
 * Reads keys of the application's appSettings section; a missing key gives the default, and the
 * one-argument overload uses an empty string.
 */
namespace Priveren.Web.Mail
{
    using System.Configuration;

    /// <summary>
    /// Reads the appSettings of web.config.
    /// </summary>
    public static class AppSettings
    {
        public static string GetSetting(string key)
        {
            return GetSetting(key, string.Empty);
        }

        public static string GetSetting(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }
}
