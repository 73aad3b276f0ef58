using DAction360D.Properties;

namespace DAction360D.Common
{
    class ResourceUtil
    {
        /// <summary>
        /// The string of the given key from Properties.Languages.
        /// </summary>
        public static string GetLanguagesResource(string key)
        {
            return Languages.ResourceManager.GetString(key, Languages.Culture);
        }
    }
}
