/*
 * Provides one shared enumerator over no items: MoveNext is always false, Reset does nothing, and
 * Current is null.
 */
using System.Collections;

public sealed class EmptyEnumerator : IEnumerator
{
    public static readonly EmptyEnumerator Empty = new EmptyEnumerator();

    public bool MoveNext()
    {
        return false;
    }

    public void Reset() {}

    public object Current
    {
        get { return null; }
    }
}
