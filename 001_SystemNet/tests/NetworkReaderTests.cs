/*
 * Tests NetworkReader over memory streams and a loopback socket. Successive read shapes each
 * consume their own part of one buffer, and ReadData events report per-read and total counts.
 * Writing to a file replaces its old content, and a line delimiter split over several sends is
 * still found. Running out of data before a read is satisfied throws IOException instead of
 * returning short.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Xunit;
using static SystemNet.Tests.Server;

namespace SystemNet.Tests
{
    public class NetworkReaderTests
    {
        [Fact]
        public async Task ReaderReadsEachShapeAndReportsReadData()
        {
            // The reads below consume this input in order: X, block, |, line\r\n, text;, 123, 45,
            // rest.
            var reader = new NetworkReader(new MemoryStream(Bytes("Xblock|line\r\ntext;12345rest")));
            var events = new List<LoadingDataEventArgs>();
            reader.ReadData += (s, e) => events.Add(e);

            Assert.Equal((byte)'X', reader.ReadByte());
            var block = new byte[6];
            // ReadBlock fills from offset 1, leaves block[0] untouched and returns the count it
            // read.
            Assert.Equal(5, reader.ReadBlock(block, 1, 5));
            Assert.Equal("block", System.Text.Encoding.UTF8.GetString(block, 1, 5));
            Assert.Equal(Bytes("|"), await reader.ReadBeforeAsync(Bytes("|")));
            Assert.Equal("line\r\n", await reader.ReadLineAsync());
            // Like ReadBeforeAsync with bytes, ReadTextBefore returns the text including its
            // delimiter.
            Assert.Equal("text;", reader.ReadTextBefore(";"));
            Assert.Equal("123", await reader.ReadTextAsync(3));
            var stream = new MemoryStream();
            reader.ReadToStream(stream, 2);
            Assert.Equal(Bytes("45"), stream.ToArray());
            Assert.Equal("rest", await reader.ReadTextToEndAsync());

            // Exactly one event has TotalBytes 3, the one from ReadTextAsync(3), and being
            // complete it has IsFinish set and Progress 100.
            var read = events.Single(e => e.TotalBytes == 3);
            Assert.True(read.IsFinish);
            Assert.Equal(100, read.Progress);
            // events[1] is the second read, the five-byte ReadBlock, so its CurrentBytes is 5.
            Assert.Equal(5, events[1].CurrentBytes);
        }

        [Fact]
        public async Task ReaderWritesAGivenLengthIntoAFile()
        {
            var path = Path.GetTempFileName();
            // The longer old content checks that ReadToFileAsync replaces the file rather than
            // overwriting only its start.
            File.WriteAllText(path, "an older and longer file");
            var reader = new NetworkReader(new MemoryStream(Bytes("content and more")));

            await reader.ReadToFileAsync(path, 7);

            Assert.Equal("content", File.ReadAllText(path));
            // Only 7 bytes were taken, so the rest of the stream is still readable afterwards.
            Assert.Equal(" and more", reader.ReadTextToEnd());
        }

        [Fact]
        public void DelimiterIsFoundAcrossSeveralWrites()
        {
            var (port, server) = Start(socket =>
            {
                // Sends the lines in pieces 50 ms apart, with a lone \r inside the first line. The
                // reader must therefore find \r\n across separate receives and not stop at the
                // bare \r.
                foreach (var part in new[] { "fir", "st\r", "\r\nsec", "ond\r\n" })
                {
                    socket.Send(Bytes(part));
                    Thread.Sleep(50);
                }
            });
            using var client = new NetworkClient();
            client.Connect("127.0.0.1", port);

            Assert.Equal("first\r\r\n", client.Input.ReadLine());
            Assert.Equal("second\r\n", client.Input.ReadLine());
            server.Wait();
        }

        /// <summary>
        /// The timeout fails the test if a read waits for more data instead of throwing at the end
        /// of the stream.
        /// </summary>
        [Fact(Timeout = 10000)]
        public async Task ReadingPastTheEndOfTheStreamThrows()
        {
            Assert.Throws<IOException>(() => new NetworkReader(new MemoryStream()).ReadByte());
            await Assert.ThrowsAsync<IOException>(() => new NetworkReader(new MemoryStream(Bytes("no end"))).ReadLineAsync());
            await Assert.ThrowsAsync<IOException>(() => new NetworkReader(new MemoryStream(Bytes("abc"))).ReadAsync(5));
            await Assert.ThrowsAsync<IOException>(() => new NetworkReader(new MemoryStream(Bytes("abc"))).ReadToStreamAsync(new MemoryStream(), 5));
        }
    }
}
