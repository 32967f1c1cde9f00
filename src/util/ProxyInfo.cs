/*
 * Holds a proxy host, port and credentials and builds a WebProxy from them, with a
 * NetworkCredential made from login and passw.
 */
using System.Net;

namespace CommonLib.util
{
	public class ProxyInfo
	{
		private string addrValue;
		public ProxyInfo(string proxyUrl, int proxyPort, string proxyLogin, string proxyPassw)
		{
			addr = proxyUrl;
			port = proxyPort;
			login = proxyLogin;
			passw = proxyPassw;
		}

		public string addr
		{
			get { return addrValue; }
			set { addrValue = value; }
		}

		private string loginValue;
		public string login
		{
			get { return loginValue; }
			set { loginValue = value; }
		}

		private string passwValue;
		public string passw
		{
			get { return passwValue; }
			set { passwValue = value; }
		}

		private int portValue;
		public int port
		{
			get { return portValue; }
			set { portValue = value; }
		}

		public WebProxy getWebProxy()
		{
			// The WebProxy(string, int) constructor builds the proxy address from the host and the
			// port.
			WebProxy wp = new System.Net.WebProxy(addr, port);
			wp.Credentials = new NetworkCredential(login, passw);
			return wp;
		}
	}
}
