/*
 * Shows one book on the shelf and turns a tap into a selection. SetBookData sets the thumbnail
 * and, when a name label exists, the localized name. The static SelectBook, which banners also
 * use, raises the selected book event and asks for the book dialog.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class BookShelfBook : MonoBehaviour
{
	[SerializeField] private BookShelfData.Book bookData;
	[SerializeField] private TextMeshProUGUI uiText_BookName;
	[SerializeField] private Image uiImage_BookThumbnail;
	public void SetBookData(BookShelfData.Book data, Sprite bookImage)
	{
		uiImage_BookThumbnail.sprite = bookImage;
		bookData = data;
		if(uiText_BookName != null)
		{
			SetUIText(bookData.book_name);
		}
	}

	private void SetUIText(string book_Name)
	{
		// localize string value
		string localized_Text = book_Name;

		// Without a LocalizationManager, the raw book name is shown.
		if(LocalizationManager.instance != null)
        {
			localized_Text = LocalizationManager.instance.GetLocalizedValue(book_Name);
        }

		uiText_BookName.text = localized_Text;
	}

	public void SelectBook()
	{
		SelectBook(this, bookData);
	}

	public static void SelectBook(object sender, BookShelfData.Book bookData)
	{
		// A book with no chapters is ignored, so tapping it opens nothing.
		if (bookData.total_chapter > 0)
		{
			EventCenterExtension.RaiseEvent(sender, EventNames.BookShelfBookSelected, bookData);
			EventCenterExtension.RaiseEvent(sender,EventNames.RequestSystemDialog, typeof(BookSystemDialog));
		}
	}
}
//EOF
