using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using WebSocketClient;
using Xunit;

// The second connection waits for the viewer's text messages (stop, session id, UDP) with
// RecieveDataAsString; the legacy client is built without its constructor, which reads App and connects.
public class WebSocketTextTests
{
    [Fact]
    public void TextWaitEndsWhenTheSocketClosesAfterTheQueuedMessages()
    {
        // Uninitialised objects have null fields, so the private text queue is set by reflection.
        JALVERAWebSocketClient client = (JALVERAWebSocketClient)FormatterServices.GetUninitializedObject(typeof(JALVERAWebSocketClient));
        ConcurrentQueue<string> texts = new ConcurrentQueue<string>();
        texts.Enqueue("45");
        typeof(JALVERAWebSocketClient).GetField("_textMessageQueue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, texts);
        client.isConnected = false;

        // A message queued before the socket closed is still delivered.
        Assert.Equal("45", client.RecieveDataAsString(0));

        // With the queue empty and the socket closed, the wait must throw SocketException instead
        // of blocking; the task and the 5-second race turn a hang into a failure.
        Task<string> wait = Task.Run(() => client.RecieveDataAsString(0));
        Assert.True(Task.WhenAny(wait, Task.Delay(TimeSpan.FromSeconds(5))).Result == wait, "the wait for a text message did not end after the socket closed");
        Assert.IsType<SocketException>(wait.Exception.InnerException);
    }
}
