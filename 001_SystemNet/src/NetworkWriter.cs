/*
 * Writes to a stream: single bytes, blocks, whole arrays, text with or without CR LF, data cut off
 * at a delimiter, and the contents of another stream or a file. Each byte-level method holds a
 * per-writer lock and throws IOException first if the stream cannot be written. It then raises
 * WriteData with the step, the running count and the expected total. Text methods encode as UTF-8
 * unless an encoding is passed, and the async variants run the synchronous call on the thread
 * pool.
 */
using System.IO;
using System.Threading.Tasks;

namespace System.Net
{
    public class NetworkWriter
    {
        /// <summary>
        /// The chunk size for WriteFromStream, and the cap on the step that WriteBlock reports.
        /// </summary>
        private const int _bufferSize = 67108864; //64 megabytes

        public Stream Stream { get; private set; }

        /// <summary>
        /// Raised on the writing thread while the lock is held.
        /// </summary>
        public event EventHandler<LoadingDataEventArgs> WriteData;

        private readonly object _locker = new object();

        public NetworkWriter(System.IO.Stream stream)
        {
            Stream = stream;
        }

        public void WriteByte(byte value)
        {
            lock (_locker)
            {
                if (!Stream.CanWrite)
                    throw new IOException("Write operation is not supported");

                Stream.WriteByte(value);

                // A single byte is reported as a complete transfer of 1 out of 1.
                if (WriteData != null)
                    WriteData(this, new LoadingDataEventArgs(1, 1, 1));
            }
        }

        public async Task WriteByteAsync(byte value)
        {
            await Task.Run(() =>
            {
                WriteByte(value);
            });
        }

        public void WriteBlock(byte[] data, int offset, int count)
        {
            lock (_locker)
            {
                if (!Stream.CanWrite)
                    throw new IOException("Write operation is not supported");

                // The whole block goes out in one stream call, followed by a single event.
                Stream.Write(data, offset, count);

                if (WriteData != null)
                {
                    // The step and the running count are capped at the buffer size while the total
                    // stays count; for example, an 80 MB block reports 64 MB of 80 MB.
                    int countToProgress = count;
                    if (countToProgress > _bufferSize)
                        countToProgress = _bufferSize;

                    WriteData(this, new LoadingDataEventArgs(countToProgress, countToProgress, count));
                }
            }
        }

        public async Task WriteBlockAsync(byte[] data, int offset, int count)
        {
            await Task.Run(() =>
            {
                WriteBlock(data, offset, count);
            });
        }

        public void Write(byte[] data)
        {
            lock (_locker)
            {
                if (!Stream.CanWrite)
                    throw new IOException("Write operation is not supported");

                // Reported as finished: the step, running count and total all equal the array
                // length.
                Stream.Write(data, 0, data.Length);

                if (WriteData != null)
                    WriteData(this, new LoadingDataEventArgs(data.Length, data.Length, data.Length));
            }
        }

        public async Task WriteAsync(byte[] data)
        {
            await Task.Run(() =>
            {
                Write(data);
            });
        }

        /// <summary>
        /// Writes data byte by byte up to, but not including, the first occurrence of the
        /// delimiter, then stops; with no match, or an empty delimiter, the whole array is written.
        /// For example, a, b, CR, LF, c with delimiter CR LF writes only a and b.
        /// </summary>
        public void WriteBefore(byte[] data, byte[] before)
        {
            lock (_locker)
            {
                if (!Stream.CanWrite)
                    throw new IOException("Write operation is not supported");

                int tmp = 0;
                while (true)
                {
                    bool find = false;
                    // Empty data writes nothing and raises no event.
                    if (tmp == data.Length)
                        break;

                    // A match is tried only where the whole delimiter still fits inside data, so
                    // the inner loop never indexes past its end.
                    if (before.Length != 0 && tmp + before.Length <= data.Length && data[tmp] == before[0])
                    {
                        find = true;
                        for (int i = 1; i < before.Length; i++)
                        {
                            if (data[tmp+i] != before[i])
                            {
                                find = false;
                                break;
                            }
                        }
                    }

                    if (!find)
                    {
                        Stream.WriteByte(data[tmp]);
                    }

                    // The current index is reported as the running count; for example, after the
                    // first byte is written it reports 0.
                    if (WriteData != null)
                        WriteData(this, new LoadingDataEventArgs(1, tmp, data.Length));

                    if (find)
                        break;

                    tmp++;
                }
            }
        }

        public async Task WriteBeforeAsync(byte[] data, byte[] before)
        {
            await Task.Run(() =>
            {
                WriteBefore(data, before);
            });
        }

        public void WriteLine(string text)
        {
            // Appends CR LF before encoding, which is the terminator NetworkReader.ReadLine looks
            // for.
            Write(System.Text.Encoding.UTF8.GetBytes(text + "\r\n"));
        }

        public async Task WriteLineAsync(string text)
        {
            await Task.Run(() =>
            {
                WriteLine(text);
            });
        }

        public void WriteLine(string text, System.Text.Encoding encoding)
        {
            // CR LF is encoded with the given encoding together with the text.
            Write(encoding.GetBytes(text + "\r\n"));
        }

        public async Task WriteLineAsync(string text, System.Text.Encoding encoding)
        {
            await Task.Run(() =>
            {
                WriteLine(text, encoding);
            });
        }

        public void WriteTextBefore(string text, string before)
        {
            // The delimiter is encoded as UTF-8 as well, so the cut falls where its bytes first
            // appear in the encoded text.
            WriteBefore(System.Text.Encoding.UTF8.GetBytes(text), System.Text.Encoding.UTF8.GetBytes(before));
        }

        public async Task WriteTextBeforeAsync(string text, string before)
        {
            await Task.Run(() =>
            {
                WriteTextBefore(text, before);
            });
        }

        public void WriteTextBefore(string text, string before, System.Text.Encoding encoding)
        {
            WriteBefore(encoding.GetBytes(text), encoding.GetBytes(before));
        }

        public async Task WriteTextBeforeAsync(string text, string before, System.Text.Encoding encoding)
        {
            await Task.Run(() =>
            {
                WriteTextBefore(text, before, encoding);
            });
        }

        public void WriteText(string text)
        {
            // Sends the UTF-8 bytes with no terminator, through Write, so one event covers the
            // whole text.
            Write(System.Text.Encoding.UTF8.GetBytes(text));
        }

        public async Task WriteTextAsync(string text)
        {
            await Task.Run(() =>
            {
                WriteText(text);
            });
        }

        public void WriteText(string text, System.Text.Encoding encoding)
        {
            Write(encoding.GetBytes(text));
        }

        public async Task WriteTextAsync(string text, System.Text.Encoding encoding)
        {
            await Task.Run(() =>
            {
                WriteText(text, encoding);
            });
        }

        /// <summary>
        /// Copies exactly length bytes from the source stream into this writer's stream in chunks;
        /// a source that ends early raises IOException.
        /// </summary>
        public void WriteFromStream(System.IO.Stream stream, long length)
        {
            lock (_locker)
            {
                if (!Stream.CanWrite)
                    throw new IOException("Write operation is not supported");

                if (!stream.CanRead)
                    new IOException("Read operation is not supported");

                long writeCount = 0;
                // With length 0, the loop runs once, making one empty write and raising one event.
                do
                {
                    byte[] tmp = new byte[_bufferSize];
                    // Math.Min keeps the request within the buffer before the cast to int; for
                    // example, a 100 MB copy asks for 64 MB and then the remaining 36 MB.
                    int tmpWriteCount = stream.Read(tmp, 0, (int)Math.Min(tmp.Length, length - writeCount));
                    if (tmpWriteCount == 0 && writeCount < length)
                        throw new IOException("Failed to read data");

                    byte[] data = new byte[tmpWriteCount];
                    Array.Copy(tmp, data, tmpWriteCount);

                    Stream.Write(data, 0, data.Length);

                    writeCount += tmpWriteCount;

                    if (WriteData != null)
                        WriteData(this, new LoadingDataEventArgs(data.Length, writeCount, length));

                } while (writeCount < length);
            }
        }

        public async Task WriteFromStreamAsync(System.IO.Stream stream, long length)
        {
            await Task.Run(() =>
            {
                WriteFromStream(stream, length);
            });
        }

        public void WriteFromFile(string path)
        {
            lock (_locker)
            {
                // Opens the file read-only and sends its whole current length.
                var fs = new System.IO.FileStream(path, FileMode.Open, FileAccess.Read);

                try
                {
                    // WriteFromStream takes the same lock again, which a C# lock allows on the
                    // thread that already holds it.
                    WriteFromStream(fs, fs.Length);
                }
                catch (Exception e)
                {
                    throw e;
                }
                finally
                {
                    // The file is closed whether or not the copy succeeded.
                    fs.Dispose();
                }
            }
        }

        public async Task WriteFromFileAsync(string path)
        {
            await Task.Run(() =>
            {
                WriteFromFile(path);
            });
        }
    }
}
