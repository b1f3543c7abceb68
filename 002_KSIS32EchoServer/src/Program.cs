/*
 * Echoes TCP data on port 13: the main thread accepts clients forever and queues each on the
 * thread pool, whose worker returns every chunk it reads until the peer closes or an error occurs.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KSIS3_2_Echo_Server {
    class Program
    {
        static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Any, 13);

            // Создаем объект хоста для получения его IP-адреса
            IPHostEntry ipHost = Dns.GetHostEntry(Dns.GetHostName());

            listener.Start();

            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Console.WriteLine("Client connected");

                // Queuing keeps the accept loop free, so clients are served in parallel.
                ThreadPool.QueueUserWorkItem(new WaitCallback(ProcessClient), client);
            }
        }

        private static void ProcessClient(object state)
        {
            TcpClient client = state as TcpClient; // Получение переданного потоку объекта
            NetworkStream stream = client.GetStream();
            byte[] buffer = new byte[256];

            while (client.Connected)
            {
                try
                {
                    int numberOfBytesRead = stream.Read(buffer, 0, buffer.Length);
                    // Zero means the peer shut down its side.
                    if (numberOfBytesRead == 0)
                    {
                        break;
                    }
                    // Decoding as UTF-16 is only for logging; the raw bytes are echoed unchanged.
                    Console.WriteLine("Received message: '{0}'", Encoding.Unicode.GetString(buffer, 0, numberOfBytesRead));
                    stream.Write(buffer, 0, numberOfBytesRead);
                }
                catch
                {
                    // Any read or write failure ends the session but still reaches the cleanup
                    // below.
                    break;
                }
            }

            Console.WriteLine("Client disconnected");
            stream.Close();
            client.Close();
        }
    }
}
