// Stand-in for the ZetaIpc library (not served by any registry here): the server side of a
// request/response channel between two processes, over loopback TCP on 127.0.0.1 and the given port.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace ZetaIpc.Runtime.Server
{
    public class ReceivedRequestEventArgs : EventArgs
    {
        public string Request { get; private set; }
        public string Response { get; set; }
        public bool Handled { get; set; }

        public ReceivedRequestEventArgs(string request)
        {
            Request = request;
        }
    }

    public class IpcServer
    {
        public event EventHandler<ReceivedRequestEventArgs> ReceivedRequest;

        public void Start(int port)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Thread thread = new Thread(() =>
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        BinaryReader reader = new BinaryReader(stream, Encoding.UTF8);
                        BinaryWriter writer = new BinaryWriter(stream, Encoding.UTF8);
                        ReceivedRequestEventArgs args = new ReceivedRequestEventArgs(reader.ReadString());
                        try { ReceivedRequest?.Invoke(this, args); }
                        catch (Exception) { args.Handled = false; }
                        writer.Write(args.Handled && args.Response != null ? args.Response : "");
                        writer.Flush();
                    }
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
