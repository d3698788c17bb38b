// Stand-in for the Chinese pinyin library (not served here): only the members this library calls.
// It has no pinyin dictionary (no served package holds one), so Chinese characters are NOT
// converted: Latin letters and digits pass through (letters lowercased with LOWERCASE) and every
// other character stays as it is.
namespace Chinese
{
    /// <summary>How <see cref="Pinyin.GetString"/> formats its output.</summary>
    [Flags]
    public enum PinyinFormat
    {
        /// <summary>Lowercase the output.</summary>
        LOWERCASE = 1,
        /// <summary>Leave the tones out.</summary>
        WITHOUT_TONE = 2,
    }

    /// <summary>Pinyin conversion (a stand-in without a dictionary).</summary>
    public static class Pinyin
    {
        /// <summary>
        /// Returns <paramref name="text"/> with Latin letters lowercased when
        /// <see cref="PinyinFormat.LOWERCASE"/> is set; all other characters unchanged.
        /// </summary>
        public static string GetString(string text, PinyinFormat format)
        {
            if (string.IsNullOrEmpty(text) || !format.HasFlag(PinyinFormat.LOWERCASE)) return text;
            var chars = text.ToCharArray();
            for (var i = 0; i < chars.Length; i++)
                if (chars[i] is >= 'A' and <= 'Z') chars[i] = (char)(chars[i] + ('a' - 'A'));
            return new string(chars);
        }
    }
}
