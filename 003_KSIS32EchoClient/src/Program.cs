using System;
using System.Text;
using System.Net.Sockets;

namespace KSIS3_2_Echo_Client
{
    class Program
    {
        static void Main(string[] args)
        {
            TcpClient client;

            while (true)
            {
                Console.WriteLine("Enter the server IP:");
                string ipAddress = Console.ReadLine();
                if (ipAddress == null)
                {
                    return;
                }
                try
                {
                    // The loop exits only after a successful connect, so client is always assigned
                    // below.
                    client = new TcpClient(ipAddress, 13);
                    break;
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }

            Console.WriteLine("Connection successfully");
            NetworkStream netStream = client.GetStream();

            while (client.Connected)
            {
                try
                {
                    string message;
                    // Empty lines are never sent. At end of input ReadLine returns null, GetBytes
                    // then throws, and the catch ends the session.
                    do
                    {
                        message = Console.ReadLine();
                    }
                    while (message == "");
                    
                    // UTF-16 encoding uses two bytes per char, and the server must decode with the
                    // same encoding.
                    byte[] dataFromUser = Encoding.Unicode.GetBytes(message);
                    netStream.Write(dataFromUser, 0, dataFromUser.Length);


                    // The reply buffer is sized to the bytes just sent, because an echo server
                    // returns the same bytes, so "hi" gives 4 bytes out and 4 bytes read back. They may
                    // come back in several pieces, so ReadExactly waits for all of them.
                    byte[] dataFromServer = new byte[dataFromUser.Length];
                    netStream.ReadExactly(dataFromServer, 0, dataFromServer.Length);
                    string answerFromServer = Encoding.Unicode.GetString(dataFromServer, 0, dataFromServer.Length);
                    Console.WriteLine("{0}", answerFromServer);
                }
                catch
                {
                    break;
                }
            }
            netStream.Close();
            client.Close();
            
        }
    }
}
