using System;
using System.Net.Sockets;
using System.Threading;
using Dahomey.Cbor;
using NetMQ;
using NetMQ.Sockets;

/// <summary>
/// Receives two-frame messages (topic string, then CBOR SessionFrame) on a NetMQ subscriber socket,
/// on a background thread, and hands each decoded frame to the session manager.
/// </summary>
public static class DataInConnector
{
    private static bool closed = true;

    private static string connector_uri;

    private static SubscriberSocket socket;

    private static Thread mailman;

    public static void Start()
    {
        if (App.Settings.dataIn == null)
            return;

        connector_uri = App.Settings.dataIn.GetURI();
        mailman = new Thread(MailmanJob);
        // A background thread does not keep the process alive on exit.
        mailman.IsBackground = true;
        mailman.Start();
    }

    public static void Stop()
    {
        // this also disables the reconnect attempt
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

        // wait for thread to end
        try
        {
            // Blocks until MailmanJob returns. It returns only on shutdown or when creating or
            // connecting the socket fails.
            mailman.Join();
        }
        catch (Exception e)
        {
            AppConsole.LogWarning(e);
        }

        closed = true;
        AppConsole.LogInfo("Data IN Connector: terminated");
    }

    private static void MailmanJob(object obj)
    {
        while (!App.IsShutdown())
        {
            AppConsole.LogInfo("Data IN Connector: initializing...");

            // create TCP socket
            try
            {
                socket = new SubscriberSocket();
                // An empty prefix subscribes to every topic. A SUB socket with no subscription
                // receives nothing.
                socket.Subscribe("");
            } catch (SocketException e)
            {
                AppConsole.LogError("Data IN Connector: " + e.Message);
                return;
            }

            // connect socket
            try
            {
                socket.Connect(connector_uri);
                // closed is cleared only after a successful connect, so Stop does nothing before
                // the first connection.
                closed = false;
            } catch (SocketException e)
            {
                AppConsole.LogError("Data IN Connector: " + e.Message);
                socket.Dispose();
                return;
            }

            AppConsole.LogInfo("Data IN Connector: connected to " + connector_uri);
            // The same timeout also bounds the payload read below.
            TimeSpan waitForTopic = TimeSpan.FromSeconds(5);

            while (!App.IsShutdown())
                try
                {
                    // A timeout returns false, so the loop checks for shutdown at least every 5
                    // seconds.
                    if (socket.TryReceiveFrameString(waitForTopic, out string rawTopic, out bool hasMore))
                    {
                        // if no payload follows the topic
                        if (!hasMore)
                        {
                            AppConsole.LogWarning("Detected partial incoming message, the topic '" + rawTopic + "' was received but no payload appeared to be ready to be read. This should not have happened. We are now losing a topic thus getting out of sync. Investigate.");
                            continue;
                        }
                    }
                    else
                    {
                        // if we have hasMore here, it means that this is a partial message
                        // and that the LAST frame received was a NULL FRAME
                        // due to this there is no way to detect that we have an frame next
                        // in general we will never receive null frames
                        // and if they are missing because of a partial message, then
                        // data will go out of sync.
                        if (hasMore)
                            AppConsole.LogWarning("Detected partial incoming message, the topic could not be received but the socket appears to be ready to read some payload. This should not have happened. Investigate.");
                        continue;
                    }

                    // If ParseTopic returns null, protocol and key are both null and the frame is
                    // still forwarded.
                    var (protocol, key) = CommunicationUtils.ParseTopic(rawTopic) ?? new Tuple<string, string>(null, null);

                    socket.TryReceiveFrameBytes(waitForTopic, out byte[] rawPayload);
                    SessionFrame payload;
                    try
                    {
                        payload = Cbor.Deserialize<SessionFrame>(rawPayload);
                    }
                    catch (Exception e) {
                        // ASCII is used for the log text only, to show the undecodable bytes.
                        var str  = System.Text.Encoding.ASCII.GetString(rawPayload);
                        AppConsole.LogWarning($"Could not decode message, raw data is '{str}'," +
                                             $" the error reads:\n{e}");
                        continue;
                    }

                    if (App.sessionManager != null)
                    {
                        App.sessionManager.AddSessionFrame(protocol, key, payload);
                    }
                }
                catch (Exception e)
                {
                    // Closing the socket from Stop makes the receive throw. On shutdown this ends
                    // the thread; otherwise the inner loop is left and the outer loop reconnects.
                    if (App.IsShutdown()) {
                        AppConsole.LogInfo("Data IN Connector: Mailman: Terminating.");
                        break;
                    }
                    AppConsole.LogError($"Data IN Connector: Mailman: {e}");
                    AppConsole.LogWarning("Data IN Connector: Mailman: Socket was found closed, reconnecting.");
                    break;
                }

            if (App.IsShutdown())
                break;

            // last connection was closed prematurely, wait before reconnecting
            AppConsole.LogWarning("Data IN Connector: Mailman: re-connecting in 5 seconds.");

            // Waits 5 s in 500 ms steps, so a shutdown is noticed within about half a second.
            int waitTimer = 0;
            int waitStep = 500; // in msec
            // docs note that unity's sleep is not very accurate, so let's not be too ambitious with waitStep
            int waitTime = 5 * 1000; // in msec, wait amount
            while (!App.IsShutdown() && waitTimer < waitTime) {
                Thread.Sleep(waitStep);
                waitTimer += waitStep;
            }
        }

        AppConsole.LogInfo("Data IN Connector: thread ended");
    }
}
