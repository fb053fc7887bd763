/*
 * Extension helpers on string: presence checks that treat whitespace as empty, case-insensitive
 * equality, number parsing that returns null on failure, and gzip compression stored as Base64
 * text. CompressGzip and DecompressGzip undo each other: UTF-8 bytes go through gzip and then
 * Base64, and come back the same way in reverse.
 */
using System.IO;
using System.IO.Compression;
using System.Text;

namespace System
{
    public static class StringExtensions
    {
        /// <summary>
        /// Returns false for null, empty and whitespace-only strings, so "  " counts as having no
        /// value.
        /// </summary>
        public static bool HasValue(this string source)
        {
            return !string.IsNullOrWhiteSpace(source);
        }

        /// <summary>
        /// Parses with the current culture. Any failure, including null or overflow, returns null
        /// instead of throwing, so "12a" gives null.
        /// </summary>
        public static int? ToInteger(this string value)
        {
            return int.TryParse(value, out int result) ? (int?)result : null;
        }

        public static decimal? ToDecimal(this string value)
        {
            return decimal.TryParse(value, out var result) ? (decimal?)result : null;
        }

        public static double? ToDouble(this string value)
        {
            return double.TryParse(value, out var result) ? (double?)result : null;
        }

        /// <summary>
        /// Two strings without a value count as equal, so null equals "   ". A string with a value
        /// never matches one without. Otherwise the comparison is ordinal, ignores case and does
        /// not trim.
        /// </summary>
        public static bool EqualsCi(this string source, string that)
        {
            if (source.HasValue() && that.HasValue())
                return source.Equals(that, StringComparison.OrdinalIgnoreCase);
            else
                return source.HasValue() == that.HasValue();
        }

        public static string CompressGzip(this string source)
        {
            var nonCompressed = Encoding.UTF8.GetBytes(source);

            using (var compressedStream = new MemoryStream())
            {
                // leaveOpen true keeps the memory stream alive after the gzip stream is disposed,
                // and that disposal flushes the final gzip block before ToArray reads it.
                using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Compress, true))
                {
                    gzipStream.Write(nonCompressed, 0, nonCompressed.Length);
                }

                return Convert.ToBase64String(compressedStream.ToArray());
            }
        }

        public static string DecompressGzip(this string source)
        {
            // Input must be Base64 of gzip data, as CompressGzip produces; other input throws here
            // or during decompression.
            var compressed = Convert.FromBase64String(source);

            using (var nonCompressed = new MemoryStream())
            {
                using (var compressedStream = new MemoryStream(compressed))
                {
                    using (var gzipStream = new GZipStream(compressedStream, CompressionMode.Decompress))
                    {
                        gzipStream.CopyTo(nonCompressed);
                    }
                    var decompressed = nonCompressed.ToArray();
                    return Encoding.UTF8.GetString(decompressed, 0, decompressed.Length);
                }
            }
        }
    }
}
