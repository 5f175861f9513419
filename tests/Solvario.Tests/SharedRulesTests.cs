/*
 * Tests the banking assembly's JSON and dictionary helpers, which are reached through an extern
 * alias, without starting a host.
 */
extern alias banking;
using System.Collections.Generic;
using banking::Solvario.Fivem.Common;
using banking::Solvario.Fivem.Framework.Models;
using Xunit;

namespace Solvario.Tests
{
    /// <summary>
    /// The shared rules that the resources rest on and that need no host.
    /// </summary>
    public class SharedRulesTests
    {
        /// <summary>
        /// The subclass comes from the exact "Type" key and value: a lowercase key is ignored when
        /// "Type" is present, a lowercase value or a missing key gives the base CharacterReport,
        /// and a null entry stays null.
        /// </summary>
        [Theory]
        [InlineData("{\"Type\":\"CharacterArrest\"}", typeof(CharacterArrest))]
        [InlineData("{\"type\":\"CharacterCitation\",\"Type\":\"CharacterArrest\"}", typeof(CharacterCitation))]
        [InlineData("{\"Type\":\"CharacterWarning\"}", typeof(CharacterWarning))]
        [InlineData("{\"Type\":\"characterarrest\"}", typeof(CharacterReport))]
        [InlineData("{\"Notes\":\"none\"}", typeof(CharacterReport))]
        public void ReportConverterPicksTheSubclassByType(string report, System.Type expected)
        {
            var character = Json.Parse<Character>("{\"Reports\":[" + report + ",null]}");

            Assert.IsType(expected, character.Reports[0]);
            Assert.Null(character.Reports[1]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("  ")]
        [InlineData("{not json")]
        public void ParseGivesNullForEmptyAndBadText(string text)
        {
            // Null, blank and malformed text all give null instead of throwing.
            Assert.Null(Json.Parse<Character>(text));
        }

        [Fact]
        public void GetValueFallsBackForAMissingKeyOrAnotherType()
        {
            var data = new Dictionary<string, object> { ["name"] = "Jane", ["count"] = 5L, ["empty"] = null };

            Assert.Equal("Jane", data.GetValue("name", "x"));
            Assert.Equal("x", data.GetValue("missing", "x"));
            // The value 5 is stored as a long, so asking for an int falls back to 0.
            Assert.Equal(0, data.GetValue("count", 0));
            // A key whose value is null also gives the fallback.
            Assert.Equal("x", data.GetValue<string>("empty", "x"));
        }
    }
}
