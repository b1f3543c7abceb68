using System;
using System.Net.Sockets;
using System.Text;

namespace KSIS3_1_DayTime_Client
{
  class Program
  {
    static void Main(string[] args)
    {
      TcpClient client;
      string serverIP;
      while (true)
      {
        Console.WriteLine("Enter the server IP:");
        serverIP = Console.ReadLine();
        if (serverIP == null)
        {
          return;
        }
        try
        {
          // Port 13 is the daytime service.
          client = new TcpClient(serverIP, 13);
        }
        catch (Exception ex)
        {
          Console.WriteLine(ex.Message);
          continue;
        }
        break;
      }
      var stream = client.GetStream();
      var responce = new byte[256];
      string date = string.Empty;
      // Reads until the server closes the connection, up to 256 bytes, so a reply that arrives in
      // several pieces is read whole.
      int numberOfBytesRead = stream.ReadAtLeast(responce, responce.Length, false);
      // Decodes as UTF-16, so the server must send UTF-16 text.
      date = Encoding.Unicode.GetString(responce, 0, numberOfBytesRead);
      Console.WriteLine("{0}", date);
      stream.Close();
      client.Close();
      Console.ReadLine();
    }
  }
}
