// Stands in for BestHTTP's Zlib helpers (BestHTTP.Decompression.Zlib): the deflate stream is handed on to
// System.IO.Compression.DeflateStream (raw deflate); ZlibBaseStream's string helpers write/read UTF-8 text.
using System.IO;
using System.Text;

namespace BestHTTP.Decompression.Zlib
{
    public enum CompressionMode { Compress, Decompress }

    public enum CompressionLevel { None = 0, BestSpeed = 1, Default = 6, BestCompression = 9 }

    public class DeflateStream : Stream
    {
        readonly System.IO.Compression.DeflateStream inner;

        public DeflateStream(Stream stream, CompressionMode mode) : this(stream, mode, CompressionLevel.Default) { }
        public DeflateStream(Stream stream, CompressionMode mode, CompressionLevel level)
        {
            inner = mode == CompressionMode.Decompress
                ? new System.IO.Compression.DeflateStream(stream, System.IO.Compression.CompressionMode.Decompress)
                : new System.IO.Compression.DeflateStream(stream, level == CompressionLevel.BestCompression ? System.IO.Compression.CompressionLevel.SmallestSize
                    : level == CompressionLevel.None ? System.IO.Compression.CompressionLevel.NoCompression : System.IO.Compression.CompressionLevel.Optimal);
        }

        public override bool CanRead => inner.CanRead;
        public override bool CanSeek => false;
        public override bool CanWrite => inner.CanWrite;
        public override long Length => throw new System.NotSupportedException();
        public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        public override void Flush() => inner.Flush();
        public override int Read(byte[] buffer, int offset, int count) => inner.Read(buffer, offset, count);
        public override void Write(byte[] buffer, int offset, int count) => inner.Write(buffer, offset, count);
        public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
        public override void SetLength(long value) => throw new System.NotSupportedException();
        protected override void Dispose(bool disposing) { if (disposing) inner.Dispose(); base.Dispose(disposing); }
    }

    public static class ZlibBaseStream
    {
        // Writes the UTF-8 bytes of s through the compressor and closes it, so the wrapped stream
        // holds the whole compressed data.
        public static void CompressString(string s, Stream compressor)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(s);
            using (compressor) compressor.Write(bytes, 0, bytes.Length);
        }

        // Reads the decompressor to its end and decodes the text as UTF-8.
        public static string UncompressString(byte[] compressed, Stream decompressor)
        {
            using (var output = new MemoryStream())
            {
                using (decompressor) decompressor.CopyTo(output);
                return Encoding.UTF8.GetString(output.ToArray());
            }
        }
    }
}
