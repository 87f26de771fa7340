/*
 * Checks task immediately, then once per yielded step until it returns true; a task already true
 * ends the enumerator without yielding.
 */
using System;
using System.Collections;
using System.Collections.Generic;

class AsyncUtils
{
    public static IEnumerator UntilDone(Func<bool> task)
    {
        bool done = task();
        while (!done)
        {
            yield return null;
            done = task();
        }
    }
}
