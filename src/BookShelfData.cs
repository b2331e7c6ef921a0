/*
 * A ScriptableObject holding the shelf's banners and book categories, filled from JSON at runtime.
 * LoadJson overwrites the fields in place, then raises BookShelfDataLoaded with this object as the
 * argument. TryFindBook searches every category's book list for a book id.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "BookShelfData", menuName = "love-life/BookShelfData", order = 0)]
public class BookShelfData : ScriptableObject
{
    public Banner[] banner_list;
    public Category[] category_list;

    /// <summary>
    /// Scans categories and their books in order and returns the first book whose id matches, or
    /// null when none does; category_list and each book_list must be non-null.
    /// </summary>
    public Book TryFindBook(int bookID)
    {
        for (int i = 0; i < category_list.Length; i++)
        {
            for (int j = 0; j < category_list[i].book_list.Length; j++)
            {
                if (category_list[i].book_list[j].book_id == bookID)
                {
                    return category_list[i].book_list[j];
                }
            }
        }
        return null;
    }

    public void LoadJson(string json)
    {
        // FromJsonOverwrite keeps fields the JSON does not mention, so a partial payload leaves
        // earlier values in place.
        JsonUtility.FromJsonOverwrite(json, this);

        this.RaiseEvent(EventNames.BookShelfDataLoaded, this);
    }

    [System.Serializable]
    public struct Banner
    {
        public int banner_id;
        public int book_id;
        public string banner_image;
    }
    [System.Serializable]
    public struct Category
    {
        public int category_id;
        public string category_name;
        public Book[] book_list;
    }
    [System.Serializable]
    public class Book
    {
        public int book_id;
        public int category_id;

        public int chapter_id;
        public int released_chapter;
        public int total_chapter;

        public string book_name;
        public string book_image;

        public bool is_new;
        public bool is_release;
        public bool new_update;

        /// <summary>
        /// Return the bundle name used for group where book contents are located
        /// </summary>
        public string bundle_name { get { return string.Format("book_{0}.{1}", book_id, GameData.GameLanguageCode); } }

        /// <summary>
        /// Return the chapter title format
        /// </summary>
        public string chapter_title { get { return string.Format("Chapter {0}", chapter_id); } }
    }
}
