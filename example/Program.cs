// FenlaVex の使用例：LANでホスト通信を開き、コマンドを1つ送って応答の値を表示する
// 使い方: mono Example.exe <IPアドレス> <ポート> <コマンド>
using System;
using FenlaVex;

namespace Example
{
    /// <summary>
    /// Opens a LAN connection to the device at the IP address and port in args[0] and args[1],
    /// sends args[2] as a type-M command through SENDandRECV, and prints each value GetRecvMessage
    /// takes from the reply, or the error code when the exchange fails. The port is closed after
    /// either outcome, and the exit code is 0 only for EC_NONE.
    /// </summary>
    class Program
    {
        static int Main(string[] args)
        {
            Platform.SoInit();

            HostCommUtil host = new HostCommUtil();
            CommUtil.PortParam param = new CommUtil.PortParam();
            param.portType = CommUtil.PortType.PT_LAN;
            param.lanParam.hostIP = args[0];
            param.lanParam.dlPort = int.Parse(args[1]);
            param.lanParam.ConnectTimeout = 3000000;    // Socket.Poll は μs
            if (!host.PortOpen(param))
            {
                Console.WriteLine("PortOpen failed");
                return 1;
            }

            byte[] recvBuff = new byte[1024];
            CommUtil.ErrorCode rc = host.SENDandRECV(HostCommUtil.PTYPE_M, args[2], ref recvBuff, 3000);
            if (rc == CommUtil.ErrorCode.EC_NONE)
            {
                foreach (string value in host.GetRecvMessage(recvBuff))
                {
                    Console.WriteLine(value);
                }
            }
            else
            {
                Console.WriteLine(rc);
            }
            host.PortClose();
            return rc == CommUtil.ErrorCode.EC_NONE ? 0 : 1;
        }
    }
}
