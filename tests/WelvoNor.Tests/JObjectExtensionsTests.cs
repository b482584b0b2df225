/*
 * Pins the fallback rules of the JObject value helpers. ValueOrDefault and ValueOrEmptyString
 * return the default on a null object, a null or missing key, a JSON null or a failed conversion.
 * ValueOrDefaultIgnoreCase matches keys in any case, but a value that cannot convert throws
 * instead.
 */
using System;
using Newtonsoft.Json.Linq;
using WelvoNor.Utilities;
using Xunit;

namespace WelvoNor.Tests
{
    public class JObjectExtensionsTests
    {
        /// <summary>
        /// Holds one value of each kind: a non-numeric string, a JSON null, a number and a key with
        /// a capital letter.
        /// </summary>
        private readonly JObject json = JObject.Parse("{\"count\":\"abc\",\"empty\":null,\"number\":5,\"Name\":\"x\"}");

        [Fact]
        public void NullObjectsMissingKeysAndJsonNullsGiveTheDefault()
        {
            Assert.Equal(0, ((JObject)null).ValueOrDefault<int>("number"));
            Assert.Equal(9, this.json.ValueOrDefault("missing", 9));
            Assert.Equal(9, this.json.ValueOrDefault("empty", 9));
            Assert.Equal(9, this.json.ValueOrDefault(null, 9));
            Assert.Equal(string.Empty, this.json.ValueOrEmptyString("empty"));
        }

        [Fact]
        public void ConversionFailuresGiveTheDefault()
        {
            Assert.Equal(0, this.json.ValueOrDefault<int>("count"));
            Assert.Equal(7, this.json.ValueOrDefault("count", 7));
            // The number 5 comes back as the string "5", so ValueOrEmptyString converts rather
            // than rejects non-strings.
            Assert.Equal("5", this.json.ValueOrEmptyString("number"));
        }

        [Fact]
        public void ValueOrDefaultIgnoreCaseMatchesAnyCaseAndLetsAConversionFailureThrough()
        {
            Assert.Equal("x", this.json.ValueOrDefaultIgnoreCase("NAME", "default"));
            Assert.Equal("default", this.json.ValueOrDefaultIgnoreCase("missing", "default"));
            // "abc" cannot become an int, and unlike ValueOrDefault this helper lets the
            // FormatException through.
            Assert.ThrowsAny<FormatException>(() => this.json.ValueOrDefaultIgnoreCase("COUNT", 0));
        }
    }
}
