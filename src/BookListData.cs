/*
 * Serializable record that pairs a string id and a book id with a per-category status list that
 * starts empty.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class BookListData
{
    [SerializeField]
    public string id;
    [SerializeField]
    public int book_id;
    [SerializeField]
    public List<UserBookStatusCategoryData> book_status_category_data = new List<UserBookStatusCategoryData>();
}
