/*
 * Wraps WeakReference so that Target is read and written as T, and reading casts the stored object
 * back to T.
 */
using System;

public class WeakReferenceGeneric<T> : WeakReference
{
    public WeakReferenceGeneric(T target)
        : base((object)target) { }
    public WeakReferenceGeneric(T target, bool trackResurrection)
        : base((object)target, trackResurrection) { }

    public virtual new T Target
    {
        get { return (T)base.Target; }
        set { base.Target = (object)value; }
    }
}
