/*
 * Serializable record of one user action: the user, the action type and content, the book and
 * chapter, and the price, the same fields that API_UpdateUserAction posts.
 */
using System;
using UnityEngine;

[Serializable]
//====================================================================================================
public class UserActionData
{
    [SerializeField]
    public string user_id;
    [SerializeField]
    public string action_type;
    [SerializeField]
    public string action_content;
    [SerializeField]
    public int book_id;
    [SerializeField]
    public int chapter_id;
    [SerializeField]
    public int price;
}
