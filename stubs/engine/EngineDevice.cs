// Plain stand-in for the console's engine, the device that SolvaVex's network panel asks for its
// address and tells the console's new address. It answers on a UDP port of this machine:
// "GET ADDRESS" with its address, and "SET ADDRESS <console address> <mask>" with "OK", after
// which its address is the console's address + 1. Anything else gets no reply.
// Start: mono EngineStandIn.exe <port> <engine address>
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Stubs.Engine
{
    public sealed class EngineDevice : IDisposable
    {
        private readonly UdpClient m_socket;
        private readonly Thread m_thread;

        public EngineDevice(int port, string address)
        {
            Address = address;
            m_socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            m_thread = new Thread(Serve) { IsBackground = true };
            m_thread.Start();
        }

        public string Address { get; private set; }

        public static void Main(string[] args)
        {
            using (new EngineDevice(int.Parse(args[0]), args[1]))
            {
                Thread.Sleep(Timeout.Infinite);
            }
        }

        private void Serve()
        {
            try
            {
                while (true)
                {
                    IPEndPoint console = null;
                    string[] request = Encoding.ASCII.GetString(m_socket.Receive(ref console)).Trim().Split(' ');
                    string reply = null;

                    if (request.Length == 2 && request[0] == "GET" && request[1] == "ADDRESS")
                    {
                        reply = Address;
                    }
                    else if (request.Length == 4 && request[0] == "SET" && request[1] == "ADDRESS")
                    {
                        byte[] console_address = IPAddress.Parse(request[2]).GetAddressBytes();
                        console_address[3]++;
                        Address = new IPAddress(console_address).ToString();
                        reply = "OK";
                    }

                    if (reply != null)
                    {
                        byte[] datagram = Encoding.ASCII.GetBytes(reply);
                        m_socket.Send(datagram, datagram.Length, console);
                    }
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
        }

        public void Dispose()
        {
            m_socket.Close();
        }
    }
}
