/*
 * Reads and writes on/off settings in PlayerPrefs, stored as the int 1 or 0 under fixed keys.
 */
using UnityEngine;

namespace Pelneno
{
    public class SettingsHelper
    {
        public static readonly string MUSIC_SETTING = "music_setting";
        public static readonly string SFX_SETTING = "sfx_setting";
        public static readonly string SHOW_TUTORIAL = "show_tutorial";

        public static bool GetBool(string key)
        {
            // A key that was never saved reads as 1, so every setting starts on; any stored value
            // other than 1 reads as off.
            int i = PlayerPrefs.GetInt(key, 1);
            return i == 1;
        }

        public static void SetBool(string key, bool value)
        {
            PlayerPrefs.SetInt(key, value ? 1 : 0);
        }
    }
}
