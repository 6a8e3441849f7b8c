/*
 * A background loop accepts SMTP connections and hands each one to its own Serve task. Serve
 * answers every command with a success reply and records the RCPT TO addresses and the DATA body.
 * Finished messages go into a concurrent queue that Of and WaitFor filter by recipient and
 * subject. The first message also completes the Message task. Dispose stops the listener, which
 * ends the accept loop.
 */
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Backend.Tests.Notifications;

/// <summary>
/// A minimal SMTP server on 127.0.0.1 that keeps every message it is sent (one connection after another or at once):
/// its envelope recipients and its data. <see cref="Message"/> is the first one.
/// </summary>
public sealed class SmtpCatcher : IDisposable
{
    /// <summary>
    /// Port 0 lets the operating system choose a free loopback port; Port reads the chosen port
    /// after Start.
    /// </summary>
    private readonly TcpListener _listener = new(IPAddress.Loopback, 0);
    private readonly ConcurrentQueue<(List<string> Recipients, string Data)> _messages = new();
    /// <summary>
    /// RunContinuationsAsynchronously keeps a test awaiting Message from running on the Serve task
    /// that completes it.
    /// </summary>
    private readonly TaskCompletionSource<(List<string> Recipients, string Data)> _first = new(TaskCreationOptions.RunContinuationsAsynchronously);
    public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;
    public Task<(List<string> Recipients, string Data)> Message => _first.Task;

    public SmtpCatcher()
    {
        _listener.Start();
        // The accept loop is started without being awaited and runs for the catcher's lifetime.
        _ = Accept();
    }

    private async Task Accept()
    {
        while (true)
        {
            TcpClient client;
            // Stopping the listener makes the pending accept throw, which ends the loop.
            try { client = await _listener.AcceptTcpClientAsync(); }
            catch (Exception) { return; }
            // Serve is not awaited, so several connections are served at the same time.
            _ = Serve(client);
        }
    }

    private async Task Serve(TcpClient client)
    {
        using var _ = client;
        var stream = client.GetStream();
        var reader = new StreamReader(stream, Encoding.ASCII);
        // SMTP lines end in CRLF. AutoFlush sends each reply as soon as it is written.
        var writer = new StreamWriter(stream, Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
        var recipients = new List<string>();
        // The greeting must come before the client sends anything.
        await writer.WriteLineAsync("220 localhost");
        // A null line means the client closed the connection, which ends the session without QUIT.
        while (await reader.ReadLineAsync() is { } line)
        {
            // Commands are compared in upper case, but the address is cut from the original line,
            // so its case is kept.
            var command = line.ToUpperInvariant();
            if (command.StartsWith("RCPT TO:"))
                recipients.Add(line[8..].Trim().Trim('<', '>'));
            if (command == "DATA")
            {
                await writer.WriteLineAsync("354 End with .");
                var data = new StringBuilder();
                // Body lines are read up to the lone dot, and each is re-terminated with CRLF.
                while (await reader.ReadLineAsync() is { } body && body != ".")
                    data.Append(body).Append("\r\n");
                var message = (recipients, data.ToString());
                _messages.Enqueue(message);
                // Only the first message completes Message; later TrySetResult calls have no
                // effect.
                _first.TrySetResult(message);
                // A new list is started for the next message on the same connection, while the
                // stored tuple keeps the old list.
                recipients = new List<string>();
            }
            else if (command == "QUIT")
            {
                await writer.WriteLineAsync("221 Bye");
                return;
            }
            // This reply also answers the end of a DATA body.
            await writer.WriteLineAsync("250 OK");
        }
    }

    /// <summary>
    /// The messages to this address whose subject is the one given, once there are as many as asked (60 s at most).
    /// </summary>
    public async Task<string[]> WaitFor(string to, string subject, int count = 1)
    {
        // Polls every 100 ms. On timeout it returns what it has, possibly fewer than count, and
        // leaves the judgement to the caller's assertion.
        var until = DateTime.UtcNow.AddSeconds(60);
        string[] found;
        while ((found = Of(to, subject)).Length < count && DateTime.UtcNow < until)
            await Task.Delay(100);
        return found;
    }

    /// <summary>
    /// The recipient must match exactly. The subject must be a whole header line followed by CRLF,
    /// so a longer subject that begins with the same text does not match.
    /// </summary>
    public string[] Of(string to, string subject) =>
        _messages.Where(m => m.Recipients.Contains(to) && m.Data.Contains("Subject: " + subject + "\r\n")).Select(m => m.Data).ToArray();

    public void Dispose() => _listener.Stop();
}
