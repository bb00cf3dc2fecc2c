// Replacement for the scripts' WebSocket wrapper plug-in (not served by a registry): the members the
// scripts call, over System.Net.WebSockets.ClientWebSocket.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

public class WebSocket
{
    public Uri mUrl;
    public string error;

    readonly ClientWebSocket socket = new ClientWebSocket();
    readonly ConcurrentQueue<string> messages = new ConcurrentQueue<string>();
    bool connected;

    public WebSocket(Uri url)
    {
        mUrl = url;
    }

    // Yields until the socket is open or has failed.
    public IEnumerator Connect()
    {
        Task task = socket.ConnectAsync(mUrl, CancellationToken.None);
        while (!task.IsCompleted) yield return null;

        if (task.IsFaulted)
        {
            error = task.Exception.InnerException.Message;
            yield break;
        }

        connected = true;
        _ = Receive();
    }

    async Task Receive()
    {
        var buffer = new byte[8192];
        try
        {
            while (true)
            {
                var message = new MemoryStream();
                WebSocketReceiveResult result;
                do
                {
                    result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
                    if (result.MessageType == WebSocketMessageType.Close) throw new IOException("Connection closed by the server");
                    message.Write(buffer, 0, result.Count);
                } while (!result.EndOfMessage);
                messages.Enqueue(Encoding.UTF8.GetString(message.ToArray()));
            }
        }
        catch (Exception e)
        {
            if (connected) error = e.Message;
        }
    }

    public bool IsConnected() => connected;

    public void SendString(string text)
    {
        try
        {
            lock (socket)
                socket.SendAsync(new ArraySegment<byte>(Encoding.UTF8.GetBytes(text)), WebSocketMessageType.Text, true, CancellationToken.None).GetAwaiter().GetResult();
        }
        catch (Exception e)
        {
            error = e.Message;
        }
    }

    // The next received message, or null; never blocks.
    public string RecvString() => messages.TryDequeue(out string message) ? message : null;

    public void Close()
    {
        connected = false;
        socket.Abort();
    }
}
