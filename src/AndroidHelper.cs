/*
 * Lazily creates a single AndroidJavaClass handle for the game's Unity activity on first access,
 * then reuses it.
 */
using UnityEngine;

public static class AndroidHelper
{
    private static AndroidJavaClass ringtoss;
    public static AndroidJavaClass RingtossClass
    {
        get
        {
            if (AndroidHelper.ringtoss == null)
            {
                AndroidHelper.ringtoss = new AndroidJavaClass("com.cyletix.melvezo.ringtoss.RingtossUnityActivity");
            }
            return AndroidHelper.ringtoss;
        }
    }
}
