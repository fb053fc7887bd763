/*
 * Round-trip and edge-case checks on the core library's Aes cipher, its string helpers and its
 * gzip helpers.
 */
using System;
using System.Linq;
using Thread.Mobile.Core.Encryption;
using Xunit;

namespace Thread.Tests.Library
{
    public class EncryptionAndStringTests
    {
        [Fact]
        public void Aes_round_trips_text_as_three_digit_groups()
        {
            // The text includes non-ASCII characters and is longer than one cipher block, so both
            // encoding and padding are exercised.
            const string text = "Pin 1234 – élan, more than one block of text";
            var encrypted = Aes.Encrypt(text);
            // The cipher text is digits only, in groups of three.
            Assert.True(encrypted.Length % 3 == 0 && encrypted.All(char.IsDigit));
            Assert.NotEqual(text, encrypted);
            Assert.Equal(text, Aes.Decrypt(encrypted));
        }

        [Fact]
        public void String_helpers_handle_empty_and_bad_input()
        {
            Assert.False(((string)null).HasValue());
            // Whitespace only counts as no value.
            Assert.False(" \t".HasValue());
            Assert.True("x".HasValue());

            Assert.Equal(12, "12".ToInteger());
            // Any trailing non-digit makes parsing give null rather than a partial number.
            Assert.Null("12a".ToInteger());
            Assert.Null("".ToDecimal());
            Assert.Null(((string)null).ToDouble());

            Assert.True("Thread".EqualsCi("tHREAD"));
            // Null and whitespace compare as equal, but empty and a letter do not, in either
            // order.
            Assert.True(((string)null).EqualsCi(" "));
            Assert.False("a".EqualsCi(""));
            Assert.False("".EqualsCi("a"));
        }

        [Fact]
        public void Gzip_round_trips_through_base64()
        {
            var text = string.Concat(Enumerable.Repeat("{\"key\":\"välue\"},", 500));
            var compressed = text.CompressGzip();
            // 500 copies of the same fragment must shrink to under a tenth of their length.
            Assert.True(compressed.Length < text.Length / 10);
            Assert.Equal(text, compressed.DecompressGzip());
        }
    }
}
