/*
 * Shows one shelf category. SetCategoryData copies the id and name from the data, and assigning
 * the name relabels the header, localized when a LocalizationManager instance exists. AddBook
 * spawns a book from BookPrefab under BooksGroupObject and records it in bookObjectList.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class BookShelfCategory : MonoBehaviour
{
    public Transform BooksGroupObject;
    public BookShelfBook BookPrefab;
    [SerializeField] private TextMeshProUGUI uiText_CategoryName;

    [SerializeField][ReadOnly] private List<BookShelfBook> bookObjectList;

    private string category_name;


    public int Category_id { get; private set; } = 0;
    /// <summary>
    /// Every assignment refreshes the label, so SetCategoryData also updates the header text.
    /// </summary>
    public string Category_name { get => category_name;
        set
        {
            category_name = value;
            SetUIText(category_name);
        }
    }

    public void SetCategoryData(BookShelfData.Category categoryData)
    {
        Category_id = categoryData.category_id;
        Category_name = categoryData.category_name;
    }

    public void AddBook(BookShelfData.Book bookData, Sprite bookImage)
    {
        BookShelfBook book = GameObject.Instantiate(BookPrefab);
        // Passing false keeps the prefab's local layout under the group instead of preserving its
        // world position.
        book.transform.SetParent(BooksGroupObject , false);
        book.transform.SetAsLastSibling();
        book.name = "bk_" + bookData.book_id + "_chp_" + bookData.chapter_id;
        book.SetBookData(bookData, bookImage);

        bookObjectList.Add(book);
    }

    private void SetUIText(string category_name)
    {
        string category_text = category_name;
        if (LocalizationManager.instance != null)
        {
            category_text = LocalizationManager.instance.GetLocalizedValue(category_name);
        }
        uiText_CategoryName.text = category_text;
    }
}
