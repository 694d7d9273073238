using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using FenlaVex;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FenlaVex.Tests
{
    /// <summary>装置のスタンドインを127.0.0.1の空きポートで動かす</summary>
    public sealed class DeviceFixture : IDisposable
    {
        /// <summary>
        /// Port 0 lets the OS choose a free port, which is read back into Port once the listener
        /// has started.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        public int Port { get; }

        public DeviceFixture()
        {
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() => DeviceStub.Program.Serve(listener)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Stop();
        }

        /// <summary>だれも待ち受けていないポート</summary>
        public static int ClosedPort()
        {
            // Binds, reads the port and releases it at once, so a connection to that port is
            // expected to find no listener.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }

    // ホスト通信
    public class HostCommTests : IClassFixture<DeviceFixture>
    {
        private readonly DeviceFixture device;

        public HostCommTests(DeviceFixture device)
        {
            this.device = device;
        }

        private static CommUtil.PortParam Lan(int port)
        {
            // Only the port type, host address, port and connect timeout are set; every other
            // PortParam value keeps its default.
            var param = new CommUtil.PortParam();
            param.portType = CommUtil.PortType.PT_LAN;
            param.lanParam.hostIP = "127.0.0.1";
            param.lanParam.dlPort = port;
            param.lanParam.ConnectTimeout = 1000000;
            return param;
        }

        [Fact]
        public void SendAndRecvOverLanGivesTheSentValuesBack()
        {
            var host = new HostCommUtil();
            Assert.True(host.PortOpen(Lan(device.Port)));
            try
            {
                byte[] buff = new byte[1024];
                // A PTYPE_M request is answered with a PTYPE_m frame that starts with the type
                // byte and carries the same values. Both parsers split the reply at commas.
                Assert.Equal(CommUtil.ErrorCode.EC_NONE, host.SENDandRECV(HostCommUtil.PTYPE_M, "RD,DM100,3", ref buff, 3000));
                Assert.Equal(HostCommUtil.PTYPE_m, buff[0]);
                Assert.Equal(new[] { "RD", "DM100", "3" }, host.GetRecvMessage(buff));
                Assert.Equal(new[] { "RD", "DM100", "3" }, host.GetHostCommRespValues(buff));
                // シーケンスNoは1..Fで回る
                Assert.Equal(2, host.SeqNum);
            }
            finally
            {
                Assert.True(host.PortClose());
            }

            // 応答のシーケンスNoが違えば、次の送信はその次の番号から
            Assert.True(host.PortOpen(Lan(Peer(s => { s.Receive(new byte[64]); s.Send(Encoding.ASCII.GetBytes("m5000002OK")); }))));
            byte[] reply = new byte[64];
            Assert.Equal(CommUtil.ErrorCode.EC_NONE, host.SENDandRECV(HostCommUtil.PTYPE_M, "RD", ref reply, 3000));
            Assert.Equal(6, host.SeqNum);
            host.PortClose();

            // 相手が切断していてもバッファクリアは終わる
            Assert.True(host.PortOpen(Lan(Peer(s => { }))));
            Thread.Sleep(300);
            Assert.True(host.RecvBuffClear());
            host.PortClose();

            // 相手の受信が遅れて送信バッファが一時的に満ちても送り切る
            Assert.True(host.PortOpen(Lan(Peer(s => { Thread.Sleep(500); while (0 < s.Receive(new byte[65536])) { } }))));
            bool cancel = false;
            byte[] data = new byte[4 << 20];
            Assert.True(host.SendData(data, 0, data.Length, ref cancel));
            host.PortClose();
        }

        /// <summary>1回だけ接続を受け、serveの後で切断する相手</summary>
        private static int Peer(Action<Socket> serve)
        {
            // The listener starts before the port is returned, so a connect succeeds even before
            // the thread reaches AcceptSocket. After serve, the socket is closed and the listener
            // stopped.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            new Thread(() => { using (Socket s = l.AcceptSocket()) { serve(s); } l.Stop(); }) { IsBackground = true }.Start();
            return ((IPEndPoint)l.LocalEndpoint).Port;
        }

        [Fact]
        public void PortOpenFailsWithNothingListening()
        {
            Assert.False(new HostCommUtil().PortOpen(Lan(DeviceFixture.ClosedPort())));
        }

        [Fact]
        public void SerialFrameCarriesNodeSequenceLengthChecksumAndEtx()
        {
            // 生成直後はシリアル設定
            var host = new HostCommUtil();
            // Right after construction the port type is serial, so the frame gets STX, a two-digit
            // node, type W and sequence digit A (0xA) in front of the length and the message.
            byte[] frame = host.CreateSendDataHost(HostCommUtil.PTYPE_W, 0xA, "AB,1");

            Assert.Equal("\u000200WA0000005AB,1\r", Encoding.ASCII.GetString(frame, 0, 17));
            // The checksum covers the 16 bytes after STX and is stored as four hex digits at index
            // 17, with ETX at 21, which makes 22 bytes.
            uint sum = CommonUtilBase.CalcChecksum(frame, 1, 16);
            Assert.Equal(sum, CommonUtilBase.ConvStrToInt(frame, 17, 4));
            Assert.Equal(HostCommUtil.ETX, frame[21]);
            Assert.Equal(22, frame.Length);

            // GetRecvMessage drops the trailing CR, while GetHostCommRespValues keeps it on the
            // last value.
            Assert.Equal(new[] { "AB", "1" }, host.GetRecvMessage(frame));
            Assert.Equal(new[] { "AB", "1\r" }, host.GetHostCommRespValues(frame));
            int seq = 3;
            // CheckRecvMsgType reports type W and writes the frame's sequence digit into seq,
            // replacing 3 with 0xA.
            Assert.Equal(HostCommUtil.PTYPE_W, host.CheckRecvMsgType(new CommUtil.PortParam(), frame, ref seq));
            Assert.Equal(0xA, seq);
        }

        [Fact]
        public void MessageLongerThanTheMaximumIsNotBuilt()
        {
            // 512 characters exceed the message limit, so no frame is built and null comes back.
            Assert.Null(new HostCommUtil().CreateSendDataHost(HostCommUtil.PTYPE_M, 1, new string('x', 512)));
        }
    }

    // ダウンロードプロトコル
    public class DownloadTests : IClassFixture<DeviceFixture>
    {
        private readonly DownloadUtil.PortParam port;

        public DownloadTests(DeviceFixture device)
        {
            port = Lan(device.Port);
        }

        private static DownloadUtil.PortParam Lan(int port)
        {
            var param = new DownloadUtil.PortParam();
            param.portType = (int)DownloadUtil.PortType.PT_LAN;
            param.lanParam.hostIP = "127.0.0.1";
            param.lanParam.dlPort = port;
            param.lanParam.ConnectTimeout = 1000000;
            return param;
        }

        /// <summary>データなしの要求フレーム(長さ6)</summary>
        private static byte[] Request(int seq, int mode, int cmd)
        {
            // The length field holds 6 and the next field holds its complement, 65535 - 6 = 65529.
            // The CRC-32 of the first 12 bytes goes at offset 12 as four bytes.
            byte[] f = new byte[DownloadUtil.LENGTH_REQ_DEFAULT];
            f[0] = DownloadUtil.DLP_SCODE1;
            f[1] = DownloadUtil.DLP_SCODE2;
            DownloadUtil.SetBuffFromInt(ref f, DownloadUtil.DLP_POS_LEN, 6, 2);
            DownloadUtil.SetBuffFromInt(ref f, DownloadUtil.DLP_POS_LEN_C, 65535 - 6, 2);
            DownloadUtil.SetBuffFromInt(ref f, DownloadUtil.DLP_POS_SEQ, seq, 2);
            f[DownloadUtil.DLP_POS_MSG] = DownloadUtil.MESSAGE_REQ;
            f[DownloadUtil.DLP_POS_MODE] = (byte)mode;
            f[DownloadUtil.DLP_POS_CMD] = (byte)cmd;
            f[DownloadUtil.DLP_POS_TYPE] = DownloadUtil.DTYPE_REQ_DEFAULT;
            DownloadUtil.SetBuffFromInt(ref f, 12, (int)CommonUtilBase.GetCalcCRC32(f, 12), 4);
            return f;
        }

        private byte[] Exchange(byte[] request)
        {
            bool cancel = false, cancelTrns = false;
            // Both sends and receives have to succeed here, so a failed exchange stops the fact at
            // this point.
            Assert.True(DownloadUtil.SendData(port, request, 0, request.Length, ref cancel, ref cancelTrns));
            byte[] answer = new byte[64];
            Assert.Equal(DownloadUtil.ErrorCode.EC_NONE, DownloadUtil.RecvData(port, ref answer, 3000, ref cancel, ref cancelTrns));
            return answer;
        }

        [Fact]
        public void RequestIsAnsweredAndCheckedAsAcknowledged()
        {
            Assert.True(DownloadUtil.PortOpen(port));
            try
            {
                Assert.True(DownloadUtil.RecvBuffClear(port));
                // An ACK whose mode, command, type and sequence 5 all match is classed as PTYPE_a.
                byte[] answer = Exchange(Request(5, DownloadUtil.MODE_INFO, DownloadUtil.COMMAND_START));
                Assert.Equal(DownloadUtil.MESSAGE_ACK, answer[DownloadUtil.DLP_POS_MSG]);
                Assert.Equal(DownloadUtil.PTYPE_a, DownloadUtil.ReceiveDataCheck(answer, DownloadUtil.MESSAGE_ACK,
                    DownloadUtil.MODE_INFO, DownloadUtil.COMMAND_START, DownloadUtil.DTYPE_RES_DEFAULT, 5));

                // 別シーケンス、別モード、CRC破損、中止要求への転送応答は失敗
                Assert.Equal(DownloadUtil.PTYPE_f, DownloadUtil.ReceiveDataCheck(answer, 0, DownloadUtil.MODE_INFO, 0, 0, 6));
                Assert.Equal(DownloadUtil.PTYPE_f, DownloadUtil.ReceiveDataCheck(answer, 0, DownloadUtil.MODE_RSRC, 0, 0, 5));
                byte[] damaged = (byte[])answer.Clone();
                damaged[DownloadUtil.DLP_POS_CMD] ^= 1;
                Assert.Equal(DownloadUtil.PTYPE_f, DownloadUtil.ReceiveDataCheck(damaged, 0, DownloadUtil.MODE_INFO, 0, 0, 5));
                Assert.Equal(DownloadUtil.PTYPE_f, DownloadUtil.ReceiveDataCheck(new byte[8], 0, 0, 0, 0, 0));
                // The answer to a transfer command also fails when it is checked against an abort
                // command.
                byte[] trns = Exchange(Request(6, DownloadUtil.MODE_TRNS, DownloadUtil.COMMAND_TRNS));
                Assert.Equal(DownloadUtil.PTYPE_f, DownloadUtil.ReceiveDataCheck(trns, 0, DownloadUtil.MODE_TRNS, DownloadUtil.COMMAND_ABORT, 0, 6));

                // CRCの壊れた要求にはNCK
                byte[] bad = Request(7, DownloadUtil.MODE_INFO, DownloadUtil.COMMAND_START);
                bad[12] ^= 0xFF;
                Assert.Equal(DownloadUtil.PTYPE_n, DownloadUtil.ReceiveDataCheck(Exchange(bad), 0, DownloadUtil.MODE_INFO, 0, 0, 7));
            }
            finally
            {
                Assert.True(DownloadUtil.PortClose(port));
            }
        }

        [Fact]
        public void HostFrameIsReadOverTheDownloadLink()
        {
            Assert.True(DownloadUtil.PortOpen(port));
            try
            {
                // A plain host-link frame is sent over the download link. This RecvData overload
                // takes the index of the message-length field so it can find where the reply ends.
                byte[] request = Encoding.ASCII.GetBytes("M0000004A,B\r");
                bool cancel = false, cancelTrns = false;
                Assert.True(DownloadUtil.SendData(port, request, 0, request.Length, ref cancel, ref cancelTrns));
                byte[] answer = new byte[64];
                Assert.Equal(DownloadUtil.ErrorCode.EC_NONE, DownloadUtil.RecvData(port, ref answer, (int)DownloadUtil.HOST_COMM_IDX_L_MSG, 3000u, ref cancel));
                Assert.Equal(new[] { "A", "B" }, DownloadUtil.GetHostCommRespValues(answer));
                int seq = (int)DownloadUtil.HOST_COMM_SEQ_NONE;
                // The reply is classed as PTYPE_m.
                Assert.Equal(DownloadUtil.PTYPE_m, DownloadUtil.CheckRecvMsgType(port, answer, ref seq));

                // 応答(11バイト)がちょうど入るバッファでは受信でき、入りきらなければあふれ
                Assert.True(DownloadUtil.SendData(port, request, 0, request.Length, ref cancel, ref cancelTrns));
                // The 11-byte reply fits an 11-byte buffer exactly. A 10-byte buffer gives
                // EC_OVERFLOW.
                byte[] exact = new byte[11];
                Assert.Equal(DownloadUtil.ErrorCode.EC_NONE, DownloadUtil.RecvData(port, ref exact, (int)DownloadUtil.HOST_COMM_IDX_L_MSG, 3000u, ref cancel));
                Assert.True(DownloadUtil.SendData(port, request, 0, request.Length, ref cancel, ref cancelTrns));
                byte[] small = new byte[10];
                Assert.Equal(DownloadUtil.ErrorCode.EC_OVERFLOW, DownloadUtil.RecvData(port, ref small, (int)DownloadUtil.HOST_COMM_IDX_L_MSG, 3000u, ref cancel));
            }
            finally
            {
                DownloadUtil.PortClose(port);
            }
        }

        [Fact]
        public void PortOpenFailsWithNothingListening()
        {
            Assert.False(DownloadUtil.PortOpen(Lan(DeviceFixture.ClosedPort())));
        }
    }

    // フレーム演算
    public class FrameArithmeticTests
    {
        private static readonly byte[] Check = Encoding.ASCII.GetBytes("123456789");

        [Fact]
        public void HexDigitsAreWrittenUpperCaseZeroPaddedAndReadBack()
        {
            byte[] b = new byte[6];
            // 0x1A2 is written as four upper-case hex digits with a leading zero, "01A2". With
            // width 1, 0x1F keeps only its low digit, F.
            CommonUtilBase.ConvIntToStr(ref b, 1, 4, 0x1A2);
            Assert.Equal("01A2", Encoding.ASCII.GetString(b, 1, 4));
            Assert.Equal(0x1A2u, CommonUtilBase.ConvStrToInt(b, 1, 4));
            CommonUtilBase.ConvIntToStr(ref b, 0, 1, 0x1F);
            Assert.Equal((byte)'F', b[0]);
            // CopyStrToBuff returns the index just after the copied text: 2 + 3 = 5.
            Assert.Equal(5, CommonUtilBase.CopyStrToBuff(ref b, 2, "XYZ"));
            Assert.Equal("XYZ", Encoding.ASCII.GetString(b, 2, 3));
        }

        [Fact]
        public void ChecksumAndCrcMatchTheirCheckValues()
        {
            byte[] framed = Encoding.ASCII.GetBytes("\u0002123456789");
            // STX at index 0 is skipped. 0xBB3D matches the CRC-16/ARC check value for
            // "123456789", and CRC16 of the single byte 1 starting from 0 is 0xC0C1 (49345).
            Assert.Equal(0xBB3Du, CommonUtilBase.CalcChecksum(framed, 1, 9));
            Assert.Equal(49345, CRC16.CalcCRC16(0, new byte[] { 1 }, 1));
            // A zero length returns the start value unchanged: 7 for CRC16 and 0 for CRC-32.
            // 0xCBF43926 is the standard CRC-32 check value for "123456789".
            Assert.Equal(7, CRC16.CalcCRC16(7, Check, 0));
            Assert.Equal(0xCBF43926u, CommonUtilBase.GetCalcCRC32(Check, 9));
            Assert.Equal(0u, CommonUtilBase.GetCalcCRC32(Check, 0));
        }

        [Fact]
        public void ElapsedTimeCountsFromTheStartTick()
        {
            // The start tick is 1000 ms before now, and the subtraction is unchecked so a wrapping
            // TickCount cannot overflow. The upper bound leaves room for a slow machine.
            int elapsed = CommonUtilBase.CalcElapseTime(unchecked(Environment.TickCount - 1000));
            Assert.InRange(elapsed, 1000, 5000);
        }

        [Fact]
        public void LittleEndianFieldsRoundTrip()
        {
            byte[] b = new byte[6];
            // Without a size, four bytes are written low byte first at offset 1. Reading two bytes
            // there gives 0x5678.
            DownloadUtil.SetBuffFromInt(ref b, 1, 0x12345678);
            Assert.Equal(new byte[] { 0, 0x78, 0x56, 0x34, 0x12, 0 }, b);
            Assert.Equal(0x12345678, DownloadUtil.GetIntFromBuff(b, 1));
            Assert.Equal(0x5678, new HostCommUtil().GetIntFromBuff(b, 1, 2));
            var host = new HostCommUtil();
            // A two-byte write at 0 stores 0x02 and then 0x01, overwriting b[1].
            host.SetBuffFromInt(ref b, 0, 0x0102, 2);
            Assert.Equal(0x0102, host.GetIntFromBuff(b, 0, 2));
            // 1..4バイト以外は何もしない
            DownloadUtil.SetBuffFromInt(ref b, 0, -1, 5);
            // A size of 5 neither writes nor reads, so b[0] keeps 2 and the read gives 0.
            Assert.Equal(0, DownloadUtil.GetIntFromBuff(b, 0, 5));
            Assert.Equal(2, b[0]);
        }

        [Fact]
        public void ByteUtilCopiesStringsAndBytes()
        {
            byte[] b = new byte[8];
            string ab = "AB";
            // All 8 bytes are filled with 0xEE so that untouched bytes stand out.
            ByteUtil.SetByteData(ref b, 0, 0xEE, 8);
            // "AB" is copied into the 4-byte area at 1 and zero-filled. The return is the area
            // size, 4, not the text length.
            Assert.Equal(4, ByteUtil.CopyStrToByte(ref ab, ref b, 1, 4));
            Assert.Equal(new byte[] { 0xEE, 0x41, 0x42, 0, 0, 0xEE, 0xEE, 0xEE }, b);
            string text = null;
            // Reading back stops at the first zero byte, which gives "AB" and a length of 2.
            Assert.Equal(2, ByteUtil.CopyByteToStr(ref b, 1, ref text, 6));
            Assert.Equal("AB", text);
            string e = "é";
            // é is C3 A9 in UTF-8 and あ is 82 A0 in Shift-JIS. Each copy returns the number of
            // bytes written.
            Assert.Equal(2, ByteUtil.CopyStrToByteUTF8(ref e, ref b, 0, 8));
            Assert.Equal(new byte[] { 0xC3, 0xA9 }, new[] { b[0], b[1] });
            string a = "あ";
            Assert.Equal(2, ByteUtil.CopyStrToByteSJIS(ref a, ref b, 0, 8));
            Assert.Equal(new byte[] { 0x82, 0xA0 }, new[] { b[0], b[1] });
            byte[] dest = new byte[3];
            Assert.Equal(2, ByteUtil.CopyByteToByte(ref b, 0, ref dest, 1, 2));
            Assert.Equal(new byte[] { 0, 0x82, 0xA0 }, dest);

            // 最大バイト数を超える文字列は領域内で切り詰める(cd形式はnullで終わる)
            string abcd = "ABCD";
            ByteUtil.SetByteData(ref b, 0, 0xEE, 8);
            // "ABCD" does not fit together with its terminator, so three characters and a zero
            // fill the 4 bytes.
            Assert.Equal(4, ByteUtil.CopyStrToByte(ref abcd, ref b, 1, 4));
            Assert.Equal(new byte[] { 0xEE, 0x41, 0x42, 0x43, 0, 0xEE }, b.Take(6));
            string ee = "éé";
            // The UTF-8 copy fills all 3 bytes, cutting the second é after its first byte, and
            // writes no zero. b[3] keeps 0x43 from the previous copy.
            Assert.Equal(3, ByteUtil.CopyStrToByteUTF8(ref ee, ref b, 0, 3));
            Assert.Equal(new byte[] { 0xC3, 0xA9, 0xC3, 0x43 }, b.Take(4));
        }
    }
}
