/*
 * TCP client for a text protocol in code page 1251. Each request is sent with EOM appended, and
 * the reply is read until it ends with EOM or the server closes the connection. Call Connect
 * first, then Send as often as needed, then SendBye and Close.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net;

namespace CommonLib.network
{
    public class SocketClient
    {
        string host;
        int port;

        Socket socket = null;
        Encoding enc1251 = Encoding.GetEncoding(1251);

        public SocketClient(string host, int port)//send & receive (рус)
        {
            this.host = host;
            this.port = port;
        }

        public void Connect()
        {
            IPHostEntry ipHostInfo = Dns.Resolve(host);
            // Uses the first address that the host name resolves to.
            IPAddress ipAddress = ipHostInfo.AddressList[0];
            IPEndPoint ipe = new IPEndPoint(ipAddress, port);

            socket = new Socket(AddressFamily.InterNetwork,
                         SocketType.Stream, ProtocolType.Tcp);

            // Turns off Nagle's algorithm so that short messages are sent at once.
            socket.NoDelay = true;
            socket.Connect(ipe);

        }

        /// <summary>
        /// Decodes chunks and joins them until the text ends with EOM, which is stripped. If the
        /// server closes first, whatever has arrived is returned. Since code page 1251 uses one
        /// byte per character, decoding each chunk on its own never splits a character.
        /// </summary>
        private string receiveLongServerAnswer()
        {
            string res = "";
            while (true)
            {
                Byte[] bytes = new Byte[4096];
                int bytesRec = socket.Receive(bytes);
                if (bytesRec == 0)
                    break;
                res += (enc1251.GetString(bytes, 0, bytesRec));
                if (res.EndsWith(SocketEngine.EOM))
                {
                    res=res.Substring(0, res.Length - SocketEngine.EOM.Length);
                    break;
                }
            }
            return res;
        }

        /// <summary>
        /// EOS is sent without EOM; the server ends the session and closes the connection, so the
        /// answer is empty.
        /// </summary>
        public string SendBye()
        {
            Byte[] msg = enc1251.GetBytes(SocketEngine.EOS);
            socket.Send(msg);
            string res = receiveLongServerAnswer();
            return res + Environment.NewLine;
        }

        public string Send(string s)
        {
            Byte[] msg = enc1251.GetBytes(s + SocketEngine.EOM);
            socket.Send(msg);
            string res = this.receiveLongServerAnswer();
            // Every reply gets a newline added.
            return res + Environment.NewLine;
        }

        public void Close()
        {
            // Release the socket.
            if (socket != null)
            {
                socket.Shutdown(SocketShutdown.Both);
                socket.Close();
                // Setting socket to null makes a second Close do nothing.
                socket = null;
            }
        }

    }
}
