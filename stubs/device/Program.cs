// Stand-in for the display unit (a device on a LAN), for trying FenlaVex on a machine without
// one. It listens on 127.0.0.1 at the port given on its command line and serves one connection
// after another. A host frame (type byte, three bytes, 4-digit hex length, message ending in CR)
// is answered with a type 'm' frame in the same layout whose message is the request's message
// without its CR. A download-protocol frame (0x80 0x81, length, its complement, sequence,
// message, mode, command, type, data, CRC-32) is answered with an ACK of the same sequence, mode
// and command, type 0x40 and its CRC-32, or with an NCK when the request's CRC-32 is wrong.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace DeviceStub
{
    public static class Program
    {
        const byte MESSAGE_ACK = 0x11;
        const byte MESSAGE_NCK = 0x12;
        const byte DTYPE_RES_DEFAULT = 0x40;

        public static void Main(string[] args)
        {
            var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("device stand-in listening on 127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
            Serve(listener);
        }

        /// <summary>Serves one connection after another until the listener is stopped.</summary>
        public static void Serve(TcpListener listener)
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                using (client)
                {
                    try
                    {
                        var stream = client.GetStream();
                        while (Answer(stream))
                        {
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>Reads one frame and writes its answer; false once the peer has closed.</summary>
        static bool Answer(Stream stream)
        {
            byte[] head = Read(stream, new byte[0], 2);
            if (head == null)
            {
                return false;
            }
            byte[] reply = (head[0] == 0x80 && head[1] == 0x81) ? DownloadReply(stream, head) : HostReply(stream, head);
            if (reply == null)
            {
                return false;
            }
            stream.Write(reply, 0, reply.Length);
            return true;
        }

        static byte[] HostReply(Stream stream, byte[] head)
        {
            byte[] frame = Read(stream, head, 6);
            if (frame == null)
            {
                return null;
            }
            int length = Convert.ToInt32(Encoding.ASCII.GetString(frame, 4, 4), 16);
            frame = Read(stream, frame, length);
            if (frame == null)
            {
                return null;
            }
            string message = Encoding.ASCII.GetString(frame, 8, length).TrimEnd('\r');
            byte[] reply = new byte[8 + message.Length];
            reply[0] = (byte)'m';
            Array.Copy(frame, 1, reply, 1, 3);
            Encoding.ASCII.GetBytes(message.Length.ToString("X4"), 0, 4, reply, 4);
            Encoding.ASCII.GetBytes(message, 0, message.Length, reply, 8);
            return reply;
        }

        static byte[] DownloadReply(Stream stream, byte[] head)
        {
            byte[] frame = Read(stream, head, 4);
            if (frame == null)
            {
                return null;
            }
            int length = frame[2] | (frame[3] << 8);
            frame = Read(stream, frame, length + 4);
            if (frame == null)
            {
                return null;
            }
            bool crcOk = BitConverter.ToUInt32(frame, 6 + length) == Crc32(frame, 6 + length);

            byte[] reply = new byte[6 + 6 + 4];
            reply[0] = 0x80;
            reply[1] = 0x81;
            reply[2] = 6;
            reply[3] = 0;
            reply[4] = 0xFF - 6;
            reply[5] = 0xFF;
            reply[6] = frame[6];
            reply[7] = frame[7];
            reply[8] = crcOk ? MESSAGE_ACK : MESSAGE_NCK;
            reply[9] = frame[9];
            reply[10] = frame[10];
            reply[11] = DTYPE_RES_DEFAULT;
            BitConverter.GetBytes(Crc32(reply, 12)).CopyTo(reply, 12);
            return reply;
        }

        /// <summary>Returns start followed by count more bytes from the stream, or null at its end.</summary>
        static byte[] Read(Stream stream, byte[] start, int count)
        {
            byte[] buff = new byte[start.Length + count];
            start.CopyTo(buff, 0);
            for (int off = start.Length; off < buff.Length;)
            {
                int n = stream.Read(buff, off, buff.Length - off);
                if (n <= 0)
                {
                    return null;
                }
                off += n;
            }
            return buff;
        }

        /// <summary>CRC-32 (reflected polynomial 0xEDB88320, initial and final value 0xFFFFFFFF).</summary>
        static uint Crc32(byte[] data, int length)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc >> 1) ^ ((crc & 1) * 0xEDB88320);
                }
            }
            return ~crc;
        }
    }
}
