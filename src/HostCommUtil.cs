/*
 * Frames text messages for a host and exchanges them over a serial port or a LAN socket, chosen by
 * portParam.portType. SENDandRECV runs one exchange. CreateSendDataHost builds the frame for the
 * current sequence number, SendData sends it, and RecvData collects one reply into the caller's
 * buffer. CheckRecvMsgType then reads the reply's type and sequence number so seqNum can be
 * realigned. Serial frames run from STX to ETX and carry a checksum, while LAN frames are an
 * 8-byte header plus the message. RecvData also accepts frames that isDownloadProtocol recognises
 * and sizes them by their little-endian length. GetHostCommRespData, GetHostCommRespValues and
 * GetRecvMessage pull the comma-separated text out of a received frame.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.IO.Ports;
using System.Windows.Forms;

namespace FenlaVex
{
    /// <summary>
    /// Relies on the port state it gets from CommUtil (portParam, comPort, dlSock) and on its
    /// SendData and RecvBuffClear; every send and receive path branches on portParam.portType, so
    /// the port must be set up before SENDandRECV is called.
    /// </summary>
    public class HostCommUtil : CommUtil
    {

        //-------------------------
        // HOST通信メッセージの定義
        //-------------------------
        // STX
        public const int STX = 0x02;
        // ETX
        public const int ETX = 0x03;
        // メッセージタイプ
        public const int PTYPE_M = 0x4D;
        public const int PTYPE_D = 0x44;
        public const int PTYPE_W = 0x57;
        public const int PTYPE_I = 0x49;
        public const int PTYPE_C = 0x43;
        public const int PTYPE_a = 0x61;
        public const int PTYPE_b = 0x62;
        public const int PTYPE_f = 0x66;
        public const int PTYPE_n = 0x6E;
        /// <summary>
        /// PTYPE_m and PTYPE_r are the only reply types SENDandRECV treats as success; any other
        /// type read by CheckRecvMsgType gives EC_ERROR and another attempt.
        /// </summary>
        public const int PTYPE_m = 0x6D;
        public const int PTYPE_r = 0x72;
        public const int PTYPE_w = 0x77;

        //メッセージ長（STX～メッセージ長部分までの長さ）※単位は[byte]

        //シリアルの場合のメッセージ長
        public const uint HOST_COMM_SHEAD_LEN = (1 + 2 + 1 + 1 + 2 + 1 + 4); //STX + Node + MessageType + Sequense + MessageLength.Upper + “7” + MessageLength

        //シリアルフッター（CRC(4byte) + ETX(1byte)）
        public const uint HOST_COMM_SFOOT_LEN = (4 + 1);

        //LANの場合のメッセージ長
        // MessageType + “0” + Sequense + Length(4byte)
        public const uint HOST_COMM_LHEAD_LEN = (1 + 1 + 2 + 4);

        //LANフッター
        // none
        public const uint HOST_COMM_LFOOT_LEN = (0);


        //メッセージデータの最大長
        public const uint HOST_COMM_DATA_MAX_LEN = (512);

        // シーケンスNoの定義
        public const uint HOST_COMM_SEQ_NONE = 0x00;
        /// <summary>
        /// SENDandRECV cycles sequence numbers from MIN to MAX, 1 to 15. A current value of
        /// HOST_COMM_SEQ_NONE (0) is never advanced or realigned. CheckRecvMsgType replaces
        /// HOST_COMM_SEQ_INIT, like any other mismatching value, with the reply's number.
        /// </summary>
        public const uint HOST_COMM_SEQ_MIN = 0x01;
        public const uint HOST_COMM_SEQ_MAX = 0x0F;
        public const uint HOST_COMM_SEQ_INIT = 0xFF;

        // シリアルのみ
        // 各定義のインデックス定義
        public const int HOST_COMM_IDX_S_STX = 0;
        /// <summary>
        /// Serial offsets follow the header layout: STX at 0, two Node bytes at 1–2, message type
        /// at 3, sequence at 4, two zero bytes at 5–6, the fixed '0' at 7, the 4-byte length at
        /// 8–11, and the message from 12, which equals HOST_COMM_SHEAD_LEN.
        /// </summary>
        public const int HOST_COMM_IDX_S_MSGTYPE = 1 + 2;
        public const int HOST_COMM_IDX_S_SEQ = 1 + 2 + 1;
        public const int HOST_COMM_IDX_S_MSGLEN = 1 + 2 + 1 + 1 + 2 + 1;
        public const int HOST_COMM_IDX_S_MSG = 1 + 2 + 1 + 1 + 2 + 1 + 4;

        // LANのみ
        // 各定義のインデックス定義
        public const int HOST_COMM_IDX_L_MSGTYPE = 0;
        /// <summary>
        /// LAN offsets: message type at 0, sequence at 1, two more header bytes at 2–3, the 4-byte
        /// length at 4–7 and the message from 8, which equals HOST_COMM_LHEAD_LEN; SENDandRECV
        /// passes HOST_COMM_IDX_L_MSG to RecvData as the header size.
        /// </summary>
        public const int HOST_COMM_IDX_L_SEQ = 1;
        public const int HOST_COMM_IDX_L_MSGLEN = 1 + 1 + 2;
        public const int HOST_COMM_IDX_L_MSG = 1 + 1 + 2 + 4;

        /// <summary>
        /// Positions in a frame that starts with DLP_SCODE: start code at 0–1, length at 2–3, the
        /// DLP_POS_LEN_C field at 4–5, sequence at 6–7, then one byte each for message, mode,
        /// command and type at 8–11, and data from 12.
        /// </summary>
        public const int DLP_POS_SCODE = 0;
        public const int DLP_POS_SCODE1 = 0;
        public const int DLP_POS_SCODE2 = 1;
        public const int DLP_POS_LEN = 2;
        public const int DLP_POS_LEN_C = DLP_POS_LEN + 2;
        public const int DLP_POS_SEQ = DLP_POS_LEN_C + 2;
        public const int DLP_POS_MSG = DLP_POS_SEQ + 2;
        public const int DLP_POS_MODE = DLP_POS_MSG + 1;
        public const int DLP_POS_CMD = DLP_POS_MODE + 1;
        public const int DLP_POS_TYPE = DLP_POS_CMD + 1;
        public const int DLP_POS_DATA = DLP_POS_TYPE + 1;
        /// <summary>
        /// isDownloadProtocol compares the first two bytes, read high byte first, with DLP_SCODE,
        /// so a matching frame starts 0x80 then 0x81 (DLP_SCODE1, DLP_SCODE2); DLP_SCODEI holds the
        /// same two bytes in the opposite order.
        /// </summary>
        public const int DLP_SCODE = 0x8081;
        public const int DLP_SCODEI = 0x8180;
        public const int DLP_SCODE1 = 0x80;
        public const int DLP_SCODE2 = 0x81;
        public const int DLP_LEN_SCODE = 2;
        /// <summary>
        /// RecvData sizes such a frame as DLP_LEN_HEAD_SIZE (6) header bytes, then the
        /// little-endian length at DLP_IDX_MSGLEN1/2, then DLP_LEN_CRC (4) bytes; with a length of
        /// 16 it waits for 6 + 16 + 4 = 26 bytes.
        /// </summary>
        public const int DLP_LEN_HEAD_SIZE = 2 + 2 + 2;
        public const int DLP_LEN_CRC = 4;
        public const int DLP_IDX_SCODE1 = 0;
        public const int DLP_IDX_SCODE2 = 1;
        public const int DLP_IDX_MSGLEN1 = 2;
        public const int DLP_IDX_MSGLEN2 = 3;

        //送信リトライ回数
        public const int RETRYCNTMAX = 3;
        
        //受信待ち受けにおけるタイムアウト時間
        public const int T_O_NOACC		= 4000; //ms


        // キャンセルフラグ
        private bool cancelFlag = false;
        /// <summary>
        /// Wraps cancelFlag, which SENDandRECV passes by reference into SendData and RecvData;
        /// setting it true makes RecvData's next loop check stop waiting and makes SENDandRECV
        /// return EC_CANCEL instead of retrying.
        /// </summary>
        public bool Cancel
        {
            get { return cancelFlag; }
            set { cancelFlag = value; }
        }

        /// <summary>
        /// Next sequence number to send. SENDandRECV advances it after each send and realigns it
        /// from the reply, which keeps it in 1..15 once it has moved, while 0 stays 0.
        /// </summary>
        private int seqNum = 1;

        public int SeqNum
        {
            get { return seqNum; }
            set { seqNum = value; }
        }

        //
        // コンストラクタ
        //
        public HostCommUtil()
        {
        }

        /// <summary>
        /// HOSTへの送信用データ作成①
        /// </summary>
        /// <param name="msgType"></param>
        /// <param name="seq"></param>
        /// <param name="sendData"></param>
        /// <returns></returns>
        public byte[] CreateSendDataHost(int msgType, int seq, string sendData)
        {

            // Returns null when the message exceeds HOST_COMM_DATA_MAX_LEN (512) or the port type
            // is neither serial nor LAN. msg_len counts the text plus the 0x0D stored after it, so
            // "ABC" gives 4; null or empty text gives 0.
            byte[] sendBuff = null;
            int msg_len = 0;

            if ((null != sendData) && (0 < sendData.Length))
            {
                // サイズはステータスを考慮して + 1
                msg_len = sendData.Length + 1;
            }

            if ((0 <= msg_len) && (msg_len <= HOST_COMM_DATA_MAX_LEN))
            {
                switch (portParam.portType)
                {
                    case CommUtil.PortType.PT_SERIAL:

                        // <STX>1byte <Node>2byte <MessageType>1byte <Sequence>1byte <0>2byte <'0'>1byte <Length>4byte <Message> N byte <CRC>4byte <ETX>1byte

                        sendBuff = new byte[HOST_COMM_SHEAD_LEN + msg_len + HOST_COMM_SFOOT_LEN];
                        sendBuff[HOST_COMM_IDX_S_STX] = STX;

                        // Node = 0 with 2byte
                        CommonUtilBase.ConvIntToStr(ref sendBuff, 1, 2, 0);

                        // MessageType with 1byte
                        sendBuff[HOST_COMM_IDX_S_MSGTYPE] = (byte)msgType;

                        // シーケンスNo
                        CommonUtilBase.ConvIntToStr(ref sendBuff, HOST_COMM_IDX_S_SEQ, 1, (uint)seq);

                        // 00
                        CommonUtilBase.ConvIntToStr(ref sendBuff, 5, 2, 0);

                        // 固定値 '0'
                        sendBuff[7] = 0x30;

                        // データ長
                        CommonUtilBase.ConvIntToStr(ref sendBuff, HOST_COMM_IDX_S_MSGLEN, 4, (uint)msg_len);
                        // The text is copied from HOST_COMM_IDX_S_MSG, and 0x0D goes at the index
                        // CopyStrToBuff returns, the byte msg_len reserved.
                        if (null != sendData)
                        {
                            sendBuff[CommonUtilBase.CopyStrToBuff(ref sendBuff, HOST_COMM_IDX_S_MSG, sendData)] = 0x0d;
                        }

                        // CalcChecksum is called with start 1, just past STX, and end
                        // HOST_COMM_IDX_S_MSG + msg_len - 1, the last message byte. Its result
                        // becomes a 4-byte field right after the message. For "ABC" the buffer is
                        // 12 + 4 + 5 = 21 bytes: text at 12–14, 0x0D at 15, checksum at 16–19 and
                        // ETX at 20.
                        CommonUtilBase.ConvIntToStr(ref sendBuff, HOST_COMM_IDX_S_MSG + msg_len, 4, CommonUtilBase.CalcChecksum(sendBuff, 1, HOST_COMM_IDX_S_MSG + msg_len - 1));

                        sendBuff[HOST_COMM_IDX_S_MSG + msg_len + 4] = ETX;

                        break;
                    case CommUtil.PortType.PT_LAN:

                        // <MessageType>1byte <0>0x30) <0>0x30 <Sequence(d)>1byte <Length(4byte)>4byte <Message> N byte
                        sendBuff = new byte[HOST_COMM_LHEAD_LEN + msg_len];
                        // The LAN frame has no STX, checksum or ETX: type at 0, byte 1 written as
                        // 0 by ConvIntToStr, fixed 0x30 at 2 and 3, the 4-byte length at 4–7 and
                        // the text from 8, so "ABC" gives 8 + 4 = 12 bytes.
                        sendBuff[HOST_COMM_IDX_L_MSGTYPE] = (byte)msgType;
                        CommonUtilBase.ConvIntToStr(ref sendBuff, 1, 1, 0);

                        sendBuff[2] = 0x30;
                        sendBuff[3] = 0x30;

                        CommonUtilBase.ConvIntToStr(ref sendBuff, HOST_COMM_IDX_L_MSGLEN, 4, (uint)msg_len);
                        if (null != sendData)
                        {
                            sendBuff[CommonUtilBase.CopyStrToBuff(ref sendBuff, HOST_COMM_IDX_L_MSG, sendData)] = 0x0d;
                        }

                        break;

                    default:
                        break;
                }
            }
            return sendBuff;
        }

        /// <summary>
        /// データ受信処理
        /// </summary>
        /// <param name="byteArray"></param>
        /// <param name="headSize"></param>
        /// <param name="timeout"></param>
        /// <param name="cancelFlag"></param>
        /// <returns></returns>
        public CommUtil.ErrorCode RecvData(ref byte[] byteArray, int headSize, uint timeout, ref bool cancelFlag)
        {

            // Fills byteArray with one reply frame. Returns EC_NONE when the frame is complete and
            // EC_TIMEOUT once ElapseTime(nowTime) reaches timeout or cancelFlag is set. Returns
            // EC_OVERFLOW when a frame completed but some bytes did not fit, and EC_ERROR on any
            // exception.
            CommUtil.ErrorCode rStatus = CommUtil.ErrorCode.EC_NONE;
            try
            {
                int recvLen = 0;
                bool recvChk = false;
                bool overFlowFlg = false;
                int binLength = -1;
                bool dlpKeepFlag = false;
                UInt32 nowTime = GetNowTime();
                // Starting as EC_TIMEOUT keeps the loop running until a transport branch sets
                // EC_NONE; if time runs out first, EC_TIMEOUT is what is returned.
                rStatus = CommUtil.ErrorCode.EC_TIMEOUT;
                while ((timeout > ElapseTime(nowTime)) && (rStatus == CommUtil.ErrorCode.EC_TIMEOUT))
                {


                    // キャンセル判定
                    if(cancelFlag == true)
                    {
                        // A cancel is reported as EC_TIMEOUT; SENDandRECV tells the two apart by
                        // checking cancelFlag itself.
                        rStatus = CommUtil.ErrorCode.EC_TIMEOUT;
                        break;
                    }


                    switch (portParam.portType)
                    {
                        case CommUtil.PortType.PT_SERIAL:

                            // With nothing waiting, sleep 100 ms and let the outer loop recheck
                            // the timeout and the cancel flag.
                            if (comPort.BytesToRead == 0)
                            {
                                System.Threading.Thread.Sleep(100);
                                break;
                            }

                            // Drains the bytes available now. The break statements below leave
                            // only this inner while; the outer loop then ends because rStatus is
                            // no longer EC_TIMEOUT.
                            while (comPort.BytesToRead != 0)
                            {

                                Int32 data = comPort.ReadByte();

                                // Before a frame start is known, the bytes form a sliding search.
                                // An STX restarts the buffer with STX at index 0. Once two bytes
                                // are held they are tested for the 0x80 0x81 start code; on no
                                // match, the current byte becomes index 0. For example, x, 0x80,
                                // 0x81 leaves 0x80 0x81 at 0–1 and switches to that mode with
                                // recvLen 2.
                                if (recvChk == false && dlpKeepFlag == false)
                                {
                                    if (byteArray.Length > recvLen)
                                    {
                                        byteArray[recvLen++] = (byte)data;
                                    }
                                    if (data == STX)
                                    {
                                        recvChk = true;
                                        recvLen = 0;
                                        byteArray[recvLen++] = (byte)data;

                                    }
                                    else if (2 <= recvLen)
                                    {
                                        if (isDownloadProtocol(byteArray) == true)
                                        {
                                            dlpKeepFlag = true;
                                        }
                                        else
                                        {
                                            recvLen = 0;
                                            byteArray[recvLen++] = (byte)data;
                                        }
                                    }
                                }
                                else
                                {
                                    // Stores bytes until the 6 header bytes are in, then reads the
                                    // little-endian length from bytes 2–3. The frame is done once
                                    // header, data and 4 CRC bytes are counted. Bytes past the end
                                    // of byteArray are neither stored nor counted here, so a
                                    // longer frame ends in EC_TIMEOUT.
                                    if (dlpKeepFlag == true)
                                    {
                                        if (byteArray.Length > recvLen)
                                        {
                                            byteArray[recvLen++] = (byte)data;
                                        }
                                        if (binLength < 0)
                                        {
                                            if (DLP_LEN_HEAD_SIZE <= recvLen)
                                            {
                                                binLength = byteArray[DLP_IDX_MSGLEN1] + (byteArray[DLP_IDX_MSGLEN2] << 8);
                                                continue;
                                            }
                                            continue;
                                        }
                                        else if (DLP_LEN_HEAD_SIZE + binLength + DLP_LEN_CRC <= recvLen)
                                        {
                                            rStatus = CommUtil.ErrorCode.EC_NONE;
                                            break;
                                        }
                                        continue;
                                    }
                                    else if (recvChk == true)
                                    {
                                        // STX frame: append each byte, setting overFlowFlg once
                                        // the buffer is full; a fresh STX restarts the frame at
                                        // index 0, and ETX completes it, so a finished frame runs
                                        // from STX through ETX.
                                        if (byteArray.Length > recvLen)
                                        {
                                            byteArray[recvLen] = (byte)data;
                                            recvLen += 1;
                                        }
                                        else
                                        {
                                            overFlowFlg = true;
                                        }
                                        if (data == STX)
                                        {
                                            recvLen = 0;
                                            byteArray[recvLen++] = (byte)data;
                                        }
                                        else if (data == ETX)
                                        {
                                            rStatus = CommUtil.ErrorCode.EC_NONE;
                                            break;
                                        }
                                    }
                                }
                            }
                            break;
                        case CommUtil.PortType.PT_LAN:
                            // When Poll reports nothing readable, the loop sleeps 100 ms and
                            // rechecks the timeout and the cancel flag.
                            bool ret = dlSock.Poll((int)timeout, SelectMode.SelectRead);
                            if (ret == false) 
                            {
                                System.Threading.Thread.Sleep(100);                               
                                break;
                            }

                            // Reads in two stages: first up to headSize bytes, then, once the
                            // header is in, the rest of the frame. Receive may return fewer bytes
                            // than asked, so diff is recomputed on every pass.
                            int diff = 0;
                            if( headSize > recvLen )
                            {
                                diff = headSize - recvLen;
                            }
                            else
                            {
                                // The length is fixed once. A frame with the 0x80 0x81 start code
                                // uses its little-endian length at bytes 2–3 and needs 6 + length
                                // + 4 bytes. Otherwise ConvStrToInt reads the 4-byte field ending
                                // at headSize, bytes 4–7 for a headSize of 8, and the frame is
                                // headSize + length bytes.
                                if( binLength < 0 )
                                {
                                    if (isDownloadProtocol(byteArray) == true)
                                    {
                                        binLength = byteArray[DLP_IDX_MSGLEN1] + (byteArray[DLP_IDX_MSGLEN2] << 8);
                                        dlpKeepFlag = true;
                                    }
                                    else
                                    {
                                        binLength = (int)CommonUtilBase.ConvStrToInt(byteArray, headSize - 4, 4);
                                    }
                                }
                                if( dlpKeepFlag == true )
                                {
                                    diff = DLP_LEN_HEAD_SIZE + binLength + DLP_LEN_CRC - recvLen;
                                }
                                else
                                {
                                    diff = headSize + binLength - recvLen;
                                }
                            }
                            

                            if( 0 < diff )
                            {
                                // If the whole remaining diff does not fit, all of it goes to the
                                // discard path, including any bytes that could have fit; counting
                                // them still lets the completion check below succeed.
                                if( byteArray.Length >= recvLen + diff )
                                {
                                    recvLen += dlSock.Receive(byteArray, recvLen, diff, SocketFlags.None);
                                }
                                else
                                {
                                    // 入りきらない分は読み捨てるが、受信数には数える
                                    overFlowFlg = true;
                                    byte[] discardBuf = new byte[diff];
                                    recvLen += dlSock.Receive(discardBuf, 0, diff, SocketFlags.None);
                                } 
                            }

                            // Completion is judged as headSize + binLength bytes counted, for
                            // either kind of frame.
                            if( (0 <= binLength) && (headSize + binLength <= recvLen) )
                            {
                                rStatus = CommUtil.ErrorCode.EC_NONE;
                            }
                            break;

                    }

                }

                // Overflow is reported only for a frame that otherwise completed; a receive that
                // timed out stays EC_TIMEOUT even if bytes were dropped.
                if( (overFlowFlg == true) && (rStatus == CommUtil.ErrorCode.EC_NONE) )
                {
                    rStatus = CommUtil.ErrorCode.EC_OVERFLOW;
                }
            }
            catch
            {
                rStatus = CommUtil.ErrorCode.EC_ERROR;
            }

            return rStatus;
        }

        public bool isDownloadProtocol(byte[] buff)
        {
            // Bitwise & binds tighter than |, so this is (buff[0] << 8) | buff[1]; true only when
            // the buffer starts 0x80, 0x81. buff needs at least two bytes.
            if (((buff[0] << 8 | buff[1] & 0xFF) & 0xFFFF) == DLP_SCODE)
            {
                return true;
            }
            return false;
        }

        public string GetHostCommRespData(byte[] buff)
        {
            string respData = null;
            int respLen = 0;
            int respBuffInx = 0;

            // Picks the layout from the first byte rather than from portParam: STX means serial,
            // anything else means LAN. Returns null when the length is not positive or runs past
            // the end of buff. Otherwise returns the ASCII text, including any control characters
            // inside that length.
            if (STX == buff[0])
            {
                //シリアルの場合
                respLen = (int)CommonUtilBase.ConvStrToInt(buff, HOST_COMM_IDX_S_MSGLEN, 4);
                respBuffInx = HOST_COMM_IDX_S_MSG;
            }
            else
            {
                //LANの場合
                respLen = (int)CommonUtilBase.ConvStrToInt(buff, HOST_COMM_IDX_L_MSGLEN, 4);
                respBuffInx = HOST_COMM_IDX_L_MSG;
            }
            if ((0 < respLen) && (respLen <= buff.Length - respBuffInx))
            {
                //レスポンスを抜き出してParseする
                respData = Encoding.ASCII.GetString(buff, respBuffInx, respLen);
            }
            return respData;
        }

        public string[] GetHostCommRespValues(byte[] buff)
        {
            string[] respValues = null;
            string respData = GetHostCommRespData(buff);
            if (respData != null)
            {
                // Null when GetHostCommRespData finds no text; otherwise the text split at every
                // comma, with empty fields kept, so "1,,2" gives three items.
                respValues = respData.Split(',');
            }
            return respValues;
        }

        // 受信した電文のチェック
        public byte CheckRecvMsgType(CommUtil.PortParam portParam, byte[] data, ref int seq)
        {

            // For a port type that is neither serial nor LAN, returns 0 and leaves seq unchanged.
            // The one-byte sequence is read with ConvStrToInt at offset 4 for serial and 1 for
            // LAN.
            byte msgType = 0;
            UInt32 recvSeq = 0;

            switch (portParam.portType)
            {
                case CommUtil.PortType.PT_SERIAL:
                    msgType = data[HOST_COMM_IDX_S_MSGTYPE];
                    recvSeq = CommonUtilBase.ConvStrToInt(data, HOST_COMM_IDX_S_SEQ, 1);
                    break;
                case CommUtil.PortType.PT_LAN:
                    msgType = data[HOST_COMM_IDX_L_MSGTYPE];
                    recvSeq = CommonUtilBase.ConvStrToInt(data, HOST_COMM_IDX_L_SEQ, 1);
                    break;
                default:
                    break;
            }

            // ACKタイムアウト後にケーブル抜けやHostソフトの停止状態から復帰された時に、次受信のシーケンスNoを送信前に更新しているので
            // シーケンスNo管理が出来ておらず、次リトライの受信応答時にタイムアウトが発生しているため、該当対応を追加
            if ((recvSeq != HOST_COMM_SEQ_NONE) && (seq != HOST_COMM_SEQ_NONE) )
            {
                // When both numbers are nonzero, seq ends equal to the reply's number: seq 3 with
                // reply 5 gives 5, and seq 0xFF with reply 2 gives 2. A zero on either side leaves
                // seq as it was.
                if ( (seq == HOST_COMM_SEQ_INIT) || (seq != recvSeq) )
                {
                    seq = (int)recvSeq;
                }
            }
            return msgType;
        }

        // 指定の位置から4byte分をint型に変換
        public int GetIntFromBuff(byte[] buff, int off, int len = 4)
        {
            // Little-endian, with byte off as the lowest; len outside 1..4 returns 0. Bytes 0x34,
            // 0x12 with len 2 give 0x1234 (4660). With len 4, a top byte of 0x80 or more lands in
            // the sign bit and gives a negative int.
            int value = 0;
            if (1 <= len && len <= 4)
            {
                for (int i = 0; i < len; i++)
                {
                    value += buff[off + i] << (i * 8);
                }
            }
            return value;
        }

        // int型を指定の位置から4byteに変換してセット
        public void SetBuffFromInt(ref byte[] buff, int off, int value, int len = 4)
        {
            // Inverse of GetIntFromBuff: writes the len lowest bytes of value, low byte first, and
            // drops the higher ones, so 0x1234 with len 2 writes 0x34, 0x12; len outside 1..4
            // writes nothing.
            if (1 <= len && len <= 4)
            {
                for (int i = 0; i < len; i++)
                {
                    buff[off + i] = (byte)(value & 0xff);
                    value >>= 8;
                }
            }
        }

        // 受信したStringから制御文字を削除する
        public string RemoveCtrlChar(string text)
        {
            // Drops every char for which char.IsControl is true, such as CR, LF, STX and ETX; a
            // null text throws.
            StringBuilder result = new StringBuilder();
            foreach (char c in text)
            {
                if (!char.IsControl(c))
                {
                    result.Append(c);
                }
            }
            return result.ToString();
        }

        // 受信したデータから繰り返し部分を取りだし、配列に代入する。
        public List<string> GetRecvMessage(byte[] data)
        {
            List<string> message = new List<string>();

            // メッセージ長さ判定用のオフセットと、処理開始位置オフセットを設定する。
            int msgOffset = 0;
            int recvBuffInx = 0;
            // Unlike GetHostCommRespData, picks offsets from portParam.portType. For any other
            // port type both offsets stay 0 and an empty list is returned.
            switch (portParam.portType)
            {
                case CommUtil.PortType.PT_SERIAL:
                    msgOffset = HOST_COMM_IDX_S_MSGLEN;
                    recvBuffInx = HOST_COMM_IDX_S_MSG;
                    break;
                case CommUtil.PortType.PT_LAN:
                    msgOffset = HOST_COMM_IDX_L_MSGLEN;
                    recvBuffInx = HOST_COMM_IDX_L_MSG;
                    break;
                default:
                    break;
            }

            // 各オフセットが設定されている場合
            if (0 < msgOffset && 0 < recvBuffInx)
            {
                int respLen = (int)CommonUtilBase.ConvStrToInt(data, msgOffset, 4);
                // Besides the 1..512 range, data must extend at least one byte past the message
                // end, or the list stays empty. Each comma field is added with control characters
                // removed, so message text "12,AB" plus 0x0D gives "12" and "AB".
                if (0 < respLen && respLen <= HOST_COMM_DATA_MAX_LEN && (data.Length > (recvBuffInx + respLen)))
                {
                    //レスポンスを抜き出してParseする
                    string respData = Encoding.ASCII.GetString(data, recvBuffInx, respLen);
                    string[] respValues = respData.Split(',');
                    foreach (string valuescheck in respValues)
                    {
                        message.Add(RemoveCtrlChar(valuescheck));
                    }
                }
            }

            return message;
        }

        public CommUtil.ErrorCode SENDandRECV(int msgType, string sendData, ref byte[] p_rcvBuff, int p_TimeOut)
        {
            CommUtil.ErrorCode rCode = CommUtil.ErrorCode.EC_NONE;
            bool retFlag;
            int idx = 0;
            // Tries up to RETRYCNTMAX (3) times. Only a receive failure without cancel and an
            // unexpected reply type are retried. A send failure, a cancel, a reply starting 0x80
            // 0x81, or success ends the loop, and the last code is returned.
            int saveSeq = seqNum;
            try
            {
                for (int retryCnt = 0; retryCnt < RETRYCNTMAX; retryCnt++)
                {
                    // プリンタからの通信メッセージ用のバッファをクリアする
                    RecvBuffClear();                                      // バッファ削除
                    // saveSeq is the number placed in this attempt's frame; CheckRecvMsgType later
                    // replaces it with the reply's number.
                    saveSeq = seqNum;                                     // 今回送信するシーケンスNo
                    // 送信データの作成と送信
                    byte[] tmpSendBuf = CreateSendDataHost(msgType, seqNum, sendData);              // 送信データ作成
                    // If CreateSendDataHost returns null (text over 512 bytes or an unknown port
                    // type), reading tmpSendBuf.Length throws, and the catch returns EC_ABORT.
                    retFlag = SendData(tmpSendBuf, 0, tmpSendBuf.Length, ref cancelFlag);           // 送信
                    // A failed send is not retried: EC_CANCEL when cancelFlag is set, otherwise
                    // EC_STIMEOUT.
                    if (retFlag == false)
                    {
                        if (cancelFlag != true)
                        {
                            rCode = CommUtil.ErrorCode.EC_STIMEOUT;
                            break;
                        }
                        rCode = CommUtil.ErrorCode.EC_CANCEL;
                        break;
                    }


                    // シーケンスNoを更新する
                    if (HOST_COMM_SEQ_NONE != seqNum)
                    {
                        // Advance past the number just sent, wrapping 15 to 1 because 16 exceeds
                        // HOST_COMM_SEQ_MAX.
                        seqNum++;
                        if (HOST_COMM_SEQ_MAX < seqNum)
                        {
                            seqNum = (int)HOST_COMM_SEQ_MIN;
                        }
                    }


                    switch (portParam.portType)
                    {

                        case CommUtil.PortType.PT_SERIAL:
                            // The message offset becomes RecvData's headSize; for LAN these are
                            // the 8 header bytes read before the length is known, while the serial
                            // path does not use it.
                            idx = HOST_COMM_IDX_S_MSG;
                            break;
                        case CommUtil.PortType.PT_LAN:
                            idx = HOST_COMM_IDX_L_MSG;
                            break;

                    }

                    // タイムアウトを指定して受信処理を開始する
                    if (RecvData(ref p_rcvBuff, idx, (UInt32)p_TimeOut, ref cancelFlag) != CommUtil.ErrorCode.EC_NONE)
                    {
                        // 応答メッセージの受信に失敗した場合
                        if (cancelFlag != true)
                        {
                            // リトライ
                            rCode = CommUtil.ErrorCode.EC_RTIMEOUT;
                        }
                        else
                        {
                            rCode = CommUtil.ErrorCode.EC_CANCEL;
                            break;
                        }
                    }
                    else if (isDownloadProtocol(p_rcvBuff) == true)
                    {
                        // A reply that starts 0x80 0x81 ends the exchange with EC_INVALIDMODE
                        // instead of another attempt.
                        rCode = CommUtil.ErrorCode.EC_INVALIDMODE;
                    }
                    else
                    {
                        // 受信に成功した場合は、メッセージの種類を調査する
                        byte msgTypeR = CheckRecvMsgType(portParam, p_rcvBuff, ref saveSeq);
                        // 応答のシーケンスNoに合わせた場合は、次の送信をその次の番号から行う
                        if (HOST_COMM_SEQ_NONE != saveSeq)
                        {
                            // The next number follows the reply's: saveSeq % 15 + 1. So 7 gives 8
                            // and 15 gives 1. A sent 0xFF that a zero reply left unchanged gives
                            // 255 % 15 + 1 = 1.
                            seqNum = saveSeq % (int)HOST_COMM_SEQ_MAX + (int)HOST_COMM_SEQ_MIN;
                        }

                        switch (msgTypeR)
                        {
                            case PTYPE_m: //応答 
                                rCode = CommUtil.ErrorCode.EC_NONE;
                                break;
                            case PTYPE_r: //ACK
                                rCode = CommUtil.ErrorCode.EC_NONE;
                                break;
                            default:
                                rCode = CommUtil.ErrorCode.EC_ERROR;
                                break;
                        }
                    }

                    // EC_RTIMEOUT and EC_ERROR fall through to the next attempt; after the third
                    // attempt that code is what is returned.
                    if (CommUtil.ErrorCode.EC_NONE == rCode || CommUtil.ErrorCode.EC_CANCEL == rCode || CommUtil.ErrorCode.EC_INVALIDMODE == rCode)
                    {
                        break;
                    }
                }
            }
            catch
            {
                rCode = CommUtil.ErrorCode.EC_ABORT;
            }

            return rCode;
        }
    }



}
