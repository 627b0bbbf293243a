/*
 * Produces random codes from a cryptographic random source. The builder holds one settings object;
 * the setters change its length and digit-only flag and return the builder so calls can be
 * chained. Each Generate call draws a fresh code with the current settings.
 */
using System;
using System.Security.Cryptography;
namespace WELVOLIA.Common
{
    public class GeneratorCodeBuilder
    {
        private readonly GeneratorCode code;
        public GeneratorCodeBuilder()
        {
            this.code = new GeneratorCode();
        }

        public GeneratorCodeBuilder SetLen(int len)
        {
            this.code.Len = len;
            return this;
        }

        public GeneratorCodeBuilder SetOnlyNumber(bool status)
        {
            this.code.OnlyNumber = status;
            return this;
        }

        public string Generate()
        {
            return this.code.GetCode();
        }

        private class GeneratorCode
        {
            internal int Len { get; set; }
            internal bool OnlyNumber { get; set; }

            private string Alpha = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";

            internal GeneratorCode()
            {
                // Defaults give a 7-character code made only of digits.
                this.Len = 7;
                this.OnlyNumber = true;
            }

            internal string GetCode()
            {
                // Digits are the first ten characters of Alpha, so limiting indexes to 0..9 yields
                // digits only; otherwise all 36 characters can appear.
                int maxLen = (this.OnlyNumber)?10 : Alpha.Length;
                string code = string.Empty;
                byte[] buffer = new byte[4];
                using (RandomNumberGenerator rnd = RandomNumberGenerator.Create())
                {
                    // A Len of zero or less skips the loop and returns an empty string.
                    for (int i = 0; i < this.Len; i++)
                    {
                        rnd.GetBytes(buffer);
                        // Four random bytes form an unsigned value reduced modulo maxLen; for
                        // example, 4294967295 % 10 = 5 selects '5'.
                        int index = (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxLen);
                        code += Alpha.Substring(index, 1);
                    }
                }
                return code;
            }
        }
    }
}
