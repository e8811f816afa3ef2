// Stand-in for the ZetaIpc library (not served by any registry here): the client side of a
// request/response channel between two processes, over loopback TCP on 127.0.0.1 and the given port.
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace ZetaIpc.Runtime.Client
{
    public class IpcClient
    {
        private int port;

        public void Initialize(int port)
        {
            this.port = port;
        }

        public string Send(string request)
        {
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                using (NetworkStream stream = client.GetStream())
                {
                    BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                    writer.Write(request);
                    writer.Flush();
                    return new BinaryReader(stream, Encoding.UTF8).ReadString();
                }
            }
        }
    }
}
