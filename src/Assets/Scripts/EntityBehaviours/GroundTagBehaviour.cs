/*
 * Registers the tag's colliders, then looks up its ground tag by key. When the tag is found, it
 * loads that tag's AprilTag texture from resources onto the tag graphics.
 */
using UnityEngine;

public class GroundTagBehaviour : CollidableElement
{
    public GameObject tagGraphics;

    // Start is called before the first frame update
    private void Start()
    {
        base.Start();

        App.Settings.map.GroundTags.TryGetValue(key, out GroundTagEntity tagEntity);

        if (tagEntity != null)
        {
            // Id is zero-padded to five digits, so Id 7 gives "00007".
            string tag = string.Format("{0}", tagEntity.Id).PadLeft(5, '0');
            Texture2D graphics = Resources.Load<Texture2D>("AprilTags/tag" + tagEntity.Family + "_" + tag);
            tagGraphics.GetComponent<MeshRenderer>().material.mainTexture = graphics;
        }
    }
}
