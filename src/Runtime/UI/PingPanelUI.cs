/*
 * Once the app is ready, sends the current level time out every five seconds. When the pong comes
 * back carrying that time, the round trip is shown in milliseconds; the pong callback only stores
 * the decoded message and Update consumes it.
 */
using System;
using Dahomey.Cbor.Attributes;
using UnityEngine;
using UnityEngine.UI;

public class PingPanelUI : MonoBehaviour
{
    public Text pingText;

    private readonly float pingPeriod = 5.0f;

    private float deltaT;

    private FloatMessage inPingMsg;
    private FloatMessage outPingMsg;

    private bool initialized;

    private void Setup()
    {
        outPingMsg = new FloatMessage();

        // Starting at the full period makes the first ping go out on the first ready frame.
        deltaT = pingPeriod;
        initialized = true;
    }

    void OnPong(string protocol, string key, byte[] payload)
    {
        if (protocol == "network" && key == "pong" )
        {
            inPingMsg = Dahomey.Cbor.Cbor.Deserialize<FloatMessage>(payload);
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (App.status == App.AppStatus.READY && !initialized)
        {
            Setup();
        }

        if (!initialized)
        {
            return;
        }

        if (inPingMsg != null)
        {
            // Example: sent at 12.000 s and handled at 12.045 s gives 45 ms.
            float ping = Time.timeSinceLevelLoad - inPingMsg.Value;
            pingText.text = $"Ping: {Math.Round(ping * 1000.0f, 2)} ms";
            inPingMsg = null;
        }

        deltaT += Time.deltaTime;
        if (deltaT < pingPeriod)
        {
            return;
        }

        outPingMsg.Value = Time.timeSinceLevelLoad;
        var data = outPingMsg.Serialize();
    
        ControlOutConnector.SendAsync("network", "ping", data, OnPong);
        deltaT = 0.0f;
    }
}
