/*
 * An IEnumerator with no elements: MoveNext always returns false, so any loop or coroutine over it
 * ends at once and Current is never read.
 */
using System.Collections;

public class EmptyEnumerator : IEnumerator
{
    public System.Object Current;

    System.Object IEnumerator.Current
    {
        get
        {
            return Current;
        }
    }

    public void Dispose()
    {}

    public bool MoveNext()
    {
        return false;
    }

    public void Reset()
    {}
}
