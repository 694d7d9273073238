/*
 * Moves bytes between this program and a device over either a serial port or a TCP socket, picking
 * the link on each call from PortParam.portType, and parses the framed replies that come back.
 * PortOpen calls PortInit to set up the shared static comPort or dlSock, and the send, receive and
 * clear methods then use whichever link the caller names. PortClose tears the link down. The
 * receive overloads read byte by byte until they see the start bytes 0x80 0x81. They then take a
 * little-endian 16-bit length from offsets 2..3 and stop once the header, the counted bytes and a
 * 4-byte CRC have arrived, after which ReceiveDataCheck validates the frame. Errors are shared
 * through the static socketErrorCode and comPortErr fields, and because every link object is
 * static, only one connection can be in use at a time.
 */
using System;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Diagnostics;


namespace FenlaVex
{
    public class DownloadUtil
    {
        /// <summary>
        /// The one serial port every serial call shares; PortInit configures it, and PortClose
        /// disposes it and puts a fresh, unconfigured instance in its place.
        /// </summary>
        private static SerialPort comPort = new SerialPort();
        /// <summary>
        /// Endpoint and socket for the LAN link, built by PortInit; the LAN branches use dlSock
        /// without a null check, so PortInit (normally through PortOpen) has to run first.
        /// </summary>
        private static IPAddress dlHostIP = null;
        private static IPEndPoint dlHostIPEndPoint = null;
        private static Socket dlSock = null;
        /// <summary>
        /// Last socket error code, written by the catch blocks; PortOpen, PortInit, PortClose,
        /// RecvBuffClear, SendData and the headSize RecvData overload reset it to 0 on entry, so it
        /// is only meaningful right after one of them fails.
        /// </summary>
        public static int socketErrorCode = 0;
        /// <summary>
        /// Results of the framed receive overloads: zero is success and negatives are failures;
        /// only the headSize overload returns EC_OVERFLOW, and only the seven-argument and
        /// five-argument overloads return EC_CANCEL.
        /// </summary>
        public enum ErrorCode
        {
            EC_NONE = 0,
            EC_ERROR = -1,
            EC_TIMEOUT = -2,
            EC_CANCEL = -3,
            EC_OVERFLOW = -4
        }
        /// <summary>
        /// portType is an int compared against the cast PortType values, and only the sub-struct
        /// matching it is read; any other value falls into the empty default branches, where
        /// PortOpen and PortInit return true and SendData counts the bytes as sent without touching
        /// a link.
        /// </summary>
        public struct PortParam
        {
            public int portType;
            public SerialParam serialParam;
            public LanParam lanParam;
        }
        public enum PortType
        {
            PT_SERIAL = 0,
            PT_LAN = 1
        }
        /// <summary>
        /// Field by field this goes into the matching SerialPort property in PortInit; recvTimeout
        /// and sendTimeout become ReadTimeout and WriteTimeout in milliseconds, which bound the
        /// blocking ReadByte, Read and Write calls.
        /// </summary>
        public struct SerialParam
        {
            public string portName;
            public int baudRate;
            public int dataBits;
            public Parity parity;
            public StopBits stopBits;
            public Handshake handshake;
            public int recvTimeout;
            public int sendTimeout;
        }
        /// <summary>
        /// ConnectTimeout is handed to Socket.Poll, which takes microseconds, so 3000000 allows a
        /// connect of up to 3 seconds.
        /// </summary>
        public struct LanParam
        {
            public string hostIP;
            public int dlPort;
            public int ConnectTimeout;
            public int recvTimeout;
            public int sendTimeout;
        }
        /// <summary>
        /// STX opens and ETX closes the text frames that the headSize RecvData overload collects on
        /// serial; STX at offset 0 also selects the serial layout in GetHostCommRespData.
        /// </summary>
        public const int STX = 0x02;
        public const int ETX = 0x03;
        /// <summary>
        /// ReceiveDataCheck returns one of PTYPE_a (every check passed), PTYPE_f (at least one
        /// check failed) or PTYPE_n (the device answered with MESSAGE_NCK).
        /// </summary>
        public const int PTYPE_M = 0x4D; //'M'
        public const int PTYPE_D = 0x44; //'D'
        public const int PTYPE_W = 0x57; //'W'
        public const int PTYPE_I = 0x49; //'I'
        public const int PTYPE_C = 0x43; //'C'
        public const int PTYPE_a = 0x61;
        public const int PTYPE_b = 0x62;
        public const int PTYPE_f = 0x66;
        public const int PTYPE_n = 0x6E;
        public const int PTYPE_m = 0x6D;
        public const int PTYPE_r = 0x72;
        public const int PTYPE_w = 0x77;
        /// <summary>
        /// Values of the message byte at DLP_POS_MSG; of these, ReceiveDataCheck tests only
        /// MESSAGE_NCK.
        /// </summary>
        public const int MESSAGE_REQ = 0x01;
        public const int MESSAGE_INF = 0x02;
        public const int MESSAGE_ACK = 0x11;
        public const int MESSAGE_NCK = 0x12;
        /// <summary>
        /// Values of the mode byte at DLP_POS_MODE, which ReceiveDataCheck requires to equal the
        /// caller's p_mode.
        /// </summary>
        public const int MODE_INFO = 0x21;
        public const int MODE_RSRC = 0x22;
        public const int MODE_TRNS = 0x23;
        public const int MODE_ERASE = 0x24;
        public const int MODE_WRITE = 0x25;
        public const int MODE_TRNS_RUNTIME = 0x26;
        public const int MODE_WRITE_RUNTIME = 0x27;
        public const int MODE_TRNS_ISCPI = 0x28;
        public const int MODE_WRITE_ISCPI = 0x29;
        public const int MODE_TRNS_BACKUP = 0x2A;
        public const int MODE_WRITE_BACKUP = 0x2B;
        /// <summary>
        /// Values of the command byte at DLP_POS_CMD; ReceiveDataCheck rejects a reply carrying
        /// COMMAND_TRNS when the caller passes COMMAND_ABORT.
        /// </summary>
        public const int COMMAND_START = 0x31;
        public const int COMMAND_EXEC = 0x32;
        public const int COMMAND_TRNS = 0x33;
        public const int COMMAND_ABORT = 0x34;
        public const int COMMAND_STOP = 0x35;
        public const int DTYPE_REQ_DEFAULT = 0x50;
        public const int DTYPE_REQ_RESOURCE = 0x51;
        public const int DTYPE_REQ_TRNS_START = 0x52;
        public const int DTYPE_REQ_TRNS_EXEC = 0x53;
        public const int DTYPE_REQ_TRNS_INFO = 0x54;
        public const int DTYPE_REQ_TRNS_ABORT = 0x55;
        public const int DTYPE_REQ_TRNS_STOP = 0x56;
        public const int DTYPE_REQ_RESOURCE_N = 0x57;
        /// <summary>
        /// Reply type codes read from DLP_POS_TYPE; each one selects the expected length field in
        /// ReceiveDataCheck.
        /// </summary>
        public const int DTYPE_RES_DEFAULT = 0x40;
        public const int DTYPE_RES_INFO = 0x41;
        public const int DTYPE_RES_RESOURCE_ALL = 0x42;
        public const int DTYPE_RES_RESOURCE_IND = 0x43;
        public const int DTYPE_RES_TRNS_RES = 0x44;
        public const int DTYPE_RES_TRNS_INFO = 0x45;
        public const int DTYPE_RES_E_R_RES = 0x46;
        public const int DTYPE_RES_ERASE_INFO = 0x47;
        public const int DTYPE_RES_WRITE_INFO = 0x48;
        public const int DTYPE_RES_RESOURCE_IND_N = 0x49;
        public const int DTYPE_RES_TRNS_RUNTIME_INFO = 0x4A;
        public const int DTYPE_COMPRESS = 0x80;
        public const int LENGTH_RSRC_OFSET = 12;        // Offset for Resource Message
        public const int LENGTH_RSRC_SEND = 4088;    // Resource Message(255resources) for Send
        public const int LENGTH_SIZE = 6;    // Transfer Data size
        public const int LENGTH_DATA_HEAD = 6;    // Transfer Data size and Type
        public const int LENGTH_CHECK = 4;    // Transfer CRC32/ChkSUM32
        public const int LENGTH_HEAD = 10;         // Request/Info/Ack/Nack Head
        public const int LENGTH_REQ_DEFAULT = 16;   // Request Default packet length

        // Device requests length
        public const int LENGTH_REQ_HEAD = 12;   // Request Default packet length for receive check
        /// <summary>
        /// These match the 16-bit length field of each reply: LENGTH_INFO 70 is the 6 + 64 that
        /// ReceiveDataCheck expects for DTYPE_RES_INFO. Each _T value is 10 more, the whole frame,
        /// since the 6 bytes before the counted part and the 4 CRC bytes are added. For example,
        /// LENGTH_INFO_T 80 = 6 + 70 + 4, the total the receive loops wait for.
        /// </summary>
        public const int LENGTH_INFO = 70;
        public const int LENGTH_INFO_T = 80;
        public const int LENGTH_RESOURCE_ALL = 10;
        public const int LENGTH_RESOURCE_ALL_T = 20;
        public const int LENGTH_RESOURCE_IND = 18;
        public const int LENGTH_RESOURCE_IND_T = 28;
        /// <summary>
        /// 2410 = 6 + 4 + RESOURCE_IND_NUM (200) × 12, the largest length ReceiveDataCheck accepts
        /// for DTYPE_RES_RESOURCE_IND_N.
        /// </summary>
        public const int LENGTH_RESOURCE_IND_N = 2410;
        public const int LENGTH_RESOURCE_IND_N_T = 2420;
        public const int LENGTH_TRNS_START_N = 2414;
        public const int LENGTH_TRNS_START_N_T = 2424;
        public const int LENGTH_TRNS_START = 14;
        public const int LENGTH_TRNS_START_T = 24;
        public const int LENGTH_TRNS_EXEC = 14;
        public const int LENGTH_TRNS_EXEC_T = 24;
        public const int LENGTH_TRNS_INFO = 18;
        public const int LENGTH_TRNS_INFO_T = 28;
        public const int LENGTH_TRNS_ABORT = 14;
        public const int LENGTH_TRNS_ABORT_T = 24;
        public const int LENGTH_TRNS_STOP = 14;
        public const int LENGTH_TRNS_STOP_T = 24;
        public const int LENGTH_ERASE_START = 10;
        public const int LENGTH_ERASE_START_T = 20;
        public const int LENGTH_ERASE_EXEC = 10;
        public const int LENGTH_ERASE_EXEC_T = 20;
        public const int LENGTH_ERASE_TRNS = 18;
        public const int LENGTH_ERASE_TRNS_T = 28;
        public const int LENGTH_ERASE_ABRT = 10;
        public const int LENGTH_ERASE_ABRT_T = 20;
        public const int LENGTH_ERASE_STOP = 10;
        public const int LENGTH_ERASE_STOP_T = 20;
        public const int LENGTH_WRITE_START = 10;
        public const int LENGTH_WRITE_START_T = 20;
        public const int LENGTH_WRITE_EXEC = 10;
        public const int LENGTH_WRITE_EXEC_T = 20;
        public const int LENGTH_WRITE_TRNS = 18;
        public const int LENGTH_WRITE_TRNS_T = 28;
        public const int LENGTH_WRITE_ABRT = 10;
        public const int LENGTH_WRITE_ABRT_T = 20;
        public const int LENGTH_WRITE_STOP = 10;
        public const int LENGTH_WRITE_STOP_T = 20;
        public const int LENGTH_TRNS_RUNTIME_INFO = 14;
        public const int OFFSET_DATA = 12;
        /// <summary>
        /// Upper bound that ReceiveDataCheck clamps the entry count of a DTYPE_RES_RESOURCE_IND_N
        /// reply to before computing its expected length.
        /// </summary>
        public const int RESOURCE_IND_NUM = 200;
        public const int TRNS_PACK_SIZE = 32 * 1024;//0x8000 
        public const int TRNS_USB_PACK_SIZE = 0xFFC0;
        public const int DEL_RESOURCE_IND_NUM = 10;
        public const int RECEIVE_HEAD = 12;

        /// <summary>
        /// Milliseconds the five-argument RecvData allows, counted from the moment data is first
        /// seen, when it is called with timeout 0.
        /// </summary>
        public const int T_O_NONE_RCV = 4000;

        /// <summary>
        /// Byte offsets inside a download-protocol frame: start code 0..1, length 2..3, 65535 minus
        /// length 4..5, sequence 6..7, then message, mode, command and type bytes at 8..11, and
        /// data from 12; the length counts everything from offset 6 up to the CRC.
        /// </summary>
        public const int DLP_POS_SCODE = 0;
        public const int DLP_POS_SCODE1 = 0;
        public const int DLP_POS_SCODE2 = 1;
        public const int DLP_POS_LEN = 2;
        public const int DLP_POS_LEN_C = 4;
        public const int DLP_POS_SEQ = 6;
        public const int DLP_POS_MSG = 8;
        public const int DLP_POS_MODE = 9;
        public const int DLP_POS_CMD = 10;
        public const int DLP_POS_TYPE = 11;
        public const int DLP_POS_DATA = 12;
        /// <summary>
        /// The same two bytes 0x80 0x81 read two ways: isDownloadProtocol reads them big-endian and
        /// gets DLP_SCODE, while ReceiveDataCheck reads them little-endian through GetIntFromBuff
        /// and gets DLP_SCODEI.
        /// </summary>
        public const int DLP_SCODE = 0x8081;
        public const int DLP_SCODEI = 0x8180;
        public const int DLP_SCODE1 = 0x80;
        public const int DLP_SCODE2 = 0x81;
        public const int DLP_LEN_SCODE = 2;
        public const int DLP_LEN_HEAD_SIZE = 6;
        public const int DLP_LEN_CRC = 4;
        public const int DLP_IDX_SCODE1 = 0;
        public const int DLP_IDX_SCODE2 = 1;
        public const int DLP_IDX_MSGLEN1 = 2;
        public const int DLP_IDX_MSGLEN2 = 3;

        /// <summary>
        /// Set by the serial ErrorReceived event on the port's event thread; the receive loops test
        /// it for RXParity and reset it to 0 when they do.
        /// </summary>
        private static SerialError comPortErr = 0;

        /// <summary>
        /// Resets both error fields, runs PortInit, then opens the chosen link; returns false on
        /// any exception, and a SocketException also leaves its code in socketErrorCode.
        /// </summary>
        public static bool PortOpen(PortParam portParam)
        {
            try
            {
                socketErrorCode = 0;
                comPortErr = 0;
                DownloadUtil.PortInit(portParam);

                switch (portParam.portType)
                {
                    case (int)DownloadUtil.PortType.PT_SERIAL:
                        {
                            DownloadUtil.comPort.Open();

                            DownloadUtil.comPort.DtrEnable = true;  // リセット解除
                            DownloadUtil.comPort.RtsEnable = true;  // BOOT解除
                        }
                        break;
                    case (int)DownloadUtil.PortType.PT_LAN:
                        {
                            // Non-blocking mode makes Connect return at once, so the wait can be
                            // limited by ConnectTimeout through Poll instead of by the system's
                            // own connect timeout.
                            DownloadUtil.dlSock.Blocking = false;
                            try
                            {
                                DownloadUtil.dlSock.Connect(DownloadUtil.dlHostIPEndPoint);
                            }
                            catch (SocketException e)
                            {
                                // WouldBlock is the normal result of a non-blocking connect still
                                // in progress; any other code is a real failure.
                                if (e.ErrorCode != (int)SocketError.WouldBlock)
                                {
                                    throw;
                                }

                                // Writability within ConnectTimeout microseconds means the connect
                                // finished; if it is not writable in that time, a TimedOut
                                // SocketException is raised so that socketErrorCode reports it.
                                if (DownloadUtil.dlSock.Poll(portParam.lanParam.ConnectTimeout, SelectMode.SelectWrite) == false)
                                {
                                    throw new SocketException((int)SocketError.TimedOut);
                                }
                                // Where a failed connect also makes the socket writable (Mono),
                                // the socket's own error tells the failure apart.
                                int connectError = (int)DownloadUtil.dlSock.GetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Error);
                                if (0 != connectError)
                                {
                                    throw new SocketException(connectError);
                                }
                            }

                            // Blocking mode is restored so that the later Send, Receive and Poll
                            // calls behave as blocking socket calls.
                            DownloadUtil.dlSock.Blocking = true;
                        }
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (SocketException sockEx)
            {
                Trace.Write(sockEx.Message + sockEx.StackTrace);
                DownloadUtil.socketErrorCode = sockEx.ErrorCode;
                return false;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Copies the settings onto the shared link object without opening it; returns false on
        /// exception, storing socket error codes but tracing only non-socket exceptions.
        /// </summary>
        public static bool PortInit(PortParam portParam)
        {
            try
            {
                socketErrorCode = 0;
                comPortErr = 0;
                switch (portParam.portType)
                {
                    case (int)DownloadUtil.PortType.PT_SERIAL:
                        {
                            DownloadUtil.comPort.PortName = portParam.serialParam.portName;       // Port Name
                            DownloadUtil.comPort.BaudRate = portParam.serialParam.baudRate;       // BaudRate
                            DownloadUtil.comPort.DataBits = portParam.serialParam.dataBits;       // DataBits
                            DownloadUtil.comPort.Parity = portParam.serialParam.parity;                 // Parity
                            DownloadUtil.comPort.StopBits = portParam.serialParam.stopBits;               // StopBits
                            DownloadUtil.comPort.Handshake = portParam.serialParam.handshake;              // Handshake

                            DownloadUtil.comPort.ReadTimeout = portParam.serialParam.recvTimeout;     // Recv Timeout
                            DownloadUtil.comPort.WriteTimeout = portParam.serialParam.sendTimeout;    // Send Timeout

                            // Each call adds another subscription to the current comPort; the
                            // handler only stores the latest error type, so repeats just store the
                            // same value, and PortClose's replacement port starts with none.
                            DownloadUtil.comPort.ErrorReceived += new SerialErrorReceivedEventHandler(comPort_ErrorReceived);
                        }
                        break;
                    case (int)DownloadUtil.PortType.PT_LAN:
                        {
                            // IPAddress.Parse throws FormatException on a bad address string,
                            // which lands in the general catch and makes PortInit return false.
                            dlHostIP = IPAddress.Parse(portParam.lanParam.hostIP);
                            dlHostIPEndPoint = new IPEndPoint(dlHostIP, portParam.lanParam.dlPort);
                            dlSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            // 0x2000 × 16 is 131072 bytes for both the send and the receive
                            // buffer.
                            dlSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.SendBuffer, 0x2000 * 16);//0x20000
                            dlSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReceiveBuffer, 0x2000 * 16);
                        }
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (SocketException sockEx)
            {
                socketErrorCode = sockEx.ErrorCode;
                return false;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Keeps only the most recent error type; an earlier event not yet consumed by a receive
        /// loop is overwritten.
        /// </summary>
        private static void comPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
        {
            comPortErr = e.EventType;
        }

        // Close port
        public static bool PortClose(PortParam portParam)
        {
            try
            {
                socketErrorCode = 0;
                comPortErr = 0;

                switch (portParam.portType)
                {
                    case (int)DownloadUtil.PortType.PT_SERIAL:
                        {
                            // comPort is static; after Dispose a new one is made so that a later
                            // Open works.
                            DownloadUtil.comPort.Close();

                            // for leak
                            DownloadUtil.comPort.Dispose();
                            // The new instance carries none of the earlier settings, so PortOpen
                            // must run again before the next serial transfer.
                            DownloadUtil.comPort = new SerialPort();
                        }
                        break;
                    case (int)DownloadUtil.PortType.PT_LAN:
                        {
                            // Every LAN close waits 1.5 seconds before Shutdown.
                            Thread.Sleep(1500);
                            try
                            {
                                DownloadUtil.dlSock.Shutdown(SocketShutdown.Both);
                            }
                            finally
                            {
                                // 接続できなかったり切断されていてShutdownが失敗しても閉じる
                                DownloadUtil.dlSock.Close();
                            }
                        }
                        break;
                    default:
                        break;
                }

                return true;
            }
            catch (SocketException sockEx)
            {
                DownloadUtil.socketErrorCode = sockEx.ErrorCode;
                return false;
            }
            catch (ObjectDisposedException ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                return true;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Throws away whatever input is already pending. The serial branch reads 256 bytes at a
        /// time until BytesToRead is 0. The LAN branch keeps receiving while Poll sees data within
        /// 1000 microseconds (1 ms), and stops early when Receive returns 0 because the peer
        /// closed.
        /// </summary>
        public static bool RecvBuffClear(PortParam portParam)
        {
            try
            {
                socketErrorCode = 0;
                comPortErr = 0;

                byte[] readByte = new byte[256];
                switch (portParam.portType)
                {
                    case (int)DownloadUtil.PortType.PT_SERIAL:
                        {
                            while (DownloadUtil.comPort.BytesToRead != 0)
                            {
                                DownloadUtil.comPort.Read(readByte, 0, readByte.Length);
                            }
                        }
                        break;
                    case (int)DownloadUtil.PortType.PT_LAN:
                        {
                            while (DownloadUtil.dlSock.Poll(1000, System.Net.Sockets.SelectMode.SelectRead))
                            {
                                if (DownloadUtil.dlSock.Receive(readByte) == 0)
                                {
                                    break;
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
                return true;
            }
            catch (SocketException sockEx)
            {
                DownloadUtil.socketErrorCode = sockEx.ErrorCode;
                return false;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                return false;
            }
        }

        // Send data to COM port, byteArray[] whole buffer send
        public static bool SendData(PortParam portParam, byte[] byteArray, int offset, int p_size, ref bool cancelFlag, ref bool cancelTrns)
        {
            // Uses a 3000 ms limit for the wait between chunks.
            return SendData(portParam, byteArray, offset, p_size, ref cancelFlag, ref cancelTrns, 3000);
        }

        // Send data to COM port, byteArray[] whole buffer send
        public static bool SendData(PortParam portParam, byte[] byteArray, int offset, int p_size, ref bool cancelFlag, ref bool cancelTrns, int timeout)
        {
            int totalSend = 0;
            int send = 0;
            try
            {
                socketErrorCode = 0;
                comPortErr = 0;
                int tickTime = Environment.TickCount;
                if (tickTime + timeout > int.MaxValue)
                {
                    tickTime = int.MaxValue;
                }

                while (totalSend < p_size)
                {
                    // Fails once more than timeout milliseconds pass since the start or since the
                    // last chunk went out.
                    if ((Environment.TickCount - tickTime) > timeout
                        || ((Environment.TickCount > timeout) && (tickTime == int.MaxValue)))
                    {
                        return false;
                    }

                    // Check Cancel or not
                    if (cancelFlag == true && cancelTrns == false && totalSend == 0)
                    {
                        //Cancel
                        return false;
                    }

                    // Chunk size example: p_size 2500 goes out as 1024, 1024 and 452.
                    send = Math.Min(p_size - totalSend, 1024);
                    switch (portParam.portType)
                    {
                        case (int)DownloadUtil.PortType.PT_SERIAL:
                            {
                                // Waits in 100 ms steps until the driver's output buffer is empty
                                // before writing the next chunk; these waits count toward the
                                // timeout, because tickTime is only refreshed after a chunk is
                                // written.
                                if (DownloadUtil.comPort.BytesToWrite != 0)
                                {
                                    Thread.Sleep(100);
                                    continue;
                                }

                                DownloadUtil.comPort.Write(byteArray, offset + totalSend, send); // Send data
                            }
                            break;
                        case (int)DownloadUtil.PortType.PT_LAN:
                            {
                                // Poll takes microseconds, so the millisecond timeout is converted.
                                // Send may return fewer bytes than asked for; the loop then resends
                                // the remainder.
                                if (DownloadUtil.dlSock.Poll(timeout * 1000, SelectMode.SelectWrite))
                                {
                                    send = DownloadUtil.dlSock.Send(byteArray, offset + totalSend, send,
                                                        System.Net.Sockets.SocketFlags.None);
                                }
                                else
                                {
                                    // The connection timeout is stored in socketErrorCode by the
                                    // catch below.
                                    throw new System.Net.Sockets.SocketException((int)SocketError.TimedOut);
                                }
                            }
                            break;
                        default:
                            break;
                    }

                    totalSend += send;
                    // Restarting the clock after each chunk makes timeout limit the stall between
                    // chunks rather than the whole transfer.
                    tickTime = Environment.TickCount;
                    if (tickTime + timeout > int.MaxValue)
                    {
                        tickTime = int.MaxValue;
                    }
                }

                return true;
            }
            catch (SocketException sockEx)
            {
                DownloadUtil.socketErrorCode = sockEx.ErrorCode;
                return false;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Non-blocking check for readable input: BytesToRead on serial, and a 10-microsecond Poll
        /// on LAN. Poll for reading is also true when the peer has closed, and the following
        /// single-byte RecvData then returns -1.
        /// </summary>
        public static bool Select(PortParam portParam)
        {

            bool ret = false;
            switch (portParam.portType)
            {
                case (int)DownloadUtil.PortType.PT_SERIAL:
                    {
                        if (0 < DownloadUtil.comPort.BytesToRead)
                        {
                            ret = true;
                        }
                    }
                    break;
                case (int)DownloadUtil.PortType.PT_LAN:
                    {
                        if (DownloadUtil.dlSock.Poll(10, System.Net.Sockets.SelectMode.SelectRead))
                        {
                            ret = true;
                        }
                    }
                    break;
                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Reads one byte and returns it as 0..255, or -1 when none could be read. Serial ReadByte
        /// blocks up to ReadTimeout and throws TimeoutException if nothing arrives, while the LAN
        /// Receive blocks until a byte arrives or the peer closes (a return of 0). An unknown port
        /// type also gives -1.
        /// </summary>
        public static int RecvData(PortParam portParam)
        {
            int ret = -1;
            byte[] readByte = new byte[1];

            switch (portParam.portType)
            {
                case (int)DownloadUtil.PortType.PT_SERIAL:
                    {
                        ret = DownloadUtil.comPort.ReadByte();
                    }
                    break;
                case (int)DownloadUtil.PortType.PT_LAN:
                    {
                        if (0 < DownloadUtil.dlSock.Receive(readByte))
                        {
                            ret = readByte[0];
                        }
                    }
                    break;
                default:
                    break;
            }

            return ret;
        }

        /// <summary>
        /// Thin pass-through that returns how many bytes landed in buff[off..]; it has no try
        /// block, so timeouts and socket errors reach the caller as exceptions, and an unknown port
        /// type returns 0.
        /// </summary>
        public static int RecvData(PortParam portParam, ref byte[] buff, int off, int len)
        {
            int ret = 0;

            switch (portParam.portType)
            {
                case (int)DownloadUtil.PortType.PT_SERIAL:
                    {
                        ret = comPort.Read(buff, off, len);
                    }
                    break;
                case (int)DownloadUtil.PortType.PT_LAN:
                    {
                        ret = DownloadUtil.dlSock.Receive(buff, off, len, System.Net.Sockets.SocketFlags.None);
                    }
                    break;
                default:
                    break;
            }

            return ret;
        }

        // Receive Answer data from COM port, byteArray[] whole buffer receive
        public static ErrorCode RecvData(PortParam portParam, ref byte[] byteArray, int offset, int p_size, int timeout, ref bool cancelFlag, ref bool cancelTrns)
        {
            int recvByteArrayIndex = 0;
            int bulkinSize = -1;
            bool recvStart = false;
            int recvByte = 0;
            ErrorCode ret = ErrorCode.EC_NONE;
            try
            {
                // At least 10 bytes are needed because the start code and length are read from
                // fixed offsets 0..5 while the frame header is being assembled.
                if (byteArray.Length < 10)
                {
                    Array.Resize(ref byteArray, 10);
                }

                int rcvTime = Environment.TickCount;
                bool flg = false;

                // Wait for answer until timeout reached
                while (flg == false)
                {
                    if (timeout < CommonUtilBase.CalcElapseTime(rcvTime))
                    {
                        //Timeout
                        ret = ErrorCode.EC_TIMEOUT;
                        break;
                    }

                    // Check Cancel or not
                    if (cancelFlag == true && cancelTrns == false)
                    {
                        //Cancel
                        ret = ErrorCode.EC_CANCEL;
                        break;
                    }

                    if (!DownloadUtil.Select(portParam))
                    {
                        Thread.Sleep(100);
                        continue;
                    }

                    while (DownloadUtil.Select(portParam))
                    {
                        int recv = DownloadUtil.RecvData(portParam);
                        // Parity is checked after each byte read; the error is cleared so that the
                        // next receive starts clean.
                        if (comPortErr == SerialError.RXParity)
                        {
                            ret = DownloadUtil.ErrorCode.EC_ERROR;
                            comPortErr = 0;
                            break;
                        }
                        else if (recv < 0)
                        {
                            ret = DownloadUtil.ErrorCode.EC_ERROR;
                            break;
                        }

                        if (!recvStart)
                        {
                            if (byteArray.Length > recvByteArrayIndex)
                                byteArray[recvByteArrayIndex++] = (byte)recv;

                            recvByte++;

                            // Resync example: with input 0x12 0x80 0x81, the pair 0x12 0x80 fails,
                            // so the buffer restarts as [0x80]; the next byte makes 0x80 0x81 and
                            // framing starts.
                            if (2 <= recvByteArrayIndex)
                            {
                                if (DownloadUtil.isDownloadProtocol(byteArray))
                                {
                                    recvStart = true;
                                }
                                else
                                {
                                    recvByteArrayIndex = 0;
                                    byteArray[recvByteArrayIndex++] = (byte)recv;
                                    recvByte = 1;
                                }
                            }
                        }
                        else
                        {
                            if (byteArray.Length > recvByteArrayIndex)
                                byteArray[recvByteArrayIndex++] = (byte)recv;

                            recvByte++;

                            if (bulkinSize < 0)
                            {
                                // The length is read once six bytes are stored, least significant
                                // byte first; bytes 0x0E 0x00 give 14, and the frame completes
                                // when 6 + 14 + 4 = 24 bytes have been counted.
                                if (DLP_POS_LEN_C + 2 <= recvByteArrayIndex)
                                    bulkinSize = byteArray[DLP_POS_LEN] + (byteArray[DLP_POS_LEN + 1] << 8);
                            }
                            else
                            {
                                if (DLP_POS_LEN_C + 2 + bulkinSize + DLP_LEN_CRC <= recvByte)
                                {
                                    flg = true;
                                    ret = ErrorCode.EC_NONE;
                                    break;
                                }
                            }
                        }
                    }

                    // Leaves the outer loop only on error; when the ready bytes run out before the
                    // frame completes, ret is still EC_NONE and the outer loop waits for more.
                    if (ret != ErrorCode.EC_NONE)
                    {
                        break;
                    }
                }
            }
            catch (Exception e)
            {
                Trace.Write(e.Message + e.StackTrace);
                ret = ErrorCode.EC_ERROR;
            }

            return ret;
        }

        /// <summary>
        /// Reads one byte per pass, checking cancel, timeout and parity before each byte. With a
        /// positive timeout, it waits in 100 ms steps from the start of the call. With 0, it
        /// returns EC_TIMEOUT if nothing is ready; otherwise it switches to a 4000 ms limit from
        /// that moment. With a negative timeout, it returns EC_TIMEOUT as soon as no byte is ready.
        /// </summary>
        public static ErrorCode RecvData(PortParam portParam, ref byte[] byteArray, int timeout, ref bool cancelFlag, ref bool cancelTrns)
        {
            ErrorCode ret = ErrorCode.EC_NONE;
            int recvByteArrayIndex = 0;
            int recvTotal = 0;
            int bulkinSize = -1;
            bool recvStart = false;

            try
            {
                if (byteArray.Length < 10)
                {
                    Array.Resize(ref byteArray, 10);
                }

                int rcvTime = Environment.TickCount;
                bool flg = false;
                int recv = -1;

                // Wait for answer until timeout reached
                while (flg == false)
                {
                    // Check Cancel or not
                    if (cancelFlag == true && cancelTrns == false)
                    {
                        //Cancel
                        ret = ErrorCode.EC_CANCEL;
                        break;
                    }

                    if (0 < timeout && timeout < CommonUtilBase.CalcElapseTime(rcvTime))
                    {
                        //Timeout
                        ret = ErrorCode.EC_TIMEOUT;
                        break;
                    }

                    if (comPortErr == SerialError.RXParity)
                    {
                        ret = ErrorCode.EC_ERROR;
                        comPortErr = 0;
                        break;
                    }

                    if (!DownloadUtil.Select(portParam))
                    {
                        if (0 < timeout)
                        {
                            Thread.Sleep(100);
                            continue;
                        }
                        else
                        {
                            ret = ErrorCode.EC_TIMEOUT;
                            break;
                        }
                    }

                    // Runs only before the first byte is stored, since a resync leaves the index
                    // at 1 and timeout is no longer 0 afterwards, so the 4000 ms window opens once
                    // per call.
                    if (recvByteArrayIndex == 0 && timeout == 0)
                    {
                        rcvTime = Environment.TickCount;
                        timeout = T_O_NONE_RCV;
                    }

                    recv = DownloadUtil.RecvData(portParam);
                    // -1 means the LAN peer closed the connection
                    if (recv < 0)
                    {
                        ret = ErrorCode.EC_ERROR;
                        break;
                    }

                    if (!recvStart)
                    {
                        if (byteArray.Length > recvByteArrayIndex)
                        {
                            byteArray[recvByteArrayIndex++] = (byte)recv;
                        }

                        recvTotal++;

                        // Same two-byte start-code search as the other overload; a failed pair
                        // keeps the newest byte as a possible first start byte.
                        if (2 <= recvByteArrayIndex)
                        {
                            if (DownloadUtil.isDownloadProtocol(byteArray))
                            {
                                recvStart = true;
                            }
                            else
                            {
                                recvByteArrayIndex = 0;
                                byteArray[recvByteArrayIndex++] = (byte)recv;
                                recvTotal = 1;
                            }
                        }
                        else
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (byteArray.Length > recvByteArrayIndex)
                        {
                            byteArray[recvByteArrayIndex++] = (byte)recv;
                        }
                        recvTotal++;
                        if (bulkinSize < 0)
                        {
                            if (DLP_POS_LEN_C + 2 <= recvByteArrayIndex)
                                bulkinSize = byteArray[DLP_POS_LEN] + (byteArray[DLP_POS_LEN + 1] << 8);
                        }
                        else
                        {
                            // Completion counts every byte received since the start code, stored
                            // or not, so the frame ends after 6 + length + 4 bytes even if the
                            // array is smaller.
                            if (DLP_POS_LEN_C + 2 + bulkinSize + DLP_LEN_CRC <= recvTotal)
                            {
                                flg = true;
                                ret = ErrorCode.EC_NONE;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                ret = ErrorCode.EC_ERROR;
            }

            return ret;
        }

        /// <summary>
        /// Runs every check without stopping early, and any failure sets PTYPE_f: start code,
        /// length against its partner field, sequence number, CRC, mode, and a length expected from
        /// the type byte. A NCK message then overrides the result with PTYPE_n. Reading past the
        /// end of readData throws and returns PTYPE_f.
        /// </summary>
        public static int ReceiveDataCheck(byte[] readData, int p_mesg, int p_mode, int p_cmnd, int p_type, int p_RecvSeqNum)
        {
            try
            {
                int status = DownloadUtil.PTYPE_a;

                int scode = DownloadUtil.GetIntFromBuff(readData, DLP_POS_SCODE, DLP_LEN_SCODE);
                if (DLP_SCODEI != scode)
                {
                    status = DownloadUtil.PTYPE_f;
                }

                ushort len = (ushort)DownloadUtil.GetIntFromBuff(readData, DLP_POS_LEN, 2);
                ushort lenc = (ushort)DownloadUtil.GetIntFromBuff(readData, DLP_POS_LEN_C, 2);
                // The partner field must be 65535 minus the length; a length of 14 (0x000E) needs
                // 65521 (0xFFF1).
                if (65535 - len != lenc)
                {
                    status = DownloadUtil.PTYPE_f;
                }

                // The 16-bit sequence number must equal p_RecvSeqNum exactly, so an expected value
                // outside 0..65535 never matches.
                ushort idx = (ushort)DownloadUtil.GetIntFromBuff(readData, DLP_POS_SEQ, 2);
                if (p_RecvSeqNum != idx)
                {
                    status = DownloadUtil.PTYPE_f;
                }

                // The CRC covers the first length + 6 bytes and is stored right after them; for
                // length 14 it covers bytes 0..19 and is read from 20..23.
                int all_len = len + DLP_LEN_HEAD_SIZE;

                uint crc = (uint)DownloadUtil.GetIntFromBuff(readData, all_len, DLP_LEN_CRC);
                byte[] crc_data = new byte[all_len];
                for (int i = 0; i < all_len; i++)
                {
                    crc_data[i] = readData[i];
                }
                // The value from CommonUtilBase.GetCalcCRC32 over those bytes must equal the
                // stored 32-bit value read little-endian.
                uint chk_crc = CommonUtilBase.GetCalcCRC32(crc_data, (uint)all_len);

                if (crc != chk_crc)
                {
                    status = DownloadUtil.PTYPE_f;
                }

                if (p_mode != readData[DLP_POS_MODE])
                {
                    status = DownloadUtil.PTYPE_f;
                }

                int exp_len = 0;

                // Each listed reply type fixes the length field it must carry. A type that is not
                // listed leaves exp_len at 0, so such a frame fails the length check unless its
                // length field is also 0.
                switch (readData[DLP_POS_TYPE])
                {
                    case DTYPE_RES_DEFAULT:
                        exp_len = DLP_LEN_HEAD_SIZE;
                        break;
                    case DTYPE_RES_INFO:
                        exp_len = DLP_LEN_HEAD_SIZE + 64;
                        break;
                    case DTYPE_RES_RESOURCE_ALL:
                        exp_len = DLP_LEN_HEAD_SIZE + 4;
                        break;
                    case DTYPE_RES_RESOURCE_IND:
                        exp_len = DLP_LEN_HEAD_SIZE + 12;
                        break;
                    case DTYPE_RES_TRNS_RES:
                        exp_len = DLP_LEN_HEAD_SIZE + 8;
                        break;
                    case DTYPE_RES_TRNS_INFO:
                        exp_len = DLP_LEN_HEAD_SIZE + 12;
                        break;
                    case DTYPE_RES_TRNS_RUNTIME_INFO:
                        exp_len = DLP_LEN_HEAD_SIZE + 8;
                        break;
                    case DTYPE_RES_E_R_RES:
                        exp_len = DLP_LEN_HEAD_SIZE + 4;
                        break;
                    case DTYPE_RES_ERASE_INFO:
                        exp_len = DLP_LEN_HEAD_SIZE + 12;
                        break;
                    case DTYPE_RES_WRITE_INFO:
                        exp_len = DLP_LEN_HEAD_SIZE + 12;
                        break;
                    case DTYPE_RES_RESOURCE_IND_N:
                        // The entry count at offset 12 is clamped to 0..200 before use: 3 entries
                        // expect 6 + 4 + 36 = 46, and a count of 500 is treated as 200, expecting
                        // 2410.
                        int num = DownloadUtil.GetIntFromBuff(readData, DLP_POS_DATA, 4);
                        if (0 > num)
                        {
                            num = 0;
                        }
                        else if (RESOURCE_IND_NUM < num)
                        {
                            num = RESOURCE_IND_NUM;
                        }
                        exp_len = DLP_LEN_HEAD_SIZE + 4 + num * 12;
                        break;
                    default:
                        break;
                }

                if (len != exp_len)
                {
                    status = DownloadUtil.PTYPE_f;
                }

                // A negative reply overrides every earlier result, so it reports PTYPE_n even when
                // its CRC or length is bad.
                if (MESSAGE_NCK == readData[DLP_POS_MSG])
                {
                    status = DownloadUtil.PTYPE_n;
                }

                // Applies only when every other check passed: an aborting caller that gets back a
                // reply whose command byte is COMMAND_TRNS sees PTYPE_f.
                if ((PTYPE_a == status) && ((COMMAND_ABORT == p_cmnd) && (COMMAND_TRNS == readData[DLP_POS_CMD])))
                {
                    status = PTYPE_f;
                }

                return status;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                return DownloadUtil.PTYPE_f;
            }
        }

        /// <summary>
        /// Clearing the sign bit keeps the value in 0..int.MaxValue; when TickCount passes
        /// int.MaxValue into negative values, this counter drops back to 0.
        /// </summary>
        private static uint GetNowTime()
        {
            return (uint)(Environment.TickCount & int.MaxValue);
        }

        /// <summary>
        /// This handles one wrap of the masked counter. For example, with a start of int.MaxValue -
        /// 10 and a current value of 5, the result is 5 + 10 + 1 = 16 ms.
        /// </summary>
        private static uint ElapseTime(uint stime)
        {
            uint elapse = 0;
            uint now = GetNowTime();
            if (stime <= now)
            {
                elapse = now - stime;
            }
            else
            {
                elapse = now + ((uint)int.MaxValue - stime) + 1;
            }
            return elapse;
        }

        /// <summary>
        /// Collects one reply into byteArray within timeout milliseconds, measured by ElapseTime so
        /// that a counter wrap is handled. ret starts as EC_TIMEOUT and doubles as the "not
        /// finished" marker for the loop. A set cancelFlag also returns EC_TIMEOUT. EC_OVERFLOW
        /// replaces EC_NONE when bytes did not fit.
        /// </summary>
        public static ErrorCode RecvData(PortParam portParam, ref byte[] byteArray, int headSize, uint timeout, ref bool cancelFlag)
        {
            ErrorCode ret = ErrorCode.EC_NONE;

            try
            {
                DownloadUtil.socketErrorCode = 0;

                int recvByteArrayIndex = 0;

                bool overFlg = false;
                bool recvStart = false;
                int bulkinSize = -1;
                bool isFmtd = false;

                // Start Timer
                uint stopWatch = GetNowTime();
                ret = ErrorCode.EC_TIMEOUT;
                uint elapsedTime = 0;

                while ((timeout > (elapsedTime = ElapseTime(stopWatch)))
                    && (ErrorCode.EC_TIMEOUT == ret))
                {
                    if (cancelFlag == true)
                    {
                        // Cancel
                        ret = ErrorCode.EC_TIMEOUT;
                        break;
                    }

                    switch (portParam.portType)
                    {
                        case (int)DownloadUtil.PortType.PT_SERIAL:
                            {
                                // Sleeps 100 ms when nothing is pending; the parity check runs
                                // only when bytes are waiting.
                                if (DownloadUtil.comPort.BytesToRead == 0)
                                {
                                    Thread.Sleep(100);
                                }
                                else if (DownloadUtil.comPortErr == SerialError.RXParity)
                                {
                                    ret = ErrorCode.EC_ERROR;
                                    comPortErr = 0;
                                }
                                else
                                {
                                    while (DownloadUtil.comPort.BytesToRead != 0)
                                    {
                                        int recv = DownloadUtil.comPort.ReadByte();

                                        // Before framing is known, each byte is stored and
                                        // checked. STX restarts the buffer at that byte and starts
                                        // a text frame that runs up to ETX. Otherwise a matching
                                        // two-byte start code starts a download-protocol frame,
                                        // and a failed pair restarts the buffer with the newest
                                        // byte.
                                        if (!recvStart && !isFmtd)
                                        {
                                            if (byteArray.Length > recvByteArrayIndex)
                                                byteArray[recvByteArrayIndex++] = (byte)recv;

                                            if (recv == STX)
                                            {
                                                recvStart = true;
                                                recvByteArrayIndex = 0;
                                                byteArray[recvByteArrayIndex++] = (byte)recv;
                                            }
                                            else if (2 <= recvByteArrayIndex)
                                            {
                                                if (DownloadUtil.isDownloadProtocol(byteArray))
                                                {
                                                    isFmtd = true;
                                                }
                                                else
                                                {
                                                    recvByteArrayIndex = 0;
                                                    byteArray[recvByteArrayIndex++] = (byte)recv;
                                                }
                                            }
                                        }
                                        else if (isFmtd)
                                        {
                                            if (byteArray.Length > recvByteArrayIndex)
                                                byteArray[recvByteArrayIndex++] = (byte)recv;

                                            if (bulkinSize < 0)
                                            {
                                                if (DLP_POS_LEN_C + 2 <= recvByteArrayIndex)
                                                    bulkinSize = byteArray[DLP_POS_LEN] + (byteArray[DLP_POS_LEN + 1] << 8);
                                            }
                                            else
                                            {
                                                // Ends after 6 + length + 4 stored bytes; the break
                                                // leaves only the inner loop, and the outer loop
                                                // then stops because ret is no longer EC_TIMEOUT.
                                                if (DLP_POS_LEN_C + 2 + bulkinSize + DLP_LEN_CRC <= recvByteArrayIndex)
                                                {
                                                    ret = ErrorCode.EC_NONE;
                                                    break;
                                                }
                                            }
                                        }
                                        else if (recvStart)
                                        {
                                            // Text-frame bytes past the array's end set the
                                            // overflow flag but keep being read until ETX, so the
                                            // frame is still consumed in full.
                                            if (byteArray.Length > recvByteArrayIndex)
                                            {
                                                byteArray[recvByteArrayIndex] = (byte)recv;
                                                recvByteArrayIndex++;
                                            }
                                            else
                                            {
                                                // Overflow!!
                                                overFlg = true;
                                            }

                                            if (recv == ETX)
                                            {
                                                ret = ErrorCode.EC_NONE;
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                            break;
                        case (int)DownloadUtil.PortType.PT_LAN:
                            {
                                // Poll takes microseconds, so the millisecond timeout given here
                                // waits that many microseconds per attempt (5000 waits 5 ms); the
                                // millisecond limit itself is enforced by the loop condition.
                                if (!DownloadUtil.dlSock.Poll((int)timeout, System.Net.Sockets.SelectMode.SelectRead))
                                {
                                    Thread.Sleep(100);
                                }
                                else
                                {
                                    int wantSize = 0;

                                    // 受信したレングスのサイズによって（レングス指示ヘッダが付いていない電文はHEADSIZEにて）、
                                    // 処理を変えるため、まずは、HEADSIZE分のデータを受信してもらう
                                    if (headSize > recvByteArrayIndex)
                                    {
                                        wantSize = headSize - recvByteArrayIndex;
                                    }
                                    else
                                    {
                                        if (0 > bulkinSize)
                                        {
                                            // Once headSize bytes are in, the length is fixed
                                            // once: a start code means the little-endian length at
                                            // offsets 2..3, and anything else means
                                            // CommonUtilBase.ConvStrToInt over the last
                                            // LENGTH_CHECK (4) bytes of the head.
                                            if (DownloadUtil.isDownloadProtocol(byteArray))
                                            {
                                                bulkinSize = byteArray[DLP_POS_LEN] + (byteArray[DLP_POS_LEN + 1] << 8);
                                                isFmtd = true;
                                            }
                                            else
                                            {
                                                bulkinSize = (int)CommonUtilBase.ConvStrToInt(byteArray, headSize - LENGTH_CHECK, LENGTH_CHECK);
                                            }
                                        }

                                        if (isFmtd)
                                        {
                                            // Remaining bytes for a download-protocol frame: with
                                            // headSize 10 and length 14, 6 + 14 + 4 − 10 = 14
                                            // bytes are still wanted.
                                            wantSize = DLP_POS_LEN_C + 2 + bulkinSize + DLP_LEN_CRC - recvByteArrayIndex;
                                        }
                                        else
                                        {
                                            wantSize = headSize + bulkinSize - recvByteArrayIndex;
                                        }
                                    }

                                    if (0 < wantSize)
                                    {
                                        // A frame that exactly fills the buffer still fits; a
                                        // longer one is read into a throwaway buffer.
                                        if (byteArray.Length >= recvByteArrayIndex + wantSize)
                                        {
                                            recvByteArrayIndex += DownloadUtil.dlSock.Receive(byteArray, recvByteArrayIndex, wantSize
                                                        , System.Net.Sockets.SocketFlags.None);
                                        }
                                        else
                                        {
                                            // Overflow!!
                                            overFlg = true;

                                            // Ignore, but count the bytes so the frame can complete
                                            byte[] dummyBuff = new byte[wantSize];
                                            recvByteArrayIndex += DownloadUtil.dlSock.Receive(dummyBuff, 0, wantSize
                                                        , System.Net.Sockets.SocketFlags.None);
                                        }
                                    }

                                    // Complete once headSize + length bytes are counted. For a
                                    // download-protocol frame only 6 + length + 4 bytes are ever
                                    // requested, so this is reached only when headSize is 10 or
                                    // less; LENGTH_HEAD is 10.
                                    if ((0 <= bulkinSize) && (headSize + bulkinSize <= recvByteArrayIndex))
                                    {
                                        ret = ErrorCode.EC_NONE;
                                    }
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }

                // Overflow is reported only for a frame that otherwise completed; a timeout or
                // error keeps its own code.
                if (ret == ErrorCode.EC_NONE)
                {
                    if (overFlg)
                    {
                        ret = ErrorCode.EC_OVERFLOW;
                    }
                }

            }
            catch (SocketException sockEx)
            {
                DownloadUtil.socketErrorCode = sockEx.ErrorCode;
                ret = ErrorCode.EC_ERROR;
            }
            catch (Exception ex)
            {
                Trace.Write(ex.Message + ex.StackTrace);
                ret = ErrorCode.EC_ERROR;
            }

            return ret;
        }

        /// <summary>
        /// Reads the first two bytes big-endian, so 0x80 0x81 gives 0x8081 and returns true; the
        /// array needs at least two bytes.
        /// </summary>
        public static bool isDownloadProtocol(byte[] buff)
        {
            if ((((buff[DLP_POS_SCODE1] << 8) | (buff[DLP_POS_SCODE2] & 0xff)) & 0xffff) == DLP_SCODE)
            {
                return true;
            }

            return false;
        }

        public static bool isSerial(PortParam portParam)
        {
            bool ret = false;

            if (portParam.portType == (int)PortType.PT_SERIAL)
            {
                ret = true;
            }

            return ret;
        }

        /// <summary>
        /// Two layouts of a host message: the serial form carries the message type at 3, sequence
        /// at 4, length at 8 and text at 12. The LAN form starts at the type byte, with sequence at
        /// 1, length at 4 and text at 8.
        /// </summary>
        public const uint HOST_COMM_SHEAD_LEN = 12;   // SOH+TYPE+SEQ(4)+MSGLEN(4)+STX
        public const uint HOST_COMM_SFOOT_LEN = 5;    // CRC(4)+ETX
        public const uint HOST_COMM_LHEAD_LEN = 8;    // TYPE+SEQ(4)+MSGLEN(4)
        public const uint HOST_COMM_LFOOT_LEN = 0;
        public const uint HOST_COMM_DATA_MAX_LEN = 512;
        public const uint HOST_COMM_SEQ_NONE = 0;
        public const uint HOST_COMM_SEQ_MIN = 1;
        public const uint HOST_COMM_SEQ_MAX = 15;
        public const uint HOST_COMM_SEQ_INIT = 255;

        public const int HOST_COMM_IDX_S_STX = 0;
        public const int HOST_COMM_IDX_S_MSGTYPE = 3;
        public const int HOST_COMM_IDX_S_SEQ = 4;
        public const int HOST_COMM_IDX_S_MSGLEN = 8;
        public const int HOST_COMM_IDX_S_MSG = 12;

        public const int HOST_COMM_IDX_L_MSGTYPE = 0;
        public const int HOST_COMM_IDX_L_SEQ = 1;
        public const int HOST_COMM_IDX_L_MSGLEN = 4;
        public const int HOST_COMM_IDX_L_MSG = 8;

        /// <summary>
        /// Picks the layout from the first byte, not from the port type: STX means the serial form
        /// and anything else the LAN form. It returns the message text as ASCII, or null when the
        /// length is 0 or less. A length reaching past the buffer makes GetString throw to the
        /// caller.
        /// </summary>
        public static string GetHostCommRespData(byte[] buff)
        {
            string ret = null;

            int len = 0;
            int off = 0;
            // Check STX/ETX
            if (STX == buff[HOST_COMM_IDX_S_STX])
            {
                len = (int)CommonUtilBase.ConvStrToInt(buff, HOST_COMM_IDX_S_MSGLEN, 4);
                off = HOST_COMM_IDX_S_MSG;
            }
            else
            {
                len = (int)CommonUtilBase.ConvStrToInt(buff, HOST_COMM_IDX_L_MSGLEN, 4);
                off = HOST_COMM_IDX_L_MSG;
            }

            if (0 < len)
            {
                ret = System.Text.Encoding.ASCII.GetString(buff, off, len);
            }

            return ret;
        }

        /// <summary>
        /// Splits the message text at commas, so "A,B" gives two values; a null message gives null.
        /// </summary>
        public static string[] GetHostCommRespValues(byte[] buff)
        {
            string[] ret = null;

            string msg = GetHostCommRespData(buff);

            if (null != msg)
            {
                ret = msg.Split(',');
            }

            return ret;
        }

        /// <summary>
        /// Returns the message type byte for the chosen port layout and brings seq in line with the
        /// one-byte sequence value received. seq is left as it is when the received value is 0 or
        /// seq is HOST_COMM_SEQ_NONE; otherwise it takes the received value, so 255
        /// (HOST_COMM_SEQ_INIT) followed by 3 becomes 3. An unknown port type returns 0.
        /// </summary>
        public static byte CheckRecvMsgType(PortParam portParam, byte[] data, ref int seq)
        {
            byte ret = 0;

            uint r_seq = 0;
            switch (portParam.portType)
            {
                case (int)DownloadUtil.PortType.PT_SERIAL:
                    {
                        ret = data[DownloadUtil.HOST_COMM_IDX_S_MSGTYPE];
                        r_seq = CommonUtilBase.ConvStrToInt(data, DownloadUtil.HOST_COMM_IDX_S_SEQ, 1);
                    }
                    break;
                case (int)DownloadUtil.PortType.PT_LAN:
                    {
                        ret = data[DownloadUtil.HOST_COMM_IDX_L_MSGTYPE];
                        r_seq = CommonUtilBase.ConvStrToInt(data, DownloadUtil.HOST_COMM_IDX_L_SEQ, 1);
                    }
                    break;
            }

            if ((0 != r_seq) && (HOST_COMM_SEQ_NONE != seq))
            {
                if ((HOST_COMM_SEQ_INIT == seq) || (seq != r_seq))
                    seq = (int)r_seq;
            }

            return ret;
        }
        /// <summary>
        /// Little-endian read of 1 to 4 bytes: 0x34 0x12 with len 2 gives 0x1234. Any other len
        /// returns 0, and four bytes with the top one 0x80 or more give a negative int.
        /// </summary>
        public static int GetIntFromBuff(byte[] buff, int off, int len = 4)
        {
            int ret = 0;

            if ((1 <= len)
            && (len <= 4))
            {
                for (int i = 0; i < len; i++)
                {
                    ret = ret + (buff[off + i] << (8 * i));
                }
            }

            return ret;
        }

        /// <summary>
        /// Inverse of GetIntFromBuff, writing the least significant byte first: 0x1234 with len 2
        /// stores 0x34, 0x12; any len outside 1..4 writes nothing.
        /// </summary>
        public static void SetBuffFromInt(ref byte[] buff, int off, int value, int len = 4)
        {
            if ((1 <= len)
            && (len <= 4))
            {
                for (int i = 0; i < len; i++)
                {
                    buff[off + i] = (byte)(value & 0xff);
                    value = value >> 8;
                }
            }
        }

    }
}
