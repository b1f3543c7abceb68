/*
 * Serves the current UTC time over TCP port 13 on all interfaces. The main loop blocks on each
 * connection and queues the client to the thread pool, where the worker sends one text reply and
 * closes the connection.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KSIS3_1_DayTime
{
    class Program
    {
        private static void ProcessClient(object state)
        {
            TcpClient tcpClient = state as TcpClient;
            NetworkStream networkStream = tcpClient.GetStream();
            // Day and month are full names, day two digits, year four digits, time in 24-hour
            // form.
            string responseString = String.Format("{0:dddd}, {0:MMMM} {0:dd}, {0:yyyy} {0:HH}:{0:mm}:{0:ss}-GMT", DateTime.UtcNow);
            // Encoding.Unicode is UTF-16 little-endian, two bytes per character, so clients must
            // decode it the same way.
            byte[] answer = Encoding.Unicode.GetBytes(responseString);
            try
            {
                networkStream.Write(answer, 0, answer.Length);
                Console.WriteLine("Message '{0}' sended", responseString);
            }
            catch
            {
                // The client reset the connection before the reply was written; only it is lost.
            }
            // Runs whether or not the write threw.
            networkStream.Close();
            tcpClient.Close();
        }

        static void Main(string[] args)
        {
            TcpListener server = new TcpListener(IPAddress.Any, 13);
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());

            server.Start();

            while (true)
            {                                          
                TcpClient client = server.AcceptTcpClient();                                    
                Console.WriteLine("Client connected");                
                ThreadPool.QueueUserWorkItem(ProcessClient, client);
            }
        }
    }
}
