/*
 * Wraps Unity's Application queries as static read-only flags, each comparing against one
 * RuntimePlatform value or fixed to a constant, so callers can branch on where the game runs.
 */
using UnityEngine;

namespace Melvezo
{
    public static class ApplicationEx
    {
        public static bool isEditor
        {
            get { return Application.isEditor; }
        }

        public static bool isWindowsEditor
        {
            get { return Application.platform == RuntimePlatform.WindowsEditor; }
        }

        public static bool isWindow
        {
            // True only in a Windows player build; the Windows editor reports WindowsEditor
            // instead, which isWindowsEditor covers.
            get { return Application.platform == RuntimePlatform.WindowsPlayer; }
        }

        public static bool isOSX
        {
            // Compares against OSXEditor alone, so a macOS player build reports false.
            get { return Application.platform == RuntimePlatform.OSXEditor; }
        }

        public static bool isAndroid
        {
            get { return Application.platform == RuntimePlatform.Android; }
        }

        public static bool isIPhone
        {
            get { return Application.platform == RuntimePlatform.IPhonePlayer; }
        }

        public static bool isPS4
        {
            // Constant false on every platform, as is isXboxOne below, while isTargetSticky is
            // constant true.
            get { return false; }
        }

        public static bool isXboxOne
        {
            get { return false; }
        }

        public static bool isTargetSticky
        {
            get { return true; }
        }

        public static bool IsEditorNotPlaying
        {
            // True while the editor is in edit mode, false both in play mode and in any player
            // build.
            get { return Application.isEditor && !Application.isPlaying; }
        }
    }
} // namespace Melvezo
