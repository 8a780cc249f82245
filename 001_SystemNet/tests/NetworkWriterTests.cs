/*
 * Tests NetworkWriter over memory streams. Each write shape appends its bytes in call order, and
 * WriteTextBefore writes up to its marker or the whole text when the marker is absent. Copying
 * from a stream that ends early throws IOException, and WriteData events report the bytes written.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using Xunit;
using static SystemNet.Tests.Server;

namespace SystemNet.Tests
{
    public class NetworkWriterTests
    {
        [Fact]
        public async Task WriterWritesEachShapeAndReportsWrittenData()
        {
            var stream = new MemoryStream();
            var writer = new NetworkWriter(stream);
            var events = new List<LoadingDataEventArgs>();
            writer.WriteData += (s, e) => events.Add(e);
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "file");

            await writer.WriteByteAsync((byte)'A');
            await writer.WriteAsync(Bytes("B"));
            await writer.WriteLineAsync("line");
            writer.WriteText("text");
            // Only "before" is written; the marker and everything after it are dropped.
            writer.WriteTextBefore("before;after", ";");
            // Only the first 6 bytes, "stream", are copied from the source.
            writer.WriteFromStream(new MemoryStream(Bytes("stream and more")), 6);
            await writer.WriteFromFileAsync(path);

            Assert.Equal("ABline\r\ntextbeforestreamfile", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
            Assert.All(events.FindAll(e => e.TotalBytes == 6), e => Assert.True(e.IsFinish));
            // The last event comes from the four-byte file write.
            Assert.Equal(4, events[^1].LoadingBytes);
        }

        [Fact]
        public void WriteBeforeWithoutTheMarkerWritesAllTheText()
        {
            var stream = new MemoryStream();
            var writer = new NetworkWriter(stream);

            // A missing marker, a marker only half present at the end, and an empty marker all
            // cause the whole text to be written.
            writer.WriteTextBefore("no marker;", "|");
            writer.WriteTextBefore("ends with half\r", "\r\n");
            writer.WriteTextBefore(";empty marker", "");

            Assert.Equal("no marker;ends with half\r;empty marker", System.Text.Encoding.UTF8.GetString(stream.ToArray()));
        }

        [Fact(Timeout = 10000)]
        public async Task WriteFromAStreamThatEndsEarlyThrows()
        {
            var writer = new NetworkWriter(new MemoryStream());

            // Asking for 5 bytes from a 3-byte source throws instead of writing short, and the
            // timeout catches a hang.
            await Assert.ThrowsAsync<IOException>(() => writer.WriteFromStreamAsync(new MemoryStream(Bytes("abc")), 5));
        }

        [Fact]
        public void WriteBlockFromAnOffsetReportsTheBytesWritten()
        {
            var stream = new MemoryStream();
            var writer = new NetworkWriter(stream);
            LoadingDataEventArgs written = null;
            writer.WriteData += (s, e) => written = e;

            // Offset 2 and count 5 select "block" from the middle of the array.
            writer.WriteBlock(Bytes("xxblockxx"), 2, 5);

            Assert.Equal(Bytes("block"), stream.ToArray());
            Assert.Equal(5, written.CurrentBytes);
            Assert.True(written.IsFinish);
        }
    }
}
