using UnityEngine;

public class BookShelf : MonoBehaviour
{
	[SerializeField] private BookShelfBanner banner;
	[SerializeField] private BookShelfContent content;
	[SerializeField] private BookShelfData bookShelfData;
	void Awake()
	{
		// Observers are added in Awake and removed in OnDestroy so a destroyed shelf gets no
		// events.
		EventCenterExtension.AddObserver(this, EventNames.BookShelfDataLoaded, onBookShelfDataLoaded);
	}
	void OnDestroy()
	{
		EventCenterExtension.RemoveObserver(this, EventNames.BookShelfDataLoaded, onBookShelfDataLoaded);
	}
	void Start()
	{
		// Draws any data set in the inspector before the first load event arrives.
		updateBookShelf();
	}
	private void onBookShelfDataLoaded(object sender, object e)
	{
		// Payloads of other types are ignored.
		if (!(e is BookShelfData))
			return;
		bookShelfData = e as BookShelfData;
		updateBookShelf();
	}
	private void updateBookShelf()
	{
		if (bookShelfData != null)
		{
			// A part whose master bundle did not load is skipped instead of failing.
			if (banner != null && banner.MasterBundle != null)
			{
				banner.SetBanner(bookShelfData.banner_list);
			}
			if (content != null && content.MasterBundle != null)
			{
				content.SetBookShelfContents(bookShelfData.category_list);
			}
		}
	}
}
//EOF
