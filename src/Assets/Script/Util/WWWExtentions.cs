/*
 * Reports a WWW request as failed when its error text is non-empty.
 */
using UnityEngine;

internal static class WWWExtentions
{
    public static bool hasError(this WWW www)
    {
        if (www.error != null && www.error != string.Empty)
            return true;

        return false;
    }

}
