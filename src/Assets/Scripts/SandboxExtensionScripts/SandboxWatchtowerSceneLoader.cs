using UnityEngine;

public class SandboxWatchtowerSceneLoader : SandboxMainSceneLoader
{

    // Start is called before the first frame update
    private void Start()
    {
        // Unity calls this Start, which does nothing beyond the base loader's start-up.
        base.Start();
    }
}
