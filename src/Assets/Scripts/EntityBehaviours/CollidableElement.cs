/*
 * Gives a game object a key and registers each of its colliders under that key in a map-wide
 * dictionary, so that collisions can be reported to subclasses by key through OnCollision.
 * LockFrame and ReleaseFrame send a freeze request for this key, with Frozen set to true and
 * false.
 */
using UnityEngine;

public class CollidableElement : MonoBehaviour
{
    public string key;
    public Collider[] colliders;

    protected void Start()
    {
        // A collider that is already registered is overwritten with this key.
        foreach (var c in colliders) {
            App.Settings.map._colliders[c.gameObject] = key;
        }
    }

    private void OnCollisionEnter(Collision collision)
    {
        // An unregistered object only produces a warning, and objects with a few specific scene
        // names are skipped.
        if (App.Settings.map._colliders.TryGetValue(collision.gameObject, out string otherObjectKey))
        {
            OnCollision(otherObjectKey);
        }
        else if (collision.gameObject.name != "Mayor" && collision.gameObject.name != "Exterior" &&
                 collision.gameObject.name != "Terrain" &&
                 !collision.gameObject.name.Contains("Ground Check"))
        {
            AppConsole.LogWarning(key + " collided with an UNKNOWN object named " + collision.gameObject.name);
        }
    }

    public void LockFrame()
    {
        FrameFreezeRequestMessage msg = new FrameFreezeRequestMessage
        {
            Key = key, Frozen = true
        };
        byte[] payload = msg.Serialize();

        ControlOutConnector.SendAsync("frame", "freeze", payload);
    }

    public void ReleaseFrame()
    {
        FrameFreezeRequestMessage msg = new FrameFreezeRequestMessage
        {
            Key = key, Frozen = false
        };
        byte[] payload = msg.Serialize();

        ControlOutConnector.SendAsync("frame", "freeze", payload);
    }

    protected virtual void OnCollision(string otherObjectKey)
    {
    }
}
