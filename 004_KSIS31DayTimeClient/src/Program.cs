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
      // A single Read returns whatever has arrived so far, up to 256 bytes; a longer or split
      // reply is cut short.
      int numberOfBytesRead = stream.Read(responce, 0, responce.Length);
      // Decodes as UTF-16, so the server must send UTF-16 text.
      date = Encoding.Unicode.GetString(responce, 0, numberOfBytesRead);
      Console.WriteLine("{0}", date);
      stream.Close();
      client.Close();
      Console.ReadLine();
    }
  }
}
