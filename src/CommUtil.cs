/*
 * Gives one interface to a link that is either an RS-232C SerialPort or an IPv4 TCP socket;
 * portParam.portType picks which, and every method switches on it. PortOpen closes any earlier
 * link, stores the new PortParam, lets PortInit apply the settings or create the socket, then
 * opens and sets opend; PortClose acts only while opend is true. After opening, SendData pushes
 * bytes in chunks of up to 1024 with a no-progress timeout, Select checks for readable data,
 * RecvData reads a byte or a block, and RecvBuffClear drops pending input. In LAN mode the socket
 * exists only after PortInit, so PortOpen must come before these.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.IO.Ports;
using System.Threading;

namespace FenlaVex
{
    public class CommUtil
    {
        /// <summary>
        /// In milliseconds; the SendData overload without a timeout passes it on, where it bounds
        /// how long no chunk may go out.
        /// </summary>
        public const int DEFAULT_SEND_TIMEOUT = 3000;

        public enum ErrorCode
        {
            EC_NONE = 0,
            EC_ERROR = -1,
            EC_TIMEOUT = -2,
            EC_STIMEOUT = -3,
            EC_RTIMEOUT = -4,
            EC_CANCEL = -5,
            EC_OVERFLOW = -6,
            EC_ABORT = -7,
            EC_INVALIDMODE = -8
        };

        public struct SerialParam
        {
            public string portName;	/* port物理名称 */
            public int baudRate;		/* ボーレート */
            public int dataBits;	/* データビット数 */
            public Parity parity;	/* パリティ */
            public StopBits stopBits;		/* ストップビット数 */
            public Handshake handshake;	/* フロー制御 */

            public int recvTimeout;	/* 受信タイムアウト時間 */
            public int sendTimeout;	/* 送信タイムアウト時間 */
        }

        public struct LanParam
        {
            /* DL-Host側パラメータ */
            public string hostIP;		/* IPアドレス */
            /// <summary>
            /// Combined with hostIP, which PortInit reads with IPAddress.Parse, so hostIP must hold
            /// a numeric address and not a host name.
            /// </summary>
            public int dlPort;				/* ポート番号 */

            /// <summary>
            /// Handed to Socket.Poll while connecting, so it counts microseconds, not milliseconds.
            /// </summary>
            public int ConnectTimeout;	/* 接続タイムアウト時間 */
            /* タイムアウト時間 */
            public int recvTimeout;		/* 受信タイムアウト時間 */
            public int sendTimeout;		/* 送信タイムアウト時間 */
        }

        public enum PortType
        {
            PT_SERIAL = 0,	/* RS232C接続タイプ */
            PT_LAN = 1      /* LAN接続タイプ */
        };


        public struct PortParam
        {
            /// <summary>
            /// Set only after an open succeeds and cleared by PortClose; it alone decides whether
            /// PortClose releases anything, and PortOpen ignores the value passed in.
            /// </summary>
            public bool opend;
            public PortType portType;		/* 通信タイプ */
            public SerialParam serialParam;	/* RS232C接続時のポートパラメータ */
            public LanParam lanParam;		/* LAN接続時のポートパラメータ */
        };

        /// <summary>
        /// Between serial sessions this is a fresh, unopened SerialPort, because PortClose disposes
        /// the old one and creates a new one.
        /// </summary>
        protected SerialPort comPort;
        private IPAddress dlHostIP;
        private IPEndPoint dlHostIPEndPoint;
        /// <summary>
        /// Null until the first LAN PortInit, which creates a new socket on each call.
        /// </summary>
        protected Socket dlSock;
        protected PortParam portParam;

        /// <summary>
        /// Starts as serial with empty settings and opens nothing; the SerialPort exists but has no
        /// port name until PortInit.
        /// </summary>
        public CommUtil()
        {
            comPort = new SerialPort();
            dlHostIP = null;
            dlHostIPEndPoint = null;
            dlSock = null;

            portParam.opend = false;

            portParam.portType = PortType.PT_SERIAL;

            portParam.serialParam.portName = "";
            portParam.serialParam.baudRate = 0;
            portParam.serialParam.dataBits = 0;
            portParam.serialParam.parity = Parity.None;
            portParam.serialParam.stopBits = StopBits.One;
            portParam.serialParam.handshake = Handshake.None;
            portParam.serialParam.recvTimeout = 0;
            portParam.serialParam.sendTimeout = 0;

            portParam.lanParam.hostIP = "";
            portParam.lanParam.dlPort = 0;
            portParam.lanParam.ConnectTimeout = 0;
            portParam.lanParam.recvTimeout = 0;
            portParam.lanParam.sendTimeout = 0;
        }

        /// <summary>
        /// Returns true on success and false on any exception, never throwing. For a port type
        /// other than serial or LAN it returns true with nothing opened.
        /// </summary>
        public bool PortOpen(PortParam port_prm)
        {
            try
            {
                // Runs first, while portParam still describes the old link, because PortClose
                // works out what to close from portParam.
                PortClose();

                portParam = port_prm;
                portParam.opend = false;
                // Its result is not checked; for LAN its new socket is the one connected below,
                // and any failure in the steps below ends in the catch and false.
                PortInit();

                switch (portParam.portType)
                {
                    case PortType.PT_SERIAL:
                        comPort.Open();
                        // DTR and RTS are raised after Open, once the port is actually open.
                        comPort.DtrEnable = true;
                        comPort.RtsEnable = true;
                        portParam.opend = true;
                        break;

                    case PortType.PT_LAN:
                        // Non-blocking so that Connect returns at once and the wait can be bounded
                        // by ConnectTimeout through Poll.
                        dlSock.Blocking = false;
                        try
                        {
                            dlSock.Connect(dlHostIPEndPoint);
                        }
                        catch (SocketException ex)
                        {
                            // WouldBlock is the normal reply to a non-blocking connect still in
                            // progress; any other error is rethrown.
                            if (ex.ErrorCode != (int)SocketError.WouldBlock)
                            {
                                throw;
                            }

                            // The socket turns writable once the connect completes; if it does not
                            // within the timeout, TimedOut is raised and caught below.
                            if (!dlSock.Poll(portParam.lanParam.ConnectTimeout, SelectMode.SelectWrite))
                            {
                                throw new SocketException((int)SocketError.TimedOut);
                            }
                            // Where a failed connect also makes the socket writable (Mono), the
                            // socket's own error tells the failure apart.
                            int connectError = (int)dlSock.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
                            if (0 != connectError)
                            {
                                throw new SocketException(connectError);
                            }
                        }
                        // Switched back to blocking so that Send and Receive in the other methods
                        // wait for data instead of failing with WouldBlock.
                        dlSock.Blocking = true;
                        portParam.opend = true;
                        break;

                    default:
                        break;
                }

                return true;
            }
            catch
            {
                // 接続できなかったソケットは閉じる(opendが立たないのでPortCloseでは閉じない)
                if (PortType.PT_LAN == portParam.portType && null != dlSock)
                {
                    dlSock.Close();
                }
                return false;
            }
        }

        /// <summary>
        /// Applies settings and opens nothing. Each LAN call builds a new IPv4 TCP socket with
        /// 131072-byte send and receive buffers, so it has to run before the connect.
        /// </summary>
        public bool PortInit()
        {
            try
            {
                switch (portParam.portType)
                {
                    case PortType.PT_SERIAL:
                        comPort.PortName = portParam.serialParam.portName;
                        comPort.BaudRate = portParam.serialParam.baudRate;
                        comPort.DataBits = portParam.serialParam.dataBits;
                        comPort.Parity = portParam.serialParam.parity;
                        comPort.StopBits = portParam.serialParam.stopBits;
                        comPort.Handshake = portParam.serialParam.handshake;

                        // SerialPort counts these in milliseconds; Read, ReadByte and Write wait
                        // up to them.
                        comPort.ReadTimeout = portParam.serialParam.recvTimeout;
                        comPort.WriteTimeout = portParam.serialParam.sendTimeout;
                        break;

                    case PortType.PT_LAN:
                        dlHostIP = IPAddress.Parse(portParam.lanParam.hostIP);
                        dlHostIPEndPoint = new IPEndPoint(dlHostIP, portParam.lanParam.dlPort);

                        dlSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                        dlSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 131072);
                        dlSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 131072);

                        break;

                    default:
                        break;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true when nothing is open as well, and false only if closing throws.
        /// </summary>
        public bool PortClose()
        {
            try
            {

                if (true == portParam.opend)
                {
                    switch (portParam.portType)
                    {
                        case PortType.PT_SERIAL:
                            comPort.Close();
                            // The SerialPort is disposed here and a new one is made so that a
                            // later serial open works.
                            comPort.Dispose();
                            comPort = new SerialPort();
                            portParam.opend = false;
                            break;

                        case PortType.PT_LAN:
                            // Every LAN close blocks the calling thread for 1.5 s before the
                            // socket is shut down.
                            Thread.Sleep(1500);
                            try
                            {
                                dlSock.Shutdown(SocketShutdown.Both);
                            }
                            finally
                            {
                                // 相手から切断されていてShutdownが失敗しても閉じる
                                dlSock.Close();
                                portParam.opend = false;
                            }
                            break;

                        default:
                            break;

                    }
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads and drops whatever is pending, 256 bytes at a time. In LAN mode each poll waits up
        /// to 100000 µs (0.1 s), so this returns only after 0.1 s with nothing arriving, or once the
        /// peer has closed.
        /// </summary>
        public bool RecvBuffClear()
        {
            try
            {
                byte[] buff = new byte[256];
                switch (portParam.portType)
                {
                    case PortType.PT_SERIAL:
                        // Stops as soon as the input buffer reads empty, so bytes arriving after
                        // that stay for the next read.
                        while (0 != comPort.BytesToRead)
                        {
                            comPort.Read(buff, 0, buff.Length);
                        }
                        break;

                    case PortType.PT_LAN:
                        while (dlSock.Poll(100000, SelectMode.SelectRead))
                        {
                            // 0 means the peer closed; nothing more will arrive
                            if (0 == dlSock.Receive(buff))
                            {
                                break;
                            }
                        }
                        break;

                    default:
                        break;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// Makes one send attempt and returns the number of bytes sent; timeout is in microseconds
        /// and only the LAN poll uses it. If a serial port still has output queued, the method
        /// pauses 100 ms and returns 0, leaving the retry to the caller. Exceptions are not caught
        /// here, including TimedOut when the socket stays unwritable.
        /// </summary>
        public int SendData(byte[] byteArray, int offset, int send_len, int timeout)
        {
            int send_size = 0;
            switch (portParam.portType)
            {
                case PortType.PT_SERIAL:
                    if (0 != comPort.BytesToWrite)
                    {
						Thread.Sleep(100);
                    }
                    else
                    {
                        comPort.Write(byteArray, offset, send_len);
                        send_size = send_len;
                    }
                    break;

                case PortType.PT_LAN:
                    if (dlSock.Poll(timeout, SelectMode.SelectWrite))
                    {
                        // Send may accept fewer than send_len bytes; the count it returns tells
                        // the caller where to resume.
                        send_size = dlSock.Send(byteArray, offset, send_len, SocketFlags.None);
                    }
                    else
                    {
                        throw new SocketException((int)SocketError.TimedOut);
                    }
                    break;
            }
            return send_size;
        }

        /// <summary>
        /// Same as the next overload with DEFAULT_SEND_TIMEOUT, 3000 ms.
        /// </summary>
        public bool SendData(byte[] byteArray, int offset, int p_size, ref bool cancelFlag)
        {
            return SendData(byteArray, offset, p_size, ref cancelFlag, DEFAULT_SEND_TIMEOUT);
        }

        /// <summary>
        /// Sends p_size bytes starting at offset in chunks of at most 1024, returning true once all
        /// are out and false on timeout, cancel or any exception. For example, 2500 bytes go out as
        /// 1024, 1024 and 452. The timeout in milliseconds limits the time without progress, not
        /// the whole send.
        /// </summary>
        public bool SendData(byte[] byteArray, int offset, int p_size, ref bool cancelFlag, int timeout)
        {
            int sum_send = 0;
            int send_one = 0;
            int nt_Start;

            try
            {
                nt_Start = Environment.TickCount;
                if (nt_Start + timeout > int.MaxValue)
                {
                    nt_Start = int.MaxValue;
                }
                while (sum_send < p_size)
                {
                    //送信ﾀｲﾑｱｳﾄﾁｪｯｸ
                    if ((Environment.TickCount - nt_Start > timeout) ||
                        (Environment.TickCount > timeout && nt_Start == int.MaxValue))
                    {
                        // Reached once timeout ms have passed since the last chunk went out, or
                        // since the start if none has; a serial port that keeps returning 0 ends
                        // up here.
                        return false;
                    }

                    //ｷｬﾝｾﾙﾁｪｯｸ
                    if ((true == cancelFlag) && (0 == sum_send))
                    {
                        // Cancel is honoured only before the first byte is sent; once part of the
                        // data is out, the flag is ignored and the rest is still sent.
                        return false;
                    }

                    // The one-chunk send takes microseconds for the socket poll, so the
                    // millisecond timeout is converted.
                    send_one = SendData(byteArray, offset + sum_send, Math.Min(p_size - sum_send, 1024), timeout * 1000);
                    if (0 < send_one)
                    {
                        sum_send += send_one;
                        // Each chunk that goes out restarts the timeout clock.
                        nt_Start = Environment.TickCount;
                        if (nt_Start + timeout > int.MaxValue)
                        {
                            nt_Start = int.MaxValue;
                        }
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// For serial, reports whether bytes are already waiting. For LAN it polls for 10 µs, and
        /// Poll also reports true once the peer has closed, in which case a following RecvData gets
        /// nothing.
        /// </summary>
        public bool Select()
        {
            bool rc = false;
            switch (portParam.portType)
            {
                case PortType.PT_SERIAL:
                    if (0 < comPort.BytesToRead)
                    {
                        rc = true;
                    }

                    break;

                case PortType.PT_LAN:
                    if (dlSock.Poll(10, SelectMode.SelectRead))
                    {
                        rc = true;
                    }

                    break;

                default:
                    break;
            }
            return rc;
        }

        /// <summary>
        /// Returns one byte as 0 to 255, or -1 when a LAN Receive returns 0 because the peer
        /// closed. Both paths block: the serial read up to ReadTimeout, the blocking socket until
        /// data arrives or the connection closes; exceptions reach the caller.
        /// </summary>
        public int RecvData()
        {
            int recv = -1;
            byte[] recv_1 = new byte[1];
            switch (portParam.portType)
            {
                case PortType.PT_SERIAL:
                    recv = comPort.ReadByte();
                    break;

                case PortType.PT_LAN:
                    if (0 < dlSock.Receive(recv_1))
                    {
                        recv = recv_1[0];
                    }
                    break;

                default:
                    break;
            }
            return recv;
        }

        /// <summary>
        /// Reads up to len bytes into buff at off and returns how many arrived, which can be fewer
        /// than len; for LAN, 0 means the peer closed. Exceptions are not caught.
        /// </summary>
        public int RecvData(ref byte[] buff, int off, int len)
        {
            int size = 0;
            switch (portParam.portType)
            {
                case PortType.PT_SERIAL:
                    size = comPort.Read(buff, off, len);
                    break;

                case PortType.PT_LAN:
                    size = dlSock.Receive(buff, off, len, SocketFlags.None);
                    break;

                default:
                    break;
            }
            return size;
        }

        protected uint GetNowTime()
        {
            // Masking the sign bit keeps the value between 0 and 0x7FFFFFFF, so when TickCount
            // passes int.MaxValue the result drops back to 0 instead of going negative; ElapseTime
            // relies on that range.
            return (uint)(Environment.TickCount & 0x7FFFFFFF);
        }

        /// <summary>
        /// Milliseconds since stime, allowing one wrap of the 31-bit counter. With stime =
        /// 0x7FFFFFF0 and now = 0x10, the result is 0x10 + 0x10 = 32.
        /// </summary>
        protected uint ElapseTime(uint stime)
        {
            uint etime = 0;

            uint nt = GetNowTime();
            if (stime <= nt)
            {
                etime = nt - stime;
            }
            else
            {
                // The counter wrapped once: the time left up to 0x7FFFFFFF, plus one step to reach
                // 0, plus nt. More than one wrap between the two readings cannot be told apart.
                etime = nt + (0x7FFFFFFF - stime) + 1;
            }
            return etime;

        }
    }
}
