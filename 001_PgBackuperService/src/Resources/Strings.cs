/*
 * Holds 55 text values packed into one scrambled byte array and hands each one out through its own
 * numbered accessor. The static constructor unscrambles the whole array in place, once, before any
 * member is used. On its first call, each accessor cuts its fixed slice out of the array, decodes
 * it as UTF-8 and stores the result in the shared cache. Later calls return the cached string. The
 * slices sit back to back: each accessor's offset is the previous offset plus the previous count,
 * so together the 55 slices cover bytes 0 to 1638.
 */
namespace Resources
{
    /// <summary>
    /// All state is static, so every caller shares the same unscrambled array and the same cache.
    /// </summary>
    internal class Strings
    {
        /// <summary>
        /// The runtime runs a static constructor once, before the first access to any static
        /// member, so no accessor can read EncodedBytes while it is still scrambled.
        /// </summary>
        static Strings()
        {
            // There is one slot per accessor. GetString00 through GetString54 each pass their own
            // number as the slot index, which is why the size is 55.
            StringCache = new string[55];
            EncodedBytes = new byte[] { 250, 196, 219, 221, 201, 221, 201, 254, 243, 239, 194, 192, 197, 204, 209, 213, 224, 232, 221, 203, 200, 214, 223, 216, 98, 18, 96, 4, 103, 55, 100, 7, 90, 51, 89, 8, 174, 223, 227, 254, 246, 228, 242, 228, 213, 214, 200, 231, 251, 248, 243, 236, 238, 197, 207, 248, 224, 229, 249, 242, 243, 183, 68, 34, 58, 91, 56, 86, 63, 108, 61, 100, 50, 86, 48, 92, 54, 121, 53, 109, 42, 67, 40, 72, 46, 69, 44, 77, 210, 35, 79, 32, 118, 39, 76, 213, 26, 124, 24, 121, 30, 112, 29, 78, 19, 66, 16, 123, 22, 114, 228, 20, 91, 11, 109, 8, 94, 15, 110, 13, 106, 2, 81, 1, 102, 237, 244, 174, 26, 86, 248, 136, 254, 154, 253, 173, 242, 145, 240, 153, 247, 166, 4, 117, 85, 72, 76, 94, 76, 90, 111, 108, 126, 81, 81, 82, 93, 66, 68, 111, 89, 110, 122, 127, 103, 108, 105, 45, 210, 189, 209, 128, 215, 133, 212, 181, 202, 166, 200, 167, 206, 173, 204, 166, 194, 166, 192, 172, 198, 137, 197, 157, 186, 211, 184, 216, 190, 213, 188, 221, 66, 179, 223, 176, 230, 183, 220, 69, 170, 197, 169, 248, 175, 253, 172, 205, 162, 206, 160, 207, 166, 197, 164, 207, 154, 254, 104, 152, 207, 159, 249, 156, 194, 147, 242, 145, 254, 150, 197, 149, 234, 97, 120, 34, 110, 34, 140, 204, 131, 222, 128, 235, 134, 231, 132, 234, 138, 123, 31, 121, 30, 127, 30, 125, 23, 114, 32, 112, 46, 119, 17, 117, 7, 107, 41, 104, 51, 111, 6, 109, 2, 99, 15, 145, 102, 0, 100, 5, 90, 57, 88, 60, 95, 15, 93, 5, 82, 54, 80, 60, 166, 86, 5, 165, 74, 37, 73, 17, 78, 39, 76, 44, 66, 41, 64, 33, 70, 43, 68, 45, 58, 122, 57, 100, 62, 85, 60, 93, 50, 92, 192, 49, 81, 55, 84, 53, 72, 43, 77, 40, 126, 46, 116, 45, 71, 35, 77, 209, 39, 118, 212, 37, 116, 26, 64, 25, 118, 31, 125, 29, 120, 19, 126, 17, 127, 253, 228, 190, 234, 166, 8, 67, 15, 95, 12, 101, 3, 81, 0, 105, 7, 80, 4, 96, 251, 170, 248, 147, 254, 159, 253, 162, 2, 243, 158, 240, 174, 247, 156, 245, 139, 235, 130, 233, 142, 31, 236, 130, 227, 179, 224, 137, 22, 231, 133, 228, 135, 219, 178, 217, 190, 223, 179, 221, 183, 57, 32, 122, 54, 122, 212, 155, 203, 147, 200, 161, 206, 174, 204, 167, 194, 163, 48, 193, 169, 198, 148, 197, 210, 75, 184, 219, 191, 228, 188, 210, 178, 221, 176, 218, 182, 218, 180, 208, 170, 198, 168, 193, 174, 199, 92, 173, 195, 162, 253, 161, 204, 167, 196, 165, 245, 155, 248, 115, 110, 52, 124, 48, 146, 226, 144, 244, 151, 199, 148, 247, 138, 227, 137, 216, 126, 143, 226, 140, 211, 130, 210, 129, 230, 135, 233, 133, 26, 123, 26, 121, 21, 127, 20, 125, 16, 115, 16, 113, 19, 118, 38, 116, 59, 106, 55, 105, 47, 110, 49, 109, 8, 99, 0, 97, 9, 151, 101, 54, 90, 61, 88, 60, 174, 95, 62, 92, 9, 83, 63, 81, 56, 87, 63, 85, 39, 74, 23, 73, 43, 78, 30, 76, 19, 66, 31, 234, 166, 234, 174, 181, 145, 218, 149, 57, 112, 62, 100, 61, 90, 51, 81, 49, 92, 55, 84, 197, 42, 69, 41, 123, 46, 64, 45, 125, 34, 67, 32, 67, 38, 77, 36, 77, 234, 27, 118, 25, 113, 31, 114, 29, 112, 19, 117, 16, 79, 23, 113, 21, 103, 11, 96, 8, 81, 15, 66, 12, 90, 3, 104, 1, 103, 7, 110, 5, 154, 11, 248, 150, 255, 175, 252, 149, 2, 243, 158, 240, 164, 247, 155, 244, 186, 235, 136, 233, 140, 239, 134, 237, 135, 19, 224, 143, 230, 136, 228, 139, 218, 185, 216, 188, 223, 134, 220, 184, 210, 190, 208, 185, 214, 190, 36, 213, 168, 59, 76, 124, 114, 122, 123, 111, 115, 126, 42, 49, 109, 39, 105, 78, 74, 16, 88, 20, 78, 50, 76, 22, 83, 89, 4, 5, 72, 42, 41, 75, 3, 2, 1, 0, 94, 55, 52, 71, 31, 30, 13, 92, 86, 149, 238, 213, 165, 243, 199, 105, 159, 207, 156, 253, 146, 244, 144, 253, 150, 242, 149, 197, 122, 139, 228, 137, 235, 143, 225, 140, 222, 130, 216, 129, 227, 119, 132, 234, 123, 43, 120, 28, 126, 27, 125, 38, 114, 23, 113, 34, 119, 46, 116, 16, 106, 8, 104, 7, 197, 143, 193, 95, 46, 54, 144, 202, 135, 202, 142, 149, 197, 192, 243, 187, 243, 95, 18, 92, 10, 83, 56, 81, 55, 87, 62, 85, 42, 224, 168, 228, 124, 2, 16, 189, 233, 162, 237, 171, 182, 236, 166, 232, 145, 219, 149, 57, 79, 63, 94, 61, 92, 51, 81, 49, 88, 55, 80, 53, 71, 43, 70, 217, 46, 66, 44, 77, 210, 35, 68, 33, 78, 38, 117, 37, 112, 27, 125, 243, 238, 180, 253, 176, 207, 201, 202, 204, 182, 160, 155, 161, 175, 182, 168, 227, 254, 186, 174, 175, 189, 161, 234, 161, 177, 136, 176, 160, 71, 91, 18, 9, 74, 74, 88, 76, 75, 79, 26, 1, 100, 108, 102, 104, 120, 124, 122, 109, 124, 68, 12, 7, 2, 29, 19, 18, 75, 23, 79, 4, 119, 67, 64, 51, 99, 98, 220, 156, 211, 142, 208, 187, 214, 183, 212, 186, 58, 203, 170, 200, 149, 207, 163, 205, 172, 195, 171, 193, 171, 198, 155, 197, 223, 186, 234, 184, 239, 190, 227, 189, 243, 178, 237, 177, 220, 183, 212, 181, 197, 91, 168, 200, 174, 207, 172, 202, 163, 248, 80, 10, 70, 10, 84, 165, 248, 154, 195, 153, 241, 159, 242, 157, 249, 147, 253, 144, 201, 151, 241, 148, 216, 138, 217, 136, 209, 22, 18, 2, 2, 1, 31, 22, 4, 18, 7, 6, 239, 249, 250, 230, 252, 224, 231, 214, 146, 222, 220, 218, 151, 157, 221, 220, 195, 194, 149, 244, 243, 146, 216, 217, 146, 251, 248, 139, 219, 218, 142, 198, 249, 246, 244, 242, 188, 242, 238, 236, 225, 232, 245, 241, 217, 244, 240, 228, 238, 238, 235, 183, 234, 231, 232, 240, 243, 253, 229, 240, 250, 200, 246, 244, 137, 128, 157, 153, 177, 139, 141, 153, 131, 129, 129, 146, 131, 148, 202, 145, 130, 143, 185, 137, 142, 147, 149, 158, 147, 135, 153, 158, 152, 219, 212, 37, 106, 26, 75, 24, 73, 31, 113, 29, 124, 19, 121, 225, 22, 118, 21, 72, 10, 97, 8, 105, 14, 96, 252, 13, 101, 3, 96, 1, 100, 7, 97, 4, 170, 250, 160, 249, 155, 255, 145, 253, 181, 243, 144, 241, 148, 247, 145, 244, 186, 234, 176, 233, 139, 239, 129, 29, 226, 130, 224, 132, 230, 141, 228, 133, 218, 180, 40, 217, 191, 223, 188, 221, 181, 210, 139, 33, 125, 55, 121, 213, 186, 202, 155, 200, 153, 207, 161, 205, 172, 195, 169, 49, 198, 166, 197, 152, 186, 209, 184, 217, 190, 208, 76, 189, 213, 179, 208, 177, 212, 183, 209, 180, 250, 170, 240, 169, 203, 175, 193, 93, 163, 242, 80, 161, 200, 166, 252, 165, 242, 155, 249, 153, 244, 159, 252, 157, 254, 147, 248, 145, 209, 151, 244, 149, 232, 139, 237, 136, 222, 142, 212, 141, 231, 131, 237, 113, 134, 230, 132, 224, 122, 17, 120, 25, 126, 16, 140, 125, 19, 115, 16, 113, 17, 118, 47, 133, 193, 139, 197, 153, 111, 62, 156, 109, 12, 98, 56, 97, 14, 103, 5, 101, 48, 91, 56, 89, 50, 95, 52, 93, 34, 82, 3, 80, 1, 87, 57, 85, 36, 75, 33, 185, 78, 46, 77, 16, 66, 41, 64, 33, 70, 40, 180, 69, 93, 59, 88, 57, 92, 63, 89, 60, 98, 50, 104, 49, 83, 55, 89, 197, 43, 122, 216, 41, 64, 46, 116, 45, 74, 35, 65, 33, 76, 39, 74, 37, 115, 241, 232, 178, 254, 178, 28, 90, 18, 115, 16, 115, 22, 114, 21, 69, 11, 83, 8, 108, 14, 98, 252, 13, 99, 3, 101, 1, 108, 7, 100, 5, 149, 11, 248, 152, 254, 159, 252, 154, 243, 168, 0, 90, 22, 90, 4, 244, 187, 27, 232, 135, 239, 183, 236, 133, 226, 130, 224, 139, 230, 137, 228, 140, 48, 43, 115, 56, 115, 223, 150, 220, 130, 211, 184, 208, 132, 215, 188, 212, 157, 203, 173, 200, 159, 207, 166, 205, 162, 194, 159, 49, 198, 169, 197, 157, 186, 211, 184, 216, 190, 213, 188, 221, 66, 179, 223, 176, 230, 183, 220, 69, 171, 251, 169, 250, 175, 248, 172, 192, 162, 205, 160, 205, 86, 167, 197, 164, 199, 155, 242, 153, 254, 159, 243, 157, 247, 121, 96, 58, 118, 58, 148, 213, 138, 233, 137, 219, 142, 225, 140, 225, 130, 227, 129, 211, 134, 239, 133, 210, 122, 30, 121, 40, 126, 21, 124, 19, 114, 22, 128, 112, 38, 119, 17, 117, 13, 107, 13, 104, 62, 111, 14, 109, 15, 99, 14, 97, 3, 151, 100, 15, 90, 53, 88, 54, 94, 55, 93, 13, 82, 61, 80, 51, 86, 55, 84, 56, 74, 35, 72, 44, 190, 79, 45, 77, 34, 67, 39, 177, 70, 35, 68, 37, 58, 86, 56, 84, 63, 100, 61, 104, 194, 179, 143, 146, 146, 128, 150, 128, 169, 170, 180, 172, 144, 151, 157, 147, 150, 159, 149, 149, 214, 146, 140, 150, 175, 187, 188, 160, 161, 161 };
            // The same XOR applied twice cancels out. This loop must therefore run exactly once,
            // which the static constructor guarantees; a second pass would restore the scrambled
            // bytes.
            for (int i = 0; i < EncodedBytes.Length; i++)
            {
                // The mask is the position XORed with 0xAA. The byte cast keeps only the low 8
                // bits, so above index 255 only the low byte of i matters. For example, at i = 300
                // the value 300 - 256 = 44 is what gets combined with 0xAA.
                EncodedBytes[i] = (byte)(EncodedBytes[i] ^ i ^ 0xAA);
            }
        }

        /// <summary>
        /// Once the constructor finishes, this holds plain UTF-8 bytes. Every accessor's offset
        /// depends on this exact layout, so inserting or removing bytes would shift every later
        /// slice.
        /// </summary>
        internal static byte[] EncodedBytes;
        /// <summary>
        /// A null slot means that string has not been decoded yet. Decoding fills the slot, and
        /// from then on the accessor returns it without touching EncodedBytes.
        /// </summary>
        internal static string[] StringCache;
        /// <summary>
        /// Reads count bytes starting at offset, not count characters. If offset plus count runs
        /// past the end of the array, Encoding.GetString throws ArgumentOutOfRangeException before
        /// the cache is written, so the slot stays null.
        /// </summary>
        private static string DecodeString(int index, int offset, int count)
        {
            string s = System.Text.Encoding.UTF8.GetString(EncodedBytes, offset, count);
            // Caching before returning means the next call to the same accessor hits the ??
            // short-circuit and skips the UTF-8 decode.
            StringCache[index] = s;
            return s;
        }
        public static string GetString00()
        {
            // The ?? returns the cached string when it is non-null and only decodes on a miss.
            // This first slice covers bytes 0 to 23.
            return StringCache[0] ?? DecodeString(0, 0, 24);
        }

        public static string GetString01()
        {
            // The offset 24 is the previous slice's 0 + 24, which shows the back-to-back layout
            // the later accessors follow.
            return StringCache[1] ?? DecodeString(1, 24, 52);
        }

        public static string GetString02()
        {
            return StringCache[2] ?? DecodeString(2, 76, 54);
        }

        public static string GetString03()
        {
            // Trace of the chain: 76 + 54 = 130, so this slice covers bytes 130 to 187 and the
            // next one starts at 188.
            return StringCache[3] ?? DecodeString(3, 130, 58);
        }

        public static string GetString04()
        {
            return StringCache[4] ?? DecodeString(4, 188, 58);
        }

        public static string GetString05()
        {
            return StringCache[5] ?? DecodeString(5, 246, 27);
        }

        public static string GetString06()
        {
            return StringCache[6] ?? DecodeString(6, 273, 47);
        }

        public static string GetString07()
        {
            return StringCache[7] ?? DecodeString(7, 320, 50);
        }

        public static string GetString08()
        {
            return StringCache[8] ?? DecodeString(8, 370, 60);
        }

        public static string GetString09()
        {
            // With a count of 0, GetString returns a zero-length string. That string is not null,
            // so it is cached and later calls skip decoding. Because it consumes no bytes,
            // GetString10 starts at the same offset, 430.
            return StringCache[9] ?? DecodeString(9, 430, 0);
        }

        public static string GetString10()
        {
            // This slice shares offset 430 with GetString09 because that one is zero length. It
            // covers bytes 430 to 487.
            return StringCache[10] ?? DecodeString(10, 430, 58);
        }

        public static string GetString11()
        {
            return StringCache[11] ?? DecodeString(11, 488, 43);
        }

        public static string GetString12()
        {
            return StringCache[12] ?? DecodeString(12, 531, 40);
        }

        public static string GetString13()
        {
            return StringCache[13] ?? DecodeString(13, 571, 8);
        }

        public static string GetString14()
        {
            return StringCache[14] ?? DecodeString(14, 579, 50);
        }

        public static string GetString15()
        {
            return StringCache[15] ?? DecodeString(15, 629, 74);
        }

        public static string GetString16()
        {
            return StringCache[16] ?? DecodeString(16, 703, 28);
        }

        public static string GetString17()
        {
            // A one-byte slice decodes to one character only if that byte is below 0x80. A lone
            // higher byte is not valid UTF-8, and Encoding.UTF8 replaces it with U+FFFD rather
            // than throwing.
            return StringCache[17] ?? DecodeString(17, 731, 1);
        }

        public static string GetString18()
        {
            return StringCache[18] ?? DecodeString(18, 732, 56);
        }

        public static string GetString19()
        {
            return StringCache[19] ?? DecodeString(19, 788, 17);
        }

        public static string GetString20()
        {
            return StringCache[20] ?? DecodeString(20, 805, 12);
        }

        public static string GetString21()
        {
            return StringCache[21] ?? DecodeString(21, 817, 15);
        }

        public static string GetString22()
        {
            return StringCache[22] ?? DecodeString(22, 832, 40);
        }

        public static string GetString23()
        {
            // The run of short slices from here on (2, 1, 1, 15, 16, 1, 1, 2, 2, 2, 2 bytes) still
            // chains exactly: 872 + 2 = 874 is where GetString24 begins.
            return StringCache[23] ?? DecodeString(23, 872, 2);
        }

        public static string GetString24()
        {
            return StringCache[24] ?? DecodeString(24, 874, 1);
        }

        public static string GetString25()
        {
            return StringCache[25] ?? DecodeString(25, 875, 1);
        }

        public static string GetString26()
        {
            return StringCache[26] ?? DecodeString(26, 876, 15);
        }

        public static string GetString27()
        {
            return StringCache[27] ?? DecodeString(27, 891, 16);
        }

        public static string GetString28()
        {
            return StringCache[28] ?? DecodeString(28, 907, 1);
        }

        public static string GetString29()
        {
            return StringCache[29] ?? DecodeString(29, 908, 1);
        }

        public static string GetString30()
        {
            // Two bytes may decode to two ASCII characters or to a single two-byte UTF-8
            // character, so the returned length can be 1 or 2.
            return StringCache[30] ?? DecodeString(30, 909, 2);
        }

        public static string GetString31()
        {
            return StringCache[31] ?? DecodeString(31, 911, 2);
        }

        public static string GetString32()
        {
            return StringCache[32] ?? DecodeString(32, 913, 2);
        }

        public static string GetString33()
        {
            return StringCache[33] ?? DecodeString(33, 915, 2);
        }

        public static string GetString34()
        {
            return StringCache[34] ?? DecodeString(34, 917, 12);
        }

        public static string GetString35()
        {
            return StringCache[35] ?? DecodeString(35, 929, 5);
        }

        public static string GetString36()
        {
            return StringCache[36] ?? DecodeString(36, 934, 33);
        }

        public static string GetString37()
        {
            return StringCache[37] ?? DecodeString(37, 967, 46);
        }

        public static string GetString38()
        {
            // Trace: 1013 + 11 = 1024, so this slice covers bytes 1013 to 1023 and GetString39
            // begins at 1024.
            return StringCache[38] ?? DecodeString(38, 1013, 11);
        }

        public static string GetString39()
        {
            return StringCache[39] ?? DecodeString(39, 1024, 5);
        }

        public static string GetString40()
        {
            return StringCache[40] ?? DecodeString(40, 1029, 2);
        }

        public static string GetString41()
        {
            return StringCache[41] ?? DecodeString(41, 1031, 31);
        }

        public static string GetString42()
        {
            return StringCache[42] ?? DecodeString(42, 1062, 17);
        }

        public static string GetString43()
        {
            return StringCache[43] ?? DecodeString(43, 1079, 27);
        }

        public static string GetString44()
        {
            return StringCache[44] ?? DecodeString(44, 1106, 11);
        }

        public static string GetString45()
        {
            // This is a two-byte slice at 1117 to 1118. The two 40-byte slices that follow start
            // at 1119 and 1159.
            return StringCache[45] ?? DecodeString(45, 1117, 2);
        }

        public static string GetString46()
        {
            return StringCache[46] ?? DecodeString(46, 1119, 40);
        }

        public static string GetString47()
        {
            return StringCache[47] ?? DecodeString(47, 1159, 40);
        }

        public static string GetString48()
        {
            // The paired 60-byte slices here and in GetString49 sit at 1199 and 1259. Equal
            // lengths do not imply equal text, because each reads its own bytes.
            return StringCache[48] ?? DecodeString(48, 1199, 60);
        }

        public static string GetString49()
        {
            return StringCache[49] ?? DecodeString(49, 1259, 60);
        }

        public static string GetString50()
        {
            return StringCache[50] ?? DecodeString(50, 1319, 63);
        }

        public static string GetString51()
        {
            return StringCache[51] ?? DecodeString(51, 1382, 63);
        }

        public static string GetString52()
        {
            // Trace: 1382 + 63 = 1445 for this start, and 1445 + 73 = 1518 for the next.
            return StringCache[52] ?? DecodeString(52, 1445, 73);
        }

        public static string GetString53()
        {
            // This is the longest slice at 101 bytes, covering 1518 to 1618. Since the count is in
            // bytes, any multi-byte UTF-8 characters make the returned string shorter than 101
            // characters.
            return StringCache[53] ?? DecodeString(53, 1518, 101);
        }

        public static string GetString54()
        {
            // This last slice ends at 1619 + 19 = 1638. Adding another value would need a 56th
            // cache slot and an offset of 1638 after matching bytes are appended.
            return StringCache[54] ?? DecodeString(54, 1619, 19);
        }
    }
}
