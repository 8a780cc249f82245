/*
 * Tests the static path helpers of NetworkResource on slash-separated remote paths, and the
 * ordering, duplicate removal and type filters of NetworkResources.
 */
using System.Linq;
using System.Net;
using Xunit;

namespace SystemNet.Tests
{
    public class NetworkResourceTests
    {
        [Fact]
        public void PathHelpersWalkRemotePaths()
        {
            // BackPath goes up one level and stops at the root "/".
            Assert.Equal("/home", NetworkResource.BackPath("/home/user"));
            Assert.Equal("/", NetworkResource.BackPath("/home"));
            Assert.Equal("/", NetworkResource.BackPath("/"));
            // Normalizing trims spaces, turns backslashes into slashes and drops a trailing slash.
            Assert.Equal("/a/b", NetworkResource.NormalizePath(" \\a\\b/ "));
            Assert.Equal("/a", NetworkResource.GetDir("/a/b.txt"));
            Assert.Equal("/", NetworkResource.GetDir("/a"));
            Assert.Equal("b.txt", NetworkResource.GetName("/a/b.txt"));
            // GetFullPath avoids a double slash when the folder is the root.
            Assert.Equal("/b", NetworkResource.GetFullPath("/", "b"));
            Assert.Equal("/a/b", NetworkResource.GetFullPath("/a", "b"));
            // ReplacePathSegment swaps a leading prefix and returns a path that does not start
            // with that prefix unchanged.
            Assert.Equal("/dest/src/x", NetworkResource.ReplacePathSegment("/src/x", "/src", "/dest/src"));
            Assert.Equal("/other", NetworkResource.ReplacePathSegment("/other", "/src", "/dest"));
        }

        [Fact]
        public void ResourcesSortByNameThenPathAndFilterByType()
        {
            // The duplicate /a/readme is added twice but kept once. The set orders by name and
            // then by path, under a comparison that puts docs ahead of readme and Readme.
            var resources = new NetworkResources
            {
                NetworkResource.File("/b/Readme", 10),
                NetworkResource.Folder("/a/docs"),
                NetworkResource.File("/a/readme", 5),
                NetworkResource.File("/a/readme", 5),
            };

            Assert.Equal(new[] { "/a/docs", "/a/readme", "/b/Readme" }, resources.Select(r => r.Path));
            // Files keeps only the two file entries, in the set's order.
            Assert.Equal(new long?[] { 5, 10 }, resources.Files.Select(r => r.Size));
            Assert.Equal("docs", resources.Folders.Single().Name);
            Assert.Empty(resources.Unknowns);
        }
    }
}
