/*
 * Tracks open closables in a static list in the order they were shown. OnShow appends and OnHide
 * removes the first match. CloseTopmost closes the last one added, or quits the application when
 * none are open.
 */
using System.Collections.Generic;
using UnityEngine;

public static class IClosableExtentions 
{
    public static void OnShow(this IClosable closable)
    {
        Closable.AllOpen.Add(closable);
    }

    public static void OnHide(this IClosable closable)
    {
        Closable.AllOpen.Remove(closable);
    }
}


public static class Closable
{
    /// <summary>
    /// Add allows the same closable to appear more than once.
    /// </summary>
    public static List<IClosable> AllOpen = new List<IClosable>();

    public static void CloseTopmost()
    {
        if (AllOpen.Count > 0)
        {
            AllOpen[AllOpen.Count - 1].Close();
        }
        else
        {
            Application.Quit();
        }
    }
}
