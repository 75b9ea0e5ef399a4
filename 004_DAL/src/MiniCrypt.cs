/*
 * Reversible character encoding. EncodeString XORs each character with a key taken from its
 * position, writes the byte as two hex digits, and XORs those digits with fixed letters.
 * DecodeString undoes these steps pair by pair. TestString checks that an encoded string and a
 * plain string match in both directions.
 */
using System;
using System.Globalization;

namespace DAL
{
    public class MiniCrypt
    {
        public static string EncodeString(string encode)
        {
            string res = "";
            for (int i = 0; i < encode.Length; i++)
            {
                // The key depends only on i mod 128, so it repeats every 128 characters. For
                // example, "A" at position 0 encodes to "#\".
                char k = (char)(((i % 128) + 128) ^ 116);
                if (encode[i] > 255)
                {
                    throw new Exception(string.Format("Keine Unicodezeichen für Minicrypt verwenden (Zeichen: {0}!", i));
                }
                string temp = ((byte)(encode[i] ^ k)).ToString("X2");
                res += ((char)(temp[0] ^ 'a')).ToString();
                res += ((char)(temp[1] ^ 'i')).ToString();
            }
            return res;
        }

        public static void TestString(string hint, string encoded, string original)
        {
            // The check runs both ways, decoding the encoded string and re-encoding the original.
            // On a mismatch the message includes the correct encoding.
            if (encoded == null || original == null || !DecodeString(encoded).Equals(original) || !encoded.Equals(EncodeString(original)))
            {
                throw new Exception(string.Format("Für den Wert {0} passt der kodierte String '{1}' nicht zur Vorlage '{2}'! Der korrekt kodierte String müsste '{3}' lauten", hint, encoded, original, EncodeString(original)));
            }
        }

        public static string DecodeString(string decode)
        {
            string res = "";
            // Two input characters make one output character, using key index i/2; an odd trailing
            // character is ignored.
            for (int i = 0; i < decode.Length - 1; i += 2)
            {
                char k = (char)(((i / 2 % 128) + 128) ^ 116);
                int number = Int32.Parse((((char)(decode[i] ^ 'a'))).ToString() + ((char)(decode[i + 1] ^ 'i')).ToString(), NumberStyles.HexNumber) ^ k;
                if (number > 255)
                {
                    return null;
                }
                else
                {
                    res += ((char)number).ToString();
                }
            }
            return res;
        }
    }
}
