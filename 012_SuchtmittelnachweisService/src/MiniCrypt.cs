/*
 * Reversibly encodes strings whose characters are at most code 255 into text twice as long, and
 * decodes them back. TestString checks that a stored encoded value and its plain form match in
 * both directions.
 */
using System;

namespace SuchtmittelnachweisService
{
    public class MiniCrypt
    {
        public static string EncodeString(string encode)
        {
            string encoded = "";
            for (int i = 0; i < encode.Length; i++)
            {
                // A per-position value that repeats every 128 characters is XORed into each
                // character. Each of the result's two uppercase hex digits is then XORed with a
                // fixed value, so every input character yields two output characters.
                char xorchar = (char)((((i % 128) + 128) ^ 116));
                if (encode[i] > 255)
                    throw new Exception($"Keine Unicodezeichen für Minicrypt verwenden (Zeichen: {i}!");
                string shexval = ((int)encode[i] ^ (int)xorchar).ToString("X2");
                encoded += ((char)((int)shexval[0] ^ (int)97)).ToString();
                encoded += ((char)((int)shexval[1] ^ (int)105)).ToString();
            }
            return encoded;
        }

        public static void TestString(string hint, string encoded, string original)
        {
            // Throws if either argument is null or either direction fails to match; the message
            // includes the encoding expected for original.
            if (encoded == null || original == null || !DecodeString(encoded).Equals(original) || !encoded.Equals(EncodeString(original)))
                throw new Exception($"Für den Wert {hint} passt der kodierte String '{encoded}' nicht zur Vorlage '{original}'!"
                    + $" Der korrekt kodierte String müsste '{EncodeString(original)}' lauten");
        }

        public static string DecodeString(string decode)
        {
            string decoded = "";
            // Reads the input in pairs and undoes both XOR steps in reverse order. A trailing odd
            // character is ignored, and a pair that is not hex after the first step makes
            // int.Parse throw.
            for (int i = 0; i < decode.Length - 1; i += 2)
            {
                char xorchar = (char)((((i / 2 % 128) + 128) ^ 116));
                string @sbyte = ((char)((int)decode[i] ^ (int)97)).ToString() + ((char)((int)decode[i + 1] ^ (int)105)).ToString();
                int converted = (int.Parse(@sbyte, System.Globalization.NumberStyles.HexNumber) ^ xorchar);
                if (converted <= 255)
                    decoded += ((char)converted).ToString();
                else
                    return null;
            }
            return decoded;
        }
    }
}
