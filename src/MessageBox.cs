/*
 * Abstract message box contract: show with title and optional callback, hide, clear; subclasses
 * set IsShowing.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public abstract class MessageBox : MonoBehaviour
{
    public bool IsShowing { get; protected set; }

    public abstract void Show(string content, string title, Action callback = null);
    public abstract void Hide();
    public abstract void ClearContent();

}
