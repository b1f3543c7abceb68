/*
 * Runs four console programs as child processes through the dotnet host and checks them end to end
 * over TCP port 13 on the loopback address. Start launches a program with redirected input and
 * output and gathers each printed line into a shared list. StartServer then waits until the port
 * accepts connections. RunClient feeds lines to a client, closes its input and returns what it
 * printed, while WaitFor polls a server's list until a condition holds. Each test starts a server,
 * drives clients against it and kills the server in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using Xunit;

// Both servers bind port 13; tests in one class never run at the same time.
public class ProgramTests
{
    static Process Start(string program, List<string> output)
    {
        var process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, program + ".dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
        });
        // Null Data marks the end of the stream and is skipped; the lock is needed because events
        // arrive on another thread while the test reads the same list.
        process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (output) output.Add(e.Data); };
        process.BeginOutputReadLine();
        return process;
    }

    static Process StartServer(string program, List<string> output)
    {
        var server = Start(program, output);
        // Probes every 100 ms; once attempt reaches 100 the filter stops matching and the
        // SocketException fails the test, after about ten seconds.
        for (int attempt = 0; ; attempt++)
        {
            try
            {
                new TcpClient("127.0.0.1", 13).Close();
                return server;
            }
            catch (SocketException) when (attempt < 100)
            {
                Thread.Sleep(100);
            }
        }
    }

    static List<string> RunClient(string program, params string[] input)
    {
        var output = new List<string>();
        using var client = Start(program, output);
        foreach (string line in input)
        {
            client.StandardInput.WriteLine(line);
        }
        // Closing input gives the client end of input right after the last line.
        client.StandardInput.Close();
        // Fails the test if the client is still running after ten seconds.
        Assert.True(client.WaitForExit(10000));
        client.WaitForExit(); // waits for the last output lines too
        return output;
    }

    static void WaitFor(List<string> output, Func<List<string>, bool> done)
    {
        Assert.True(SpinWait.SpinUntil(() => { lock (output) return done(output); }, 10000), string.Join("\n", output));
    }

    [Fact]
    public void DayTimeClientPrintsServerDate()
    {
        var serverOutput = new List<string>();
        using var server = StartServer("001_KSIS31DayTime", serverOutput);
        try
        {
            // Clients that reset the connection at once must not end the server.
            for (int i = 0; i < 20; i++)
            {
                var reset = new TcpClient("127.0.0.1", 13) { LingerState = new LingerOption(true, 0) };
                reset.Close();
            }
            // End of input at the prompt ends the client.
            Assert.Equal(new[] { "Enter the server IP:" }, RunClient("004_KSIS31DayTimeClient"));
            // Expected output is prompt, error text for the unresolvable host, prompt again, then
            // the date.
            var output = RunClient("004_KSIS31DayTimeClient", "nosuchhost.invalid", "127.0.0.1", "");

            Assert.Equal(4, output.Count);
            Assert.Equal(new[] { "Enter the server IP:", "Enter the server IP:" }, new[] { output[0], output[2] });
            Assert.NotEmpty(output[1]);
            // The date must be within a minute of UTC now, so this also checks the server reports
            // UTC time.
            DateTime date = DateTime.ParseExact(output[3], "dddd, MMMM dd, yyyy HH:mm:ss'-GMT'", CultureInfo.CurrentCulture);
            Assert.InRange(date, DateTime.UtcNow.AddMinutes(-1), DateTime.UtcNow.AddMinutes(1));
            // Uses the exact date text the client printed, so the server must log the same string
            // it sent.
            WaitFor(serverOutput, lines => lines.Contains($"Message '{output[3]}' sended"));
            Assert.Contains("Client connected", serverOutput);
        }
        finally
        {
            server.Kill();
        }
    }

    [Fact]
    public void EchoClientGetsBackEachLine()
    {
        var serverOutput = new List<string>();
        // Ten characters repeated 30 times gives 300.
        string longLine = string.Concat(Enumerable.Repeat("abcdefghij", 30));
        using var server = StartServer("002_KSIS32EchoServer", serverOutput);
        try
        {
            Assert.Equal(new[] { "Enter the server IP:" }, RunClient("003_KSIS32EchoClient"));
            var output = RunClient("003_KSIS32EchoClient", "nosuchhost.invalid", "127.0.0.1", "hello", "", "Привет, мир", longLine, "short");

            // Index 1 is the resolve error, checked only as non-empty; the empty input line
            // produces no output line here.
            Assert.Equal(new[] { "Enter the server IP:", "Enter the server IP:", "Connection successfully", "hello", "Привет, мир", longLine, "short" },
                output.Where((line, index) => index != 1));
            Assert.NotEmpty(output[1]);
            // The readiness check connected once too, so the client's own disconnect is the second.
            WaitFor(serverOutput, lines => lines.Count(line => line == "Client disconnected") == 2);
            // The server reads at most 256 bytes at a time, so the long line arrives in pieces.
            Assert.Equal("hello" + "Привет, мир" + longLine + "short",
                string.Concat(serverOutput.Where(line => line.StartsWith("Received message: '")).Select(line => line[19..^1])));
        }
        finally
        {
            server.Kill();
        }
    }
}
