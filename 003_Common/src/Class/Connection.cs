/*
 * Wraps a socket for text exchange. loop keeps calling GetData while Connected is true, and each
 * received byte is appended to the Data buffer; reading Data returns what has arrived and clears
 * it. Connected and Data share one lock object, and the socket uses another.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Net.Mail;
using System.Windows.Forms;

namespace Common.Class
{
    public class Connection : ScriptedClass
    {
        Socket socket;
        public string Address
        {
            get;
            set;
        }
        public Socket Socket
        {
            get
            {
                lock (lockSock)
                {
                    return socket;
                }
            }
            set
            {
                lock (lockSock)
                {
                    socket = value;
                }
            }
        }
        public void Send(string _data)
        {
            ASCIIEncoding asen = new ASCIIEncoding();
            // The text is encoded as ASCII, so characters outside that range are not sent as
            // themselves.
            Socket.Send(asen.GetBytes(_data));
        }

        public void loop()
        {

            while (Connected)
            {
                GetData();
            }
        }

        public void GetData()
        {
            try
            {
                Byte[] receiveData = new byte[100];
                // Reads at most 100 bytes per call, and each byte becomes one char, matching the
                // ASCII used by Send.
                int bytes = Socket.Receive(receiveData);
                // No bytes: the peer closed the connection.
                if (bytes == 0)
                    Disconnect();
                for (int i = 0; i < bytes; i++)
                {
                    Data += Convert.ToChar(receiveData[i]);
                }
            }
            catch
            {
                // Any receive error clears Connected, which ends loop.
                Connected = false;
            }
        }
        public void Disconnect()
        {
            // Shutdown runs only while still connected; close and dispose run whenever a socket is
            // set.
            if (Connected)
            {
                Connected = false;
                Socket.Disconnect(false);
            }
            // A failed receive has already ended the connection; its socket is released here too.
            if (Socket != null)
            {
                Socket.Close();
                Socket.Dispose();
            }
        }
        string lockit = "lock";
        string lockSock = "lockSock";
        bool connected = true;
        string data = "";
        public bool Connected
        {
            get
            {
                lock (lockit)
                {
                    return connected;
                }
            }
            set
            {
                lock (lockit)
                {
                    connected = value;
                }
            }
        }
        public string Data
        {
            get
            {
                lock (lockit)
                {
                    // Reading empties the buffer, so each arrival is returned once. Data += in
                    // GetData reads through this getter, which empties the buffer, then stores the
                    // combined text, so nothing is lost.
                    string d = data;
                    data = "";
                    return d;
                }
            }
            set
            {
                lock (lockit)
                {
                    data = value;
                }
            }
        }

    }
}
