using System.Configuration;

namespace AVIndexer
{
    /// <summary>
    /// The program's settings, from appSettings in its configuration file, with their defaults.
    /// </summary>
    internal static class AppSettings
    {
        public static string MediaInfoPath
        {
            get { return Get("MediaInfoPath", "/usr/bin/mediainfo"); }
        }

        public static string MPlayerPath
        {
            get { return Get("MPlayerPath", "/usr/bin/mplayer"); }
        }

        /// <summary>
        /// "mplayer" or "vlc": the player of local and http media.
        /// </summary>
        public static string Player
        {
            get { return Get("Player", "mplayer"); }
        }

        private static string Get(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
