/*
 * Serializable book record: an id, a chapter count, a chapter title and a list of chapter
 * description strings.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BookMasterData
{
    [SerializeField]
    public int book_id;
    [SerializeField]
    public int total_chapter;
    public string chapter_title;
    [SerializeField]
    public List<string> chapter_description_list;
}
