/*
 * Wraps a stream so reading or writing can report progress. Every member passes straight through
 * to the inner stream; Read and Write also add to running totals and hand each new total to the
 * optional callbacks.
 */
using System;
using System.IO;

namespace SelmeTia
{
    /// <summary>
    ///     Passes everything on to the wrapped stream and reports how many bytes were read and written so far.
    /// </summary>
    public class ProgressStream : Stream
    {
        private readonly Stream _inner;
        private readonly Action<int> _bytesRead;
        private readonly Action<int> _bytesWritten;
        /// <summary>
        /// Running totals since construction; Seek and Position changes don't reset them, and as
        /// ints they hold at most int.MaxValue bytes.
        /// </summary>
        private int _totalRead;
        private int _totalWritten;

        public ProgressStream(Stream inner, Action<int> bytesRead, Action<int> bytesWritten)
        {
            _inner = inner;
            _bytesRead = bytesRead;
            _bytesWritten = bytesWritten;
        }

        public override bool CanRead => _inner.CanRead;
        public override bool CanSeek => _inner.CanSeek;
        public override bool CanWrite => _inner.CanWrite;
        public override long Length => _inner.Length;

        public override long Position
        {
            get => _inner.Position;
            set => _inner.Position = value;
        }

        public override void Flush() => _inner.Flush();

        public override long Seek(long offset, SeekOrigin origin) => _inner.Seek(offset, origin);

        public override void SetLength(long value) => _inner.SetLength(value);

        public override int Read(byte[] buffer, int offset, int count)
        {
            var read = _inner.Read(buffer, offset, count);
            // Adds what was actually read, which can be less than count and is 0 at the end; the
            // callback gets the running total, e.g. reads of 4096 then 1000 bytes report 4096 then
            // 5096.
            _totalRead += read;
            _bytesRead?.Invoke(_totalRead);
            return read;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            _inner.Write(buffer, offset, count);
            // Write returns nothing, so the requested count is added; the callback gets the
            // running total.
            _totalWritten += count;
            _bytesWritten?.Invoke(_totalWritten);
        }
    }
}
