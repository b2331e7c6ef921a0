/*
 * Routes named events from a sender to lists of handlers, all kept in one shared instance. Each
 * event name maps to a dictionary keyed by the watched object, and the center itself stands for
 * "any sender". RaiseEvent first runs the list registered for the given sender, then the
 * any-sender list. Lists that a raise is looping over are recorded in invokingHandles, and
 * AddObserver and RemoveObserver swap in a copy instead of editing such a list. Lists emptied by
 * removal stay in place until CleanList prunes them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EventCenter
{
    public static readonly EventCenter instance = new EventCenter();
    /// <summary>
    /// Maps an event name to a watched object (or this center, for any sender) and then to its
    /// handlers in registration order. The center holds references to these objects and delegates
    /// until they are removed.
    /// </summary>
    private Dictionary<string, Dictionary<object, List<Action<object, object>>>> eventList = new Dictionary<string, Dictionary<object, List<Action<object, object>>>>();
    /// <summary>
    /// Holds the lists whose handlers are being called right now; a list in here must not change
    /// length, so edits go to a copy.
    /// </summary>
    private HashSet<List<Action<object, object>>> invokingHandles = new HashSet<List<Action<object, object>>>();

    public void RaiseEvent(string eventName, object sender = null, object parameter = null)
    {
        if (string.IsNullOrEmpty(eventName))
        {
            Debug.LogError("EventName should not be empty!");
            return;
        }

        // An event that nobody has observed is ignored without any log.
        if (!eventList.ContainsKey(eventName)) return;

        Dictionary<object, List<Action<object, object>>> observerHandleList = eventList[eventName];

        // Call sender's actions
        if (sender != null && observerHandleList.ContainsKey(sender))
        {
            List<Action<object, object>> handleList = observerHandleList[sender];

            // Marking makes AddObserver and RemoveObserver edit a copy of this list rather than
            // the one being looped over.
            bool marked = invokingHandles.Add(handleList);
            // The loop reads Count on each pass, but a marked list is never edited in place, so
            // its length stays fixed while the handlers run.
            for (int i = 0; i < handleList.Count; i++)
            {
                handleList[i](sender, parameter);
            }
            // A nested raise over the same list leaves the mark to the outer loop that set it.
            if (marked) invokingHandles.Remove(handleList);
        }

        // Call all actions
        if (observerHandleList.ContainsKey(this))
        {
            // Any-sender handlers run after the sender's own, including when sender is null, so a
            // handler registered in both places is called twice.
            List<Action<object, object>> handleList = observerHandleList[this];

            bool marked = invokingHandles.Add(handleList);
            for (int i = 0; i < handleList.Count; i++)
            {
                handleList[i](sender, parameter);
            }
            if (marked) invokingHandles.Remove(handleList);
        }
    }

    public void AddObserver(string eventName, Action<object, object> handle, object observableObject = null)
    {
        if (string.IsNullOrEmpty(eventName))
        {
            Debug.LogError("EventName should not be empty!");
            return;
        }
        if (handle == null)
        {
            Debug.LogError("Handle should not be null!");
            return;
        }
        // Add new eventName to list
        if (!eventList.ContainsKey(eventName))
        {
            eventList.Add(eventName, new Dictionary<object, List<Action<object, object>>>());
        }

        // Get listened objects
        Dictionary<object, List<Action<object, object>>> observerHandleList = eventList[eventName];
        // A null observableObject registers for every sender, and the handler is stored under this
        // center as the key.
        object listenObj = (observableObject != null) ? observableObject : this;

        // Add Observer to started-listened objects
        if (!observerHandleList.ContainsKey(listenObj))
        {
            observerHandleList.Add(listenObj, new List<Action<object, object>>());
        }

        // Add handle
        List<Action<object, object>> handleList = observerHandleList[listenObj];
        // Delegate equality decides duplicates, so adding the same method on the same target a
        // second time is ignored.
        if (!handleList.Contains(handle))
        {
            if (invokingHandles.Contains(handleList))
            {
                // This is copy-on-write: the running loop keeps iterating the unchanged original,
                // and later raises find the copy that holds the new handler.
                observerHandleList[listenObj] = handleList = new List<Action<object, object>>(handleList);
            }
            handleList.Add(handle);
        }
    }

    public void RemoveObserver(string eventName, Action<object, object> handle, object observableObject = null)
    {
        if (string.IsNullOrEmpty(eventName))
        {
            Debug.LogError("EventName should not be empty!");
            return;
        }
        if (handle == null)
        {
            Debug.LogError("Handle should not be null!");
            return;
        }
        // EventName does not exist
        if (!eventList.ContainsKey(eventName))
        {
            return;
        }

        // Get listened objects
        Dictionary<object, List<Action<object, object>>> observerHandleList = eventList[eventName];
        object listenObj = (observableObject != null) ? observableObject : this;

        // Started-Listened objects do not exist
        if (!observerHandleList.ContainsKey(listenObj))
        {
            return;
        }

        // remove from handle list
        List<Action<object, object>> handleList = observerHandleList[listenObj];
        // Only the first matching entry is removed, and a list emptied here stays in the
        // dictionary until CleanList runs.
        int handleIndex = handleList.IndexOf(handle);
        if (handleIndex != -1)
        {
            if (invokingHandles.Contains(handleList))
            {
                observerHandleList[listenObj] = handleList = new List<Action<object, object>>(handleList);
            }
            handleList.RemoveAt(handleIndex);
        }
    }

    public void CleanList()
    {
        // Clean event name
        string[] eventNameKeys = new string[eventList.Keys.Count];
        // Keys are copied out first because removing from a Dictionary while enumerating its keys
        // throws.
        eventList.Keys.CopyTo(eventNameKeys, 0);

        for (int i = eventNameKeys.Length - 1; i >= 0; i--)
        {
            string eventName = eventNameKeys[i];
            Dictionary<object, List<Action<object, object>>> observerHandleList = eventList[eventName];

            // Clean started-listened objects
            object[] observedKeys = new object[observerHandleList.Keys.Count];
            observerHandleList.Keys.CopyTo(observedKeys, 0);

            for (int j = observedKeys.Length - 1; j >= 0; j--)
            {
                // Clean hnadle list
                object observed = observedKeys[j];
                List<Action<object, object>> handleList = observerHandleList[observed];
                if (handleList.Count == 0)
                {
                    observerHandleList.Remove(observed);
                }
            }
            // Clean observed object
            if (observerHandleList.Count == 0)
            {
                eventList.Remove(eventName);
            }
        }
    }
}
