/*
 * Functions that give the same results as their PHP namesakes, for values a PHP site checks.
 * crypt supports the MD5 scheme only (salt "$1$..."), the one the personal cabinet's login uses.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace Evrolor.OnlineConsultant.Common.Utility
{
    public static class PhpTools
    {
        private const string MAGIC = "$1$";
        private const string ITOA64 = "./0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz";

        /// <summary>
        /// Hashes a string as PHP's crypt does with an MD5 salt: "$1$" + up to 8 salt characters
        /// (up to the next '$') + '$' + 22 characters of hash.
        /// </summary>
        public static string crypt(string str, string salt)
        {
            if (str == null)
                throw new ArgumentNullException("str");
            if (salt == null || !salt.StartsWith(MAGIC, StringComparison.Ordinal))
                throw new ArgumentException("Only the MD5 salt ($1$) is supported.", "salt");

            string pure_salt = salt.Substring(MAGIC.Length);
            int end = pure_salt.IndexOf('$');
            if (end >= 0)
                pure_salt = pure_salt.Substring(0, end);
            if (pure_salt.Length > 8)
                pure_salt = pure_salt.Substring(0, 8);

            byte[] pw = Encoding.UTF8.GetBytes(str);
            byte[] sl = Encoding.UTF8.GetBytes(pure_salt);
            byte[] magic = Encoding.ASCII.GetBytes(MAGIC);

            using (var md5 = MD5.Create())
            {
                byte[] final = md5.ComputeHash(Concat(pw, sl, pw));

                var ctx = new System.IO.MemoryStream();
                Write(ctx, pw, magic, sl);
                for (int len = pw.Length; len > 0; len -= 16)
                    ctx.Write(final, 0, Math.Min(len, 16));
                // One byte for each bit of the password's length: a zero byte for a set bit,
                // the password's first byte for a clear one.
                for (int i = pw.Length; i != 0; i >>= 1)
                    ctx.WriteByte((i & 1) != 0 ? (byte)0 : pw[0]);
                final = md5.ComputeHash(ctx.ToArray());

                for (int i = 0; i < 1000; i++)
                {
                    var step = new System.IO.MemoryStream();
                    if ((i & 1) != 0) Write(step, pw); else Write(step, final);
                    if (i % 3 != 0) Write(step, sl);
                    if (i % 7 != 0) Write(step, pw);
                    if ((i & 1) != 0) Write(step, final); else Write(step, pw);
                    final = md5.ComputeHash(step.ToArray());
                }

                var result = new StringBuilder(MAGIC + pure_salt + "$");
                To64(result, (final[0] << 16) | (final[6] << 8) | final[12], 4);
                To64(result, (final[1] << 16) | (final[7] << 8) | final[13], 4);
                To64(result, (final[2] << 16) | (final[8] << 8) | final[14], 4);
                To64(result, (final[3] << 16) | (final[9] << 8) | final[15], 4);
                To64(result, (final[4] << 16) | (final[10] << 8) | final[5], 4);
                To64(result, final[11], 2);
                return result.ToString();
            }
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var stream = new System.IO.MemoryStream();
            Write(stream, parts);
            return stream.ToArray();
        }

        private static void Write(System.IO.Stream stream, params byte[][] parts)
        {
            foreach (var part in parts)
                stream.Write(part, 0, part.Length);
        }

        private static void To64(StringBuilder result, int value, int count)
        {
            while (--count >= 0)
            {
                result.Append(ITOA64[value & 0x3f]);
                value >>= 6;
            }
        }
    }
}
