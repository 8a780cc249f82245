/*
 * Tests how UriQuery parses a query string, merges repeated keys, adds and removes values, and
 * prints itself back.
 */
using System.Net;
using Xunit;

namespace SystemNet.Tests
{
    public class UriQueryTests
    {
        [Fact]
        public void QueryParsesMergesAddsRemovesAndPrints()
        {
            // Repeated keys merge into a comma list and a key with no = gets an empty value. An
            // empty pair is skipped, and only the first = splits a key from its value.
            var query = UriQuery.Parse("?a=1&flag&a=2&&b=x=y");

            Assert.Equal("1,2", query["a"]);
            Assert.Equal("", query["flag"]);
            Assert.Equal("x=y", query["b"]);
            query.Add("a", 3, "four");
            query.Add("c", "new", "more");
            query.Remove("flag");
            Assert.False(query.Contains("flag"));
            // Added values are appended to an existing key in order, and keys print in the order
            // they were first seen.
            Assert.Equal("?a=1,2,3,four&b=x=y&c=new,more", query.ToString());
        }

        [Fact]
        public void EmptyQueryPrintsNothing()
        {
            var query = UriQuery.Parse("?");

            Assert.Equal(0, query.Count);
            Assert.Equal("", query.ToString());
        }
    }
}
