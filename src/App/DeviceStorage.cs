/*
 * Static pass-through wrappers that save and load string values by key through CustomPlayerPrefs,
 * with an optional default on read.
 */
namespace App
{
    public class DeviceStorage
    {
        public static void SetString(string key, string value)
        {
            CustomPlayerPrefs.SetString(key, value);
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return CustomPlayerPrefs.GetString(key, defaultValue);
        }
        
    }
}
