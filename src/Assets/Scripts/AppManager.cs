/*
 * Calls T2Profiler.Print from Unity's quit callback as the application closes.
 */
using UnityEngine;

public class AppManager : MonoBehaviour
{
    void OnApplicationQuit(){
        T2Profiler.Print();
    }
}
