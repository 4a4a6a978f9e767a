using System;
using HarmonyLib;
using UnityEngine;

namespace WaitWhat
{
    /// <summary>
    /// Reports Menu and TextInput as visible while the menu is open, for the frame it
    /// closes in, or while the shortcut is active, so the game ignores player input.
    /// </summary>
    internal static class InputBlockPatches
    {
        [HarmonyPatch(typeof(Menu), "IsVisible")]
        private static class MenuIsVisible
        {
            private static void Postfix(ref bool __result)
            {
                // This can only force true. It never hides a menu the game reports as open.
                if (Blocking) __result = true;
            }
        }

        [HarmonyPatch(typeof(TextInput), "IsVisible")]
        private static class TextInputIsVisible
        {
            private static void Postfix(ref bool __result)
            {
                if (Blocking) __result = true;
            }
        }

        private static bool _open;
        private static bool _bypass;
        /// <summary>
        /// -1 means no frame is blocked until the menu has closed once.
        /// </summary>
        private static int _blockUntilFrame = -1;

        public static Func<bool> ShortcutActive = () => false;

        public static void SetOpen(bool open)
        {
            _open = open;
            if (!open)
                _blockUntilFrame = Time.frameCount;  // Hide runs during input processing
        }

        private static bool Blocking =>
            !_bypass && (_open || Time.frameCount <= _blockUntilFrame || ShortcutActive());

        /// <summary>
        /// Lets the mod read the real visibility. The flag is cleared in finally even if the check
        /// throws. Nested calls are not supported, because the inner one clears the flag early.
        /// </summary>
        public static bool Unblocked(Func<bool> check)
        {
            _bypass = true;
            try { return check(); }
            finally { _bypass = false; }
        }
    }
}
