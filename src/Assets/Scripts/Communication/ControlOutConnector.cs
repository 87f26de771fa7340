/*
 * Sends control requests to the engine over one ZeroMQ request socket owned by a background
 * "mailman" thread. SendAsync may be called from any thread: it queues the request and signals the
 * thread. The thread sends queued requests strictly one after another, waits for each reply,
 * without limit or up to a per-request timeout, and invokes the callback on that same thread. If
 * the socket fails, the thread waits five seconds and reconnects, until App reports termination.
 */
using System;
using NetMQ;
using System.Threading;
using System.Collections.Generic;
using System.Collections.Concurrent;
using NetMQ.Sockets;

/// <summary>
/// Timeout is in seconds, and a negative value waits for the reply without limit. Callback gets the
/// reply topic split into protocol and key plus the payload. TimeoutCallback runs instead when a
/// timed wait expires.
/// </summary>
public class ControlOutRequest
{
    public string Topic { get; set; }
    public byte[] Data { get; set; }
    public Action<string, string, byte[]> Callback { get; set; }
    public int Timeout { get; set; } = -1;
    public Action TimeoutCallback {get; set;}
}


public static class ControlOutConnector
{
    static string connector_uri;

    /// <summary>
    /// Counts replies handed to callbacks; EverHeardFrom uses it to tell whether the engine has
    /// ever answered.
    /// </summary>
    static int total_messages_received = 0;
    
    static RequestSocket socket;

    /// <summary>
    /// Stays true until a connection succeeds, so Stop does nothing before the mailman has
    /// connected.
    /// </summary>
    static bool closed = true;
    static Thread mailman;
    static readonly ConcurrentQueue<ControlOutRequest> requests = new ConcurrentQueue<ControlOutRequest>();
    
    /// <summary>
    /// Auto-reset, so several SendAsync calls before the thread wakes collapse into one wake-up.
    /// Nothing is lost, because the inner loop drains the whole queue.
    /// </summary>
    static readonly AutoResetEvent condition = new AutoResetEvent(false);
    /// <summary>
    /// The wait ends after one second even without a signal, so the loop re-checks
    /// App.IsTerminated() at least that often while idle.
    /// </summary>
    static readonly TimeSpan conditionTimeout = new TimeSpan(0, 0, 0, 1);
    
    public static void Start()
    {
        connector_uri = "tcp://" + 
            App.Settings.engineHostname + ":" + 
            $"{App.Settings.connectorControlOutPort}";

        // initiate mailman thread to handle incoming and outgoing messages
        mailman = new Thread(MailmanJob) { IsBackground = true };
        mailman.Start();
    }

    public static void Stop()
    {
        if (closed) return;

        // Dispose the socket
        try {
            socket.Disconnect(connector_uri);
            socket.Close();
            socket.Dispose();
        } catch (EndpointNotFoundException) { socket.Dispose(); }

        // Wait for the thread, just in case.
        try {
            AppConsole.LogInfo("Joining MAILMAN thread");
            // The thread leaves its loops once App.IsTerminated() is true, so Join returns after
            // termination has been set.
            mailman.Join();
        } catch (Exception){ }

        closed = true;

        AppConsole.LogInfo("Control OUT Connector: terminated");
    }

    public static void SendAsync(string protocol, string key, byte[] data, 
                                 Action<string, string, byte[]> callback=null,
                                 int timeout=-1, 
                                 Action timeoutCallback=null)
    {
        var req = new ControlOutRequest() {
            Topic = CommunicationUtils.CompileTopic(protocol, key),
            Data = data,
            Callback = callback,
            Timeout = timeout,
            TimeoutCallback = timeoutCallback
        };
        requests.Enqueue(req);
        // Wakes the mailman at once instead of after its one-second wait.
        condition.Set();
    }

    public static bool EverHeardFrom()
    {
        return total_messages_received > 0;
    }

    static void MailmanJob(object obj)
    {
        while (!App.IsTerminated())
        {
            AppConsole.LogInfo("Control OUT Connector: initializing...");

            // initialize this thread's communication interface with NetMQ
            try
            {
                socket = new RequestSocket();
            } catch (Exception e) {
                AppConsole.LogError("Control OUT Connector: " + e.Message);
                return;
            }

            // At most 100 incoming messages are queued on the socket.
            socket.Options.ReceiveHighWatermark = 100;
            // a request whose reply timed out must not block the next one, nor take its reply
            socket.Options.Relaxed = true;
            socket.Options.Correlate = true;
            try
            {
                socket.Connect(connector_uri);
                closed = false;
            } catch (Exception e) {
                AppConsole.LogError("Control OUT Connector: " + e.Message);
                socket.Dispose();
                return;
            } 
            AppConsole.LogInfo("Control OUT Connector: connected to " + connector_uri);

            while (!App.IsTerminated())
            {
                try
                {
                    // send out requests immediatelly and process responses immediatelly
                    while (requests.Count > 0)
                    {
                        // request
                        requests.TryDequeue(out var request);

                        // send the request immediatelly
                        socket.SendMoreFrame(request.Topic).SendFrame(request.Data);
                        
                        // get the reply
                        string topic;
                        byte[] message;
                        // A negative timeout blocks on both reply frames.
                        if (request.Timeout < 0)
                        {
                            topic = socket.ReceiveFrameString();
                            message = socket.ReceiveFrameBytes();
                        }
                        else 
                        {
                            // The timeout applies to each of the two frames separately, so a
                            // request with Timeout 4 can wait up to 8 seconds.
                            var timeout = TimeSpan.FromSeconds(request.Timeout);
                            if (!socket.TryReceiveFrameString(timeout, out topic))
                            {
                                // A timed-out request is dropped without its Callback, and the
                                // loop moves on to the next queued request.
                                request.TimeoutCallback?.Invoke();
                                continue;
                            }
                            if (!socket.TryReceiveFrameBytes(timeout, out message))
                            {
                                request.TimeoutCallback?.Invoke();
                                continue;
                            }
                        }

                        // process the incoming message here (there might be no incoming message)
                        var (protocol, key) = CommunicationUtils.ParseTopic(topic);
                        request.Callback?.Invoke(protocol, key, message);
                        total_messages_received += 1;
                    }

                    // wait a bit for a condition
                    condition.WaitOne(conditionTimeout);
                }
                catch(Exception e)
                {
                    // Either branch leaves the inner loop. The outer loop then stops on
                    // termination, or else waits and builds a new socket.
                    if (App.IsTerminated())
                    {
                        AppConsole.LogInfo("Control OUT Connector: Mailman: Terminating.");
                        break;
                    } else {
                        AppConsole.LogError("Control OUT Connector: Mailman: " + e.ToString());
                        AppConsole.LogWarning("Control OUT Connector: Mailman: " +
                                              "Socket was found closed, reconnecting.");
                        break;
                    }
                }
            }

            if (App.IsTerminated()) break;

            AppConsole.LogWarning("Control OUT Connector: Mailman: re-connecting in 5 seconds.");
            // Sleeps in ten 500 ms steps and checks termination between them, so shutdown is not
            // held up for the full five seconds.
            int time = 0;
            var sleep_time = 500; // Sleep for 500 milliseconds which is 0.5 seconds.
            var max_sleep_time = 5000; // Seconds in milliseconds.
            while (!App.IsTerminated() && time < max_sleep_time) { // NOTE: break out of sleep if app terminates.
                System.Threading.Thread.Sleep(sleep_time); // Sleep for 500 milliseconds which is 0.5 seconds.
                time += sleep_time;
            }
        }

        AppConsole.LogInfo("Control OUT Connector: thread ended");
    }
}
