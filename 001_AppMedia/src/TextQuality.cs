namespace App.Media {
    /// <summary>
    /// Scores from 0 to 10 how readable a text is: the share of its characters that are not
    /// control characters or U+FFFD, the marks a wrong decoding leaves; strict counts '?' among
    /// them too. Empty text scores 0.
    /// </summary>
    internal static class TextQuality {
        internal static int Score(string value, bool strict) {
            if (string.IsNullOrEmpty(value)) {
                return 0;
            }
            int garbled = 0;
            for (int i = 0; i < value.Length; i++) {
                char c = value[i];
                if (char.IsControl(c) || c == '\uFFFD' || (strict && c == '?')) {
                    garbled++;
                }
            }
            return (value.Length - garbled) * 10 / value.Length;
        }
    }
}
