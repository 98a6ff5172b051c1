// Stand-in for the game: its load event and how it reads a token's text.
using System;
using R2API;

namespace RoR2
{
    public static class RoR2Application
    {
        /// <summary>Raised by the game once its content is loaded.</summary>
        public static Action onLoadFinished;
    }

    public static class Language
    {
        /// <summary>The newest overlay still in place, else the token's text, else the token itself.</summary>
        public static string GetString(string token, string language)
        {
            for (int i = LanguageAPI.overlays.Count - 1; i >= 0; i--)
            {
                var overlay = LanguageAPI.overlays[i];
                if (overlay.token == token && overlay.language == language) return overlay.text;
            }
            string text;
            return LanguageAPI.tokens.TryGetValue(language + ":" + token, out text) ? text : token;
        }
    }
}
