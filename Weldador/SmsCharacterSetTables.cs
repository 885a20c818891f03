using System.Collections.Generic;

namespace Weldador
{
    /// <summary>
    /// The GSM 03.38 (3GPP TS 23.038) 7-bit alphabets, keyed by septet: the default alphabet, its
    /// extension table (reached through the escape septet 0x1B), and the national locking-shift
    /// (UDH IEI 0x25) and single-shift (UDH IEI 0x24) tables chosen by language id. A language id
    /// without a table of that kind falls back to the default. The escape septet is in no table.
    /// </summary>
    public class SmsCharacterSetTables
    {
        public const byte LanguageTurkish = 1;
        public const byte LanguageSpanish = 2;
        public const byte LanguagePortuguese = 3;

        /// <summary>
        /// A locking-shift table, one character per septet 0x00-0x7F; position 0x1B is the escape.
        /// </summary>
        static Dictionary<byte, char> FromString(string table)
        {
            Dictionary<byte, char> characterSet = new Dictionary<byte, char>();
            for (int n = 0; n < table.Length; n++)
            {
                if (n != 0x1B)
                {
                    characterSet.Add((byte)n, table[n]);
                }
            }
            return characterSet;
        }

        public static readonly Dictionary<byte, char> DefaultCharacterSet = FromString(
            "@£$¥èéùìòÇ\nØø\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BÆæßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
            "¡ABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§¿abcdefghijklmnopqrstuvwxyzäöñüà");

        public static readonly Dictionary<byte, char> DefaultExtensionSet = new Dictionary<byte, char>
        {
            { 0x0A, '\f' }, { 0x14, '^' }, { 0x28, '{' }, { 0x29, '}' }, { 0x2F, '\\' },
            { 0x3C, '[' }, { 0x3D, '~' }, { 0x3E, ']' }, { 0x40, '|' }, { 0x65, '€' }
        };

        static readonly Dictionary<byte, Dictionary<byte, char>> lockingShiftTables = new Dictionary<byte, Dictionary<byte, char>>
        {
            { LanguageTurkish, FromString(
                "@£$¥€éùıòÇ\nĞğ\rÅåΔ_ΦΓΛΩΠΨΣΘΞ\u001BŞşßÉ !\"#¤%&'()*+,-./0123456789:;<=>?" +
                "İABCDEFGHIJKLMNOPQRSTUVWXYZÄÖÑÜ§çabcdefghijklmnopqrstuvwxyzäöñüà") },
            { LanguagePortuguese, FromString(
                "@£$¥êéúíóç\nÔô\rÁáΔ_ªÇÀ∞^\\€Ó|\u001BÂâÊÉ !\"#º%&'()*+,-./0123456789:;<=>?" +
                "ÍABCDEFGHIJKLMNOPQRSTUVWXYZÃÕÚÜ§~abcdefghijklmnopqrstuvwxyzãõ`üà") }
        };

        static readonly Dictionary<byte, Dictionary<byte, char>> singleShiftTables = new Dictionary<byte, Dictionary<byte, char>>
        {
            { LanguageTurkish, new Dictionary<byte, char>
                {
                    { 0x0A, '\f' }, { 0x14, '^' }, { 0x28, '{' }, { 0x29, '}' }, { 0x2F, '\\' },
                    { 0x3C, '[' }, { 0x3D, '~' }, { 0x3E, ']' }, { 0x40, '|' }, { 0x47, 'Ğ' },
                    { 0x49, 'İ' }, { 0x53, 'Ş' }, { 0x63, 'ç' }, { 0x65, '€' }, { 0x67, 'ğ' },
                    { 0x69, 'ı' }, { 0x73, 'ş' }
                } },
            { LanguageSpanish, new Dictionary<byte, char>
                {
                    { 0x09, 'ç' }, { 0x0A, '\f' }, { 0x14, '^' }, { 0x28, '{' }, { 0x29, '}' },
                    { 0x2F, '\\' }, { 0x3C, '[' }, { 0x3D, '~' }, { 0x3E, ']' }, { 0x40, '|' },
                    { 0x41, 'Á' }, { 0x49, 'Í' }, { 0x4F, 'Ó' }, { 0x55, 'Ú' }, { 0x61, 'á' },
                    { 0x65, '€' }, { 0x69, 'í' }, { 0x6F, 'ó' }, { 0x75, 'ú' }
                } },
            { LanguagePortuguese, new Dictionary<byte, char>
                {
                    { 0x05, 'ê' }, { 0x09, 'ç' }, { 0x0A, '\f' }, { 0x0B, 'Ô' }, { 0x0C, 'ô' },
                    { 0x0E, 'Á' }, { 0x0F, 'á' }, { 0x12, 'Φ' }, { 0x13, 'Γ' }, { 0x14, '^' },
                    { 0x15, 'Ω' }, { 0x16, 'Π' }, { 0x17, 'Ψ' }, { 0x18, 'Σ' }, { 0x19, 'Θ' },
                    { 0x1F, 'Ê' }, { 0x28, '{' }, { 0x29, '}' }, { 0x2F, '\\' }, { 0x3C, '[' },
                    { 0x3D, '~' }, { 0x3E, ']' }, { 0x40, '|' }, { 0x41, 'À' }, { 0x49, 'Í' },
                    { 0x4F, 'Ó' }, { 0x55, 'Ú' }, { 0x5B, 'Ã' }, { 0x5C, 'Õ' }, { 0x61, 'Â' },
                    { 0x65, '€' }, { 0x69, 'í' }, { 0x6F, 'ó' }, { 0x75, 'ú' }, { 0x7B, 'ã' },
                    { 0x7C, 'õ' }, { 0x7F, 'â' }
                } }
        };

        /// <summary>
        /// The national locking-shift table that replaces the default alphabet.
        /// </summary>
        public static Dictionary<byte, char> GetCharacterSet(byte languageId)
        {
            Dictionary<byte, char> characterSet;
            return lockingShiftTables.TryGetValue(languageId, out characterSet) ? characterSet : DefaultCharacterSet;
        }

        /// <summary>
        /// The national single-shift table that replaces the extension table after an escape.
        /// </summary>
        public static Dictionary<byte, char> GetExtensionSet(byte languageId)
        {
            Dictionary<byte, char> extensionSet;
            return singleShiftTables.TryGetValue(languageId, out extensionSet) ? extensionSet : DefaultExtensionSet;
        }
    }
}
