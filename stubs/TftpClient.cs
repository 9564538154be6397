/*
 * Stand-in for the Tftp.Net library, which NuGet does not serve here: a small working TFTP client
 * with only the members TftpManager calls. Upload(name).Start(stream) writes the stream to the
 * host's TFTP server on UDP port 69 (RFC 1350) in octet mode, asking for the block size through the
 * blksize option (RFC 2348), on a thread of its own; it raises OnProgress after each acknowledged
 * block, then OnFinished, or OnError on an ERROR packet or when no answer comes after the retries.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tftp.Net
{
    /// <summary>
    /// Tftp.Net's TftpTransferMode also has netascii and mail, but this stub has only octet, so
    /// TransferMode can name no other mode.
    /// </summary>
    public enum TftpTransferMode
    {
        octet
    }

    public class TftpTransferProgress
    {
        /// <summary>
        /// Tftp.Net exposes these counts as the public properties TransferredBytes and TotalBytes,
        /// but this stub keeps them private, so callers can only get them through ToString.
        /// </summary>
        private readonly long _transferredBytes;
        private readonly long _totalBytes;

        public TftpTransferProgress(long transferredBytes, long totalBytes)
        {
            _transferredBytes = transferredBytes;
            _totalBytes = totalBytes;
        }

        public override string ToString()
        {
            return _transferredBytes + " of " + _totalBytes + " bytes";
        }
    }

    public class TftpTransferError
    {
        private readonly string _reason;

        public TftpTransferError(string reason)
        {
            _reason = reason;
        }

        public override string ToString()
        {
            return _reason;
        }
    }

    public interface ITftpTransfer
    {
        TftpTransferMode TransferMode { get; set; }
        int BlockSize { get; set; }
        event Action<ITftpTransfer, TftpTransferProgress> OnProgress;
        event Action<ITftpTransfer, TftpTransferError> OnError;
        event Action<ITftpTransfer> OnFinished;
        void Start(Stream data);
    }

    public class TftpClient
    {
        private readonly IPEndPoint _server;

        public TftpClient(string host)
        {
            _server = new IPEndPoint(Dns.GetHostAddresses(host)[0], 69);
        }

        public ITftpTransfer Upload(string filename)
        {
            return new TftpWriteTransfer(_server, filename);
        }
    }

    internal class TftpWriteTransfer : ITftpTransfer
    {
        /// <summary>
        /// Tftp.Net lets callers set the wait and the number of retries through RetryTimeout and
        /// RetryCount on ITftpTransfer. This stub has no such members and fixes them at one second
        /// and three retransmissions.
        /// </summary>
        private const int TimeoutMilliseconds = 1000;
        private const int Retransmissions = 3;
        private const int OpWriteRequest = 2, OpData = 3, OpAck = 4, OpError = 5, OpOptionAck = 6;

        private readonly IPEndPoint _server;
        private readonly string _filename;

        public TftpTransferMode TransferMode { get; set; } = TftpTransferMode.octet;
        public int BlockSize { get; set; } = 512;
        public event Action<ITftpTransfer, TftpTransferProgress> OnProgress;
        public event Action<ITftpTransfer, TftpTransferError> OnError;
        public event Action<ITftpTransfer> OnFinished;

        public TftpWriteTransfer(IPEndPoint server, string filename)
        {
            _server = server;
            _filename = filename;
        }

        public void Start(Stream data)
        {
            new Thread(() => Run(data)) { IsBackground = true }.Start();
        }

        private void Run(Stream data)
        {
            try
            {
                using (var udp = new UdpClient(_server.AddressFamily))
                {
                    udp.Client.ReceiveTimeout = TimeoutMilliseconds;

                    // The server answers from a port of its own (its transfer ID), which carries the rest.
                    byte[] request = Concat(new byte[] { 0, OpWriteRequest }, Text(_filename), Text(TransferMode.ToString()), Text("blksize"), Text(BlockSize.ToString()));
                    IPEndPoint peer;
                    byte[] reply = Exchange(udp, request, _server, true, r => Opcode(r) == OpOptionAck || (Opcode(r) == OpAck && BlockNumber(r) == 0), out peer);
                    int blockSize = Opcode(reply) == OpOptionAck ? NegotiatedBlockSize(reply) : 512;

                    byte[] buffer = new byte[blockSize];
                    long total = data.CanSeek ? data.Length : -1;
                    long sent = 0;
                    ushort block = 0;
                    int read;
                    do
                    {
                        read = Fill(data, buffer);
                        block++;
                        ushort expected = block;
                        byte[] packet = Concat(new byte[] { 0, OpData, (byte)(block >> 8), (byte)block }, buffer);
                        Array.Resize(ref packet, 4 + read);
                        Exchange(udp, packet, peer, false, r => Opcode(r) == OpAck && BlockNumber(r) == expected, out peer);
                        sent += read;
                        OnProgress?.Invoke(this, new TftpTransferProgress(sent, total));
                    }
                    while (read == blockSize);
                }
                OnFinished?.Invoke(this);
            }
            catch (Exception ex)
            {
                OnError?.Invoke(this, new TftpTransferError(ex.Message));
            }
        }

        // Sends the packet and waits for the answer it expects, sending it again when none comes in time.
        private byte[] Exchange(UdpClient udp, byte[] packet, IPEndPoint to, bool anyPort, Func<byte[], bool> expected, out IPEndPoint from)
        {
            for (int attempt = 0; attempt <= Retransmissions; attempt++)
            {
                udp.Send(packet, packet.Length, to);
                DateTime deadline = DateTime.UtcNow.AddMilliseconds(TimeoutMilliseconds);
                while (DateTime.UtcNow < deadline)
                {
                    from = null;
                    byte[] reply;
                    try
                    {
                        reply = udp.Receive(ref from);
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut)
                    {
                        break;
                    }
                    if (!from.Address.Equals(to.Address) || (!anyPort && from.Port != to.Port) || reply.Length < 4)
                    {
                        continue;
                    }
                    if (Opcode(reply) == OpError)
                    {
                        throw new IOException("TFTP error " + BlockNumber(reply) + " from " + from + ": " + Encoding.ASCII.GetString(reply, 4, reply.Length - 4).TrimEnd('\0'));
                    }
                    if (expected(reply))
                    {
                        return reply;
                    }
                }
            }
            throw new TimeoutException("No answer from the TFTP server " + to + " after " + (Retransmissions + 1) + " tries");
        }

        private static int NegotiatedBlockSize(byte[] optionAck)
        {
            string[] options = Encoding.ASCII.GetString(optionAck, 2, optionAck.Length - 2).Split('\0');
            for (int i = 0; i + 1 < options.Length; i += 2)
            {
                if (string.Equals(options[i], "blksize", StringComparison.OrdinalIgnoreCase))
                {
                    return int.Parse(options[i + 1]);
                }
            }
            return 512;
        }

        private static int Fill(Stream data, byte[] buffer)
        {
            int filled = 0, read;
            while (filled < buffer.Length && (read = data.Read(buffer, filled, buffer.Length - filled)) > 0)
            {
                filled += read;
            }
            return filled;
        }

        private static int Opcode(byte[] packet)
        {
            return (packet[0] << 8) | packet[1];
        }

        private static int BlockNumber(byte[] packet)
        {
            return (packet[2] << 8) | packet[3];
        }

        private static byte[] Text(string value)
        {
            return Encoding.ASCII.GetBytes(value + "\0");
        }

        private static byte[] Concat(params byte[][] parts)
        {
            var result = new MemoryStream();
            foreach (byte[] part in parts)
            {
                result.Write(part, 0, part.Length);
            }
            return result.ToArray();
        }
    }
}
