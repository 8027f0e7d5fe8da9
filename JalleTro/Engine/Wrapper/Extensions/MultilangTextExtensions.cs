/*
 * Helpers for multilingual text: look up the text for one language, or build one entry per
 * language sharing the same value.
 */
using System.Collections.Generic;
using System.Linq;

namespace JalleTro.Engine.Wrapper.Extensions
{
    public static class MultilangTextExtensions
    {
        public static string GetTranslation(this IEnumerable<TranslatedText> multiLangText, string language)
        {
            // Null when no language matches; duplicate languages make SingleOrDefault throw.
            return multiLangText.SingleOrDefault(s => s.Lang == language)?.Text;
        }

        public static IList<TranslatedText> GenerateTranslationsWithValue(this string value,
            IEnumerable<string> languages)
        {
            return languages.Select(l => new TranslatedText
            {
                Lang = l,
                Text = value,
            }).ToList();
        }
    }
}
