using System.Net.Sockets;
using NetMQ.Sockets;
using NetMQ;

/// <summary>
/// Publishes topic and CBOR SessionFrame pairs on a NetMQ publisher socket. It connects once in
/// Start and has no reconnect loop, so a failed connect leaves it closed.
/// </summary>
public static class DataOutConnector
{
    private static bool closed = true;

    private static string connector_uri;

    private static PublisherSocket socket;

    public static void Start()
    {
        if (App.Settings.dataOut == null)
            return;

        connector_uri = App.Settings.dataOut.GetURI();

        // The socket below has a send high watermark of 100. Past that a PUB socket drops messages
        // rather than blocking.
        AppConsole.LogInfo("Data OUT Connector: initializing...");

        // create TCP socket
        socket = new PublisherSocket();
        // We may need a different setup for remote connections
        //   having a lower send hwm can help
        //   lower send buffer can help
        socket.Options.SendHighWatermark = 100;

        // connect socket
        try
        {
            socket.Connect(connector_uri);
            closed = false;
        } catch (SocketException e)
        {
            AppConsole.LogError("Data OUT Connector: " + e.Message);
            socket.Dispose();
            return;
        }

        AppConsole.LogInfo("Data OUT Connector: connected to " + connector_uri);
    }

    public static void Stop()
    {
        if (closed)
            return;

        // try to terminate socket
        try
        {
            socket.Disconnect(connector_uri);
            socket.Close();
            socket.Dispose();
        } catch (EndpointNotFoundException)
        {
            // the endpoint is gone: dispose of the socket all the same
            socket.Dispose();
        }

        closed = true;
        AppConsole.LogInfo("Data OUT Connector: terminated");
    }


    public static void SendBlob(string protocol, string key, uint sessionID, byte[] blob, double timestamp)
    {
        // Keeps the topic and payload frames of one message together when several threads send.
        // socket is set only if Start ran with dataOut configured.
        lock (socket)
        {
            var payload = new SessionFrame
            {
                SessionId = sessionID,
                Payload = blob,
                Timestamp = timestamp,
            };
            var rawPayload = payload.Serialize();

            string topic = CommunicationUtils.CompileTopic(protocol, key);
            // The topic is sent as a "more" frame and the payload ends the message, matching the
            // two-frame read in DataInConnector.
            socket.SendMoreFrame(topic).SendFrame(rawPayload, false);
        }
    }
}
