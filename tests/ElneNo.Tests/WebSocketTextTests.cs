using System;
using System.Collections.Concurrent;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using WebSocketClient;
using WebSocketClient_Con2;
using Xunit;

// The second connection waits for the viewer's text messages (stop, session id, UDP) with
// RecieveDataAsString; the legacy clients are built without their constructors, which read App and connect.
public class WebSocketTextTests
{
    [Fact]
    public void TextWaitEndsWhenTheSocketClosesAfterTheQueuedMessages()
    {
        JALVERAWebSocketClient client = (JALVERAWebSocketClient)FormatterServices.GetUninitializedObject(typeof(JALVERAWebSocketClient));
        ConcurrentQueue<string> texts = new ConcurrentQueue<string>();
        texts.Enqueue("45");
        typeof(JALVERAWebSocketClient).GetField("_textMessageQueue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, texts);
        client.isConnected = false;

        Assert.Equal("45", client.RecieveDataAsString(0));

        Task<string> wait = Task.Run(() => client.RecieveDataAsString(0));
        Assert.True(Task.WhenAny(wait, Task.Delay(TimeSpan.FromSeconds(5))).Result == wait, "the wait for a text message did not end after the socket closed");
        Assert.IsType<SocketException>(wait.Exception.InnerException);
    }

    [Fact]
    public void SecondClientTextWaitEndsWhenTheSocketCloses()
    {
        JALVERAWebSocketClient_Con2 client = (JALVERAWebSocketClient_Con2)FormatterServices.GetUninitializedObject(typeof(JALVERAWebSocketClient_Con2));
        typeof(JALVERAWebSocketClient_Con2).GetField("_textMessageQueue2", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(client, new ConcurrentQueue<string>());
        client.isConnected2 = false;

        Task<string> wait = Task.Run(() => client.RecieveDataAsString(0));
        Assert.True(Task.WhenAny(wait, Task.Delay(TimeSpan.FromSeconds(5))).Result == wait, "the wait for a text message did not end after the socket closed");
        Assert.IsType<SocketException>(wait.Exception.InnerException);
    }
}
