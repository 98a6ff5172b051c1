// Stand-in for R2API's LanguageAPI: tokens and overlays written at run time, and the reload of
// the language files.
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace R2API
{
    public static class LanguageAPI
    {
        /// <summary>Token texts written at run time, by "language:token".</summary>
        internal static readonly Dictionary<string, string> tokens = new Dictionary<string, string>();
        internal static readonly List<LanguageOverlay> overlays = new List<LanguageOverlay>();

        public static void AddOrUpdateToken(string token, string text, string language)
        {
            tokens[language + ":" + token] = text;
        }

        public static LanguageOverlay AddOverlay(string token, string text, string language)
        {
            var overlay = new LanguageOverlay { token = token, text = text, language = language };
            overlays.Add(overlay);
            return overlay;
        }

        /// <summary>Not inlined, so that a Harmony postfix on it runs whoever calls it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ReloadAllLanguageFiles() { Reload(); }

        /// <summary>
        /// The files' text replaces the tokens written at run time; there are no language files
        /// here, so those tokens are dropped. Overlays stay.
        /// </summary>
        internal static void Reload() { tokens.Clear(); }

        public sealed class LanguageOverlay
        {
            internal string token;
            internal string text;
            internal string language;

            public void Remove() { overlays.Remove(this); }
        }
    }
}
