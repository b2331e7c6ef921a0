/*
 * Serializable record of one user's progress in one chapter of a book: how often it was completed
 * and reset, a completed flag held as an int, and the player's in-game name and look choices.
 */
using System;
using UnityEngine;

[Serializable]
public class BookStatusData
{
    [SerializeField]
    public string user_id;
    [SerializeField]
    public int book_id;
    [SerializeField]
    public int chapter_id;
    [SerializeField]
    public int chapter_index;
    [SerializeField]
    public int complete_count;
    [SerializeField]
    public int reset_count;
    [SerializeField]
    public int is_completed_chapter;
    [SerializeField]
    public string game_name;
    [SerializeField]
    public string game_face_id;
    [SerializeField]
    public string game_hair_id;
    [SerializeField]
    public string game_outfit_id;
}
