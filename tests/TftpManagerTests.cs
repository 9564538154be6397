/*
 * Tests TftpManager's upload by playing the device's side of a TFTP write on the local machine.
 * ReceiveOneFile binds UDP port 69 before the upload starts and accepts one write request. It
 * confirms the requested block size with an option acknowledgement sent from a separate transfer
 * port, then acknowledges each data packet and collects the blocks. The tests compare the received
 * file name, block sizes and bytes with the file written to a fresh folder, and they check that
 * with no server listening the upload fails and logs why.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace Evritor.CommonServices.Tests
{
    public class TftpManagerTests
    {
        private static FirmwareUpgradeData Row()
        {
            // The row's device info names the same loopback address that the upload targets.
            return new FirmwareUpgradeData { DeviceInfo = new DeviceInfo { Type = "EPack", IP = "127.0.0.1", HostName = "127.0.0.1" } };
        }

        // A device's TFTP server on 127.0.0.1:69 that takes one write and answers the asked block size.
        private static Task<(string Name, List<int> Blocks, byte[] Data)> ReceiveOneFile()
        {
            // Bound before the task starts, so the server exists by the time the upload sends its
            // request; the ten-second timeouts keep the task from waiting forever.
            var server = new UdpClient(new IPEndPoint(IPAddress.Loopback, 69));
            server.Client.ReceiveTimeout = 10000;
            return Task.Run(() =>
            {
                using (server)
                using (var transfer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
                {
                    IPEndPoint client = null;
                    byte[] request = server.Receive(ref client);
                    // Skipping the two-byte opcode leaves NUL-separated fields: file name, mode,
                    // then option names and values, so fields[3] holds the block size when blksize
                    // is the first option.
                    string[] fields = Encoding.ASCII.GetString(request, 2, request.Length - 2).Split('\0');
                    int blockSize = int.Parse(fields[3]);
                    // Opcode 6 is the option acknowledgement; it echoes blksize with the same
                    // value, so the client keeps the size it asked for.
                    byte[] optionAck = Encoding.ASCII.GetBytes("\0\u0006blksize\0" + fields[3] + "\0");
                    transfer.Client.ReceiveTimeout = 10000;
                    transfer.Send(optionAck, optionAck.Length, client);

                    var blocks = new List<int>();
                    var data = new MemoryStream();
                    byte[] packet;
                    do
                    {
                        packet = transfer.Receive(ref client);
                        // Each data packet has a four-byte header of opcode and block number, and
                        // the rest is payload.
                        blocks.Add(packet.Length - 4);
                        data.Write(packet, 4, packet.Length - 4);
                        // The acknowledgement is opcode 4 followed by the packet's own block
                        // number.
                        transfer.Send(new byte[] { 0, 4, packet[2], packet[3] }, 4, client);
                    }
                    while (packet.Length - 4 == blockSize);
                    return (fields[0], blocks, data.ToArray());
                }
            });
        }

        [Fact]
        public void DoTFTPUpgrade_UploadsTheFirmwareAsIapAppIn128ByteBlocks()
        {
            string folder = TestData.NewFolder();
            // 300 is not a multiple of 128, so the last block is short, and that short block ends
            // the transfer.
            byte[] firmware = Enumerable.Range(0, 300).Select(i => (byte)i).ToArray();
            File.WriteAllBytes(Path.Combine(folder, "firmware.bin"), firmware);
            var received = ReceiveOneFile();

            var manager = new TftpManager();
            bool uploaded = manager.DoTFTPUpgrade(folder, "firmware", "127.0.0.1", "firmware.bin", new EurombusOPCService(), Row());

            Assert.True(uploaded);
            Assert.True(received.Wait(TimeSpan.FromSeconds(10)));
            Assert.Equal("iap.app", received.Result.Name);
            // The upload asked for 128-byte blocks and sent the file under the name iap.app, not
            // firmware.bin.
            Assert.Equal(new[] { 128, 128, 44 }, received.Result.Blocks);
            Assert.Equal(firmware, received.Result.Data);
            // A file missing from the folder makes the upload return false.
            Assert.False(manager.DoTFTPUpgrade(folder, "firmware", "127.0.0.1", "missing.bin", new EurombusOPCService(), Row()));
        }

        [Fact]
        public void DoTFTPUpgrade_FailsWhenNoTFTPServerAnswers()
        {
            string folder = TestData.NewFolder();
            File.WriteAllBytes(Path.Combine(folder, "device.bin"), new byte[] { 1, 2, 3 });

            // Port 69 is not bound here, so the upload gets no answer; the log records both the
            // missing reply and the 128-byte block size that was tried.
            string log = TestData.LogLinesWrittenBy(() =>
                Assert.False(new TftpManager().DoTFTPUpgrade(folder, "device", "127.0.0.1", "device.bin", new EurombusOPCService(), Row())));

            Assert.Contains("TFTP Transfer unsuccessful: No answer from the TFTP server 127.0.0.1:69", log);
            Assert.Contains("TFTP Upload unsuccessful when using TFTP block write size of 128", log);
        }
    }
}
