using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Backend.Tests.Notifications;

/// <summary>
/// A minimal SMTP server on 127.0.0.1 that takes one message: its envelope recipients and its data.
/// </summary>
public sealed class SmtpCatcher : IDisposable
{
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public Task<(List<string> Recipients, string Data)> Message { get; }

    public SmtpCatcher()
    {
        _listener.Start();
        Message = Receive();
    }

    private async Task<(List<string>, string)> Receive()
    {
        using var client = await _listener.AcceptTcpClientAsync();
        using var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        var recipients = new List<string>();
        var data = new StringBuilder();
        await writer.WriteLineAsync("220 localhost");
        while (await reader.ReadLineAsync() is { } line)
        {
            var command = line.ToUpperInvariant();
            if (command.StartsWith("EHLO") || command.StartsWith("HELO"))
                await writer.WriteLineAsync("250 localhost");
            else if (command.StartsWith("RCPT TO:"))
            {
                recipients.Add(line[8..].Trim().Trim('<', '>'));
                await writer.WriteLineAsync("250 OK");
            }
            else if (command == "DATA")
            {
                await writer.WriteLineAsync("354 End with .");
                while (await reader.ReadLineAsync() is { } body && body != ".")
                    data.Append(body).Append("\r\n");
                await writer.WriteLineAsync("250 OK");
            }
            else if (command == "QUIT")
            {
                await writer.WriteLineAsync("221 Bye");
                break;
            }
            else
                await writer.WriteLineAsync("250 OK");
        }
        return (recipients, data.ToString());
    }

    public void Dispose() => _listener.Stop();
}
