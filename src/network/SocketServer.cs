using System;
using System.Linq;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace CommonLib.network
{
    /// <summary>
    /// Serves one client at a time on the calling thread, and Listen never returns.
    /// </summary>
    public class SocketServer
    {
        Socket sListener;

        public SocketServer(int port)
        {
            IPEndPoint localEndPoint = new IPEndPoint(IPAddress.Any, port);
            this.sListener = new Socket(AddressFamily.InterNetwork,
                        SocketType.Stream, ProtocolType.Tcp);
            sListener.Bind(localEndPoint);
            sListener.Listen(10);

        }

        public void Listen()
        {
            while (true)
            {
                Socket handler = sListener.Accept();
                receive(handler);
                handler.Shutdown(SocketShutdown.Both);
                handler.Close();
            }
        }

        /// <summary>
        /// Reads the messages of one connection, each up to EOM, and raises Type with the text of
        /// each. The reply gives the length in characters, which equals the byte count under code
        /// page 1251. Returns when the client closes or sends EOS; Listen then closes the connection.
        /// </summary>
        protected virtual void receive(Socket handler)
        {
            while (true)
            {
                string data = "";
                while (true)
                {
                    Byte[] bytes = new Byte[4096];
                    int bytesRec = handler.Receive(bytes);
                    if (bytesRec == 0)
                        return;
                    data += System.Text.Encoding.GetEncoding(1251).GetString(bytes, 0, bytesRec);
                    if (data == SocketEngine.EOS)
                        return;
                    if (data.EndsWith(SocketEngine.EOM))
                    {
                        data = data.Substring(0, data.Length - SocketEngine.EOM.Length);
                        break;
                    }
                }
                this.type(data);
                sendAnswer(handler, string.Format("вы прислали {0} bytes", data.Length));
            }
        }

        protected void type(string s)
        {
            if (Type != null)
                Type(s);
        }

        protected void sendAnswer(Socket handler, string answer)
        {
            string data = answer + SocketEngine.EOM;
            byte[] msg = System.Text.Encoding.GetEncoding(1251).GetBytes(data);
            handler.Send(msg);
        }

        public event TypeDelegate Type;

    }
}
