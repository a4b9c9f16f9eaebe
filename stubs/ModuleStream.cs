// Stand-in for the indicator module (a device, not rebuilt here): a Stream that plays the module
// on the serial frame of shared/DESIGN.md section 2. It holds values by parameter hash, answers a
// read from them (an error answer for an unknown hash), stores a write and echoes it, and stays
// silent for another address or a bad checksum. Read with no answer pending throws
// TimeoutException, as a serial port's stream does at its read timeout.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SMI2
{
    internal class ModuleStream : Stream
    {
        private readonly StringBuilder request = new StringBuilder();
        private readonly Queue<byte> answer = new Queue<byte>();

        /// <summary>Values the module holds, by parameter hash.</summary>
        public Dictionary<ushort, byte[]> Values { get; } = new Dictionary<ushort, byte[]>();

        /// <summary>Network address of the module.</summary>
        public int Address { get; set; } = 1;

        public override void Write(byte[] buffer, int offset, int count)
        {
            for (int i = offset; i < offset + count; i++)
            {
                var c = (char)buffer[i];
                if (c != '\r')
                {
                    request.Append(c);
                    continue;
                }
                Answer(request.ToString());
                request.Clear();
            }
        }

        private void Answer(string line)
        {
            if (!line.StartsWith("#") || line.Length % 2 == 0)
                return;
            var frame = new List<byte>();
            for (int i = 1; i < line.Length; i += 2)
                frame.Add((byte)((line[i] - 'G') << 4 | (line[i + 1] - 'G')));
            if (frame.Count < 6 || Checksum(frame, frame.Count - 2) != (frame[frame.Count - 2] << 8 | frame[frame.Count - 1]))
                return;
            if ((frame[0] | (frame[1] >> 5) << 8) != Address)
                return;

            var hash = (ushort)(frame[2] << 8 | frame[3]);
            var data = frame.GetRange(4, frame[1] & 0x0F).ToArray();
            byte[] value;
            if ((frame[1] & 0x10) == 0)
                Values[hash] = data;
            else if (Values.TryGetValue(hash, out value))
                data = value;
            else
            {
                hash = new Parameter("n.err", typeof(byte)).HashCode;
                data = new byte[] { 1 };
            }
            Send(frame[0], (byte)(frame[1] & 0xE0 | data.Length), hash, data);
        }

        private void Send(byte a, byte b, ushort hash, byte[] data)
        {
            var frame = new List<byte> { a, b, (byte)(hash >> 8), (byte)hash };
            frame.AddRange(data);
            var crc = Checksum(frame, frame.Count);
            frame.Add((byte)(crc >> 8));
            frame.Add((byte)crc);
            answer.Enqueue((byte)'#');
            foreach (var x in frame)
            {
                answer.Enqueue((byte)('G' + (x >> 4)));
                answer.Enqueue((byte)('G' + (x & 0x0F)));
            }
            answer.Enqueue((byte)'\r');
        }

        private static int Checksum(List<byte> frame, int count)
        {
            ushort crc = 0;
            for (int i = 0; i < count; i++)
                crc = Parameter.Hash(frame[i], 8, crc);
            return crc;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (answer.Count == 0)
                throw new TimeoutException();
            int n = 0;
            while (n < count && answer.Count > 0)
                buffer[offset + n++] = answer.Dequeue();
            return n;
        }

        public override bool CanRead => true;
        public override bool CanSeek => false;
        public override bool CanWrite => true;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override void Flush() { }
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
