/*
 * Reads from a stream in several shapes: a single byte, a raw block, an exact length, up to and
 * including a delimiter, or to the end of the stream. It can also copy straight into another
 * stream or a file, and text variants decode the bytes as UTF-8 or with a given encoding. Every
 * byte-level method holds one lock per reader, so calls on the same reader run one at a time, and
 * each raises ReadData after every step. The async variants only move the synchronous call onto
 * the thread pool.
 */
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace System.Net
{
    public class NetworkReader
    {
        /// <summary>
        /// The largest chunk requested per stream Read. ReadToEnd allocates it once; Read and
        /// ReadToStream allocate it on every loop pass.
        /// </summary>
        private const int _bufferSize = 67108864; //64 megabytes

        public Stream Stream { get; private set; }

        /// <summary>
        /// Raised on the reading thread while the lock is held.
        /// </summary>
        public event EventHandler<LoadingDataEventArgs> ReadData;

        private readonly object _locker = new object();

        public NetworkReader(Stream stream)
        {
            Stream = stream;
        }

        public byte ReadByte()
        {
            lock (_locker)
            {
                if (!Stream.CanRead)
                    new IOException("Read operation is not supported");

                // The stream reports end of data as -1, which is turned into an IOException, so
                // callers never get -1.
                int tmp = Stream.ReadByte();

                if (tmp == -1)
                    throw new IOException("Failed to read byte");

                // Reports 1 byte as both the step and the total, with no expected total.
                if (ReadData != null)
                    ReadData(this, new LoadingDataEventArgs(1, 1));

                return (byte)tmp;
            }
        }

        /// <summary>
        /// Runs ReadByte on the thread pool; the lock still applies, so overlapping async reads on
        /// one reader queue up.
        /// </summary>
        public async Task<byte> ReadByteAsync()
        {
            return await Task.Run(() =>
            {
                return ReadByte();
            });
        }

        public int ReadBlock(byte[] data, int offset, int count)
        {
            lock (_locker)
            {
                if (!Stream.CanRead)
                    new IOException("Read operation is not supported");

                // A single Read call: it may return fewer than count bytes, or 0 at end of stream,
                // and there is no retry.
                int readCount = Stream.Read(data, offset, count);

                // The event covers this block alone, so the running count does not accumulate
                // across calls.
                if (ReadData != null)
                    ReadData(this, new LoadingDataEventArgs(readCount, readCount));

                return readCount;
            }
        }

        public async Task<int> ReadBlockAsync(byte[] data, int offset, int count)
        {
            return await Task.Run(() =>
            {
                return ReadBlock(data, offset, count);
            });
        }

        /// <summary>
        /// Reads until the bytes read end with the delimiter and returns all of them, delimiter
        /// included. For example, delimiter CR LF on input a, b, CR, LF, c returns a, b, CR, LF and
        /// leaves c unread.
        /// </summary>
        public byte[] ReadBefore(byte[] before)
        {
            lock (_locker)
            {
                if (!Stream.CanRead)
                    new IOException("Read operation is not supported");

                long readCount = 0;
                var lastRead = new List<byte>();
                bool find;

                do
                {
                    // Reading one byte at a time leaves anything after the delimiter in the stream
                    // for the next call.
                    int value = Stream.ReadByte();
                    // End of stream before the delimiter throws, and the bytes gathered so far are
                    // dropped.
                    if (value == -1)
                        throw new IOException("Failed to read byte");

                    readCount++;
                    lastRead.Add((byte)value);

                    // The delimiter is found when the bytes read so far end with it.
                    find = before.Length > 0 && lastRead.Count >= before.Length;
                    // Only the tail of lastRead is compared; for example, with a 2-byte delimiter
                    // and 5 bytes read, positions 3 and 4 are checked.
                    for (var i = 0; find && i < before.Length; i++)
                        find = lastRead[lastRead.Count - before.Length + i] == before[i];

                    // Reports one byte per step, with the running count and no expected total.
                    if (ReadData != null)
                        ReadData(this, new LoadingDataEventArgs(1, readCount));

                } while (!find);

                return lastRead.ToArray();
            }
        }

        public async Task<byte[]> ReadBeforeAsync(byte[] before)
        {
            return await Task.Run(() =>
            {
                return ReadBefore(before);
            });
        }

        public byte[] ReadToEnd()
        {
            // Keeps reading until a Read returns 0, which a socket stream does only after the peer
            // shuts down its sending side; until then the call blocks.
            lock (_locker)
            {
                if (!Stream.CanRead)
                    new IOException("Read operation is not supported");

                bool end = false;
                int readCount = 0;
                // One buffer serves the whole loop, and each chunk is copied out before the next
                // read overwrites it.
                var buffer = new byte[_bufferSize];
                List<byte> data = new List<byte>();
                do
                {
                    int tmpReadCount = Stream.Read(buffer, 0, buffer.Length);

                    readCount += tmpReadCount;
                    var tmp = new byte[tmpReadCount];
                    Array.Copy(buffer, tmp, tmpReadCount);
                    data.AddRange(tmp);

                    // The final zero-byte read still raises ReadData, with a step of 0 and the
                    // final total.
                    end = tmpReadCount == 0 ? true : false;

                    if (ReadData != null)
                        ReadData(this, new LoadingDataEventArgs(tmpReadCount, readCount));

                } while (!end);

                return data.ToArray();
            }
        }

        public async Task<byte[]> ReadToEndAsync()
        {
            return await Task.Run(() =>
            {
                return ReadToEnd();
            });
        }

        public byte[] Read(int length)
        {
            // Loops until exactly length bytes have arrived, because one stream Read may return
            // fewer; for example, length 10 met by reads of 6 and 4 takes two passes.
            lock (_locker)
            {
                if (!Stream.CanRead)
                    new IOException("Read operation is not supported");

                int readCount = 0;
                List<byte> data = new List<byte>();
                // With length 0, the loop runs once, reads nothing, raises one event and returns
                // an empty array.
                do
                {
                    var buffer = new byte[_bufferSize];
                    int tmpSize = buffer.Length;
                    // Each request is capped at the bytes still missing, so nothing beyond length
                    // is consumed from the stream.
                    int remaindSize = length - readCount;
                    if (remaindSize < tmpSize)
                        tmpSize = remaindSize;

                    int tmpReadCount = Stream.Read(buffer, 0, tmpSize);
                    // A zero-byte read while bytes are still missing means the stream ended early.
                    if (tmpReadCount == 0 && remaindSize > 0)
                        throw new IOException("Failed to read data");

                    readCount += tmpReadCount;
                    var tmp = new byte[tmpReadCount];
                    Array.Copy(buffer, tmp, tmpReadCount);
                    data.AddRange(tmp);

                    // Passing the requested length as the total lets the event's Progress and
                    // IsFinish work.
                    if (ReadData != null)
                        ReadData(this, new LoadingDataEventArgs(tmpReadCount, readCount, length));

                } while (readCount < length);

                return data.ToArray();
            }
        }

        public async Task<byte[]> ReadAsync(int length)
        {
            return await Task.Run(() =>
            {
                return Read(length);
            });
        }

        public string ReadLine()
        {
            // The returned line still ends with CR LF, because ReadBefore keeps the delimiter.
            return System.Text.Encoding.UTF8.GetString(ReadBefore(System.Text.Encoding.UTF8.GetBytes("\r\n")));
        }

        public async Task<string> ReadLineAsync()
        {
            return await Task.Run(() =>
            {
                return ReadLine();
            });
        }

        public string ReadLine(System.Text.Encoding encoding)
        {
            // CR LF is encoded with the same encoding, so with UTF-16 the terminator searched for
            // is four bytes long.
            return encoding.GetString(ReadBefore(encoding.GetBytes("\r\n")));
        }

        public async Task<string> ReadLineAsync(System.Text.Encoding encoding)
        {
            return await Task.Run(() =>
            {
                return ReadLine(encoding);
            });
        }

        public string ReadTextBefore(string before)
        {
            // The returned text ends with the delimiter.
            return System.Text.Encoding.UTF8.GetString(ReadBefore(System.Text.Encoding.UTF8.GetBytes(before)));
        }

        public async Task<string> ReadTextBeforeAsync(string before)
        {
            return await Task.Run(() =>
            {
                return ReadTextBefore(before);
            });
        }

        public string ReadTextBefore(string before, System.Text.Encoding encoding)
        {
            return encoding.GetString(ReadBefore(encoding.GetBytes(before)));
        }

        public async Task<string> ReadTextBeforeAsync(string before, System.Text.Encoding encoding)
        {
            return await Task.Run(() =>
            {
                return ReadTextBefore(before, encoding);
            });
        }

        public string ReadTextToEnd()
        {
            // Decodes everything up to the end of the stream as UTF-8.
            return System.Text.Encoding.UTF8.GetString(ReadToEnd());
        }

        public async Task<string> ReadTextToEndAsync()
        {
            return await Task.Run(() =>
            {
                return ReadTextToEnd();
            });
        }

        public string ReadTextToEnd(System.Text.Encoding encoding)
        {
            return encoding.GetString(ReadToEnd());
        }

        public async Task<string> ReadTextToEndAsync(System.Text.Encoding encoding)
        {
            return await Task.Run(() =>
            {
                return ReadTextToEnd(encoding);
            });
        }

        public string ReadText(int length)
        {
            // length counts bytes, not characters, so a multibyte UTF-8 character cut at the
            // boundary decodes as a replacement character.
            return System.Text.Encoding.UTF8.GetString(Read(length));
        }

        public async Task<string> ReadTextAsync(int length)
        {
            return await Task.Run(() =>
            {
                return ReadText(length);
            });
        }

        public string ReadText(int length, System.Text.Encoding encoding)
        {
            return encoding.GetString(Read(length));
        }

        public async Task<string> ReadTextAsync(int length, System.Text.Encoding encoding)
        {
            return await Task.Run(() =>
            {
                return ReadText(length, encoding);
            });
        }

        public void ReadToStream(System.IO.Stream stream, long length)
        {
            // Copies exactly length bytes into the target stream chunk by chunk, with the same
            // early-end check as Read.
            lock (_locker)
            {
                if (!Stream.CanRead)
                    new IOException("Read operation is not supported");

                if (!stream.CanWrite)
                    new IOException("Write operation is not supported");

                long readCount = 0;

                do
                {
                    var buffer = new byte[_bufferSize];
                    int tmpSize = buffer.Length;
                    // remaindSize is a long so that lengths above 2 GB work; the cast to int
                    // happens only once it is below the buffer size.
                    long remaindSize = length - readCount;
                    if (remaindSize < tmpSize)
                        tmpSize = (int)remaindSize;

                    int tmpReadCount = Stream.Read(buffer, 0, tmpSize);
                    if (tmpReadCount == 0 && remaindSize > 0)
                        throw new IOException("Failed to read data");

                    readCount += tmpReadCount;
                    var tmp = new byte[tmpReadCount];
                    Array.Copy(buffer, tmp, tmpReadCount);
                    // Each chunk is written before the next read, so memory stays bounded by the
                    // chunk size rather than the total length.
                    stream.Write(tmp, 0, tmp.Length);

                    if (ReadData != null)
                        ReadData(this, new LoadingDataEventArgs(tmpReadCount, readCount, length));

                } while (readCount < length);
            }
        }

        public async Task ReadToStreamAsync(System.IO.Stream stream, long length)
        {
            await Task.Run(() =>
            {
                ReadToStream(stream, length);
            });
        }

        public void ReadToFile(string path, long length)
        {
            lock (_locker)
            {
                // FileMode.Create creates the file or truncates an existing one.
                var fs = new System.IO.FileStream(path, FileMode.Create, FileAccess.Write);

                try
                {
                    // ReadToStream takes the same lock again, which a C# lock allows on the thread
                    // that already holds it.
                    ReadToStream(fs, length);
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // The file is closed whether or not the copy succeeded, so a failure leaves a
                    // partial file behind.
                    fs.Dispose();
                }
            }
        }

        public async Task ReadToFileAsync(string path, long length)
        {
            await Task.Run(() =>
            {
                ReadToFile(path, length);
            });
        }
    }
}
