/*
 * Holds the state for one connection: its socket, a fixed receive buffer sized by BUFFER_SIZE, and
 * a growing stream of data received so far.
 */
using System.Net.Sockets;

namespace TcpClientTester
{
    class ClientSoc
    {
        public Socket Socket;

        public byte[] ReceiveBuffer;

        public System.IO.MemoryStream ReceivedData;

        public ClientSoc(Socket soc)
        {
            Socket = soc;
            ReceiveBuffer = new byte[Properties.Settings.Default.BUFFER_SIZE];
            ReceivedData = new System.IO.MemoryStream();
        }
    }
}
