/*
 * Builds the shelf's category rows from shelf data. For each category it instantiates the prefab
 * under this transform in order and gives it the category data. It then adds each book with a
 * sprite loaded from the "master" bundle.
 */
using UnityEngine;

public class BookShelfContent : MonoBehaviour
{
	[ReadOnly]
	public AssetBundle MasterBundle;
	public BookShelfCategory CategoryPrefab;
	public bool isBannerLayout;
	[ReadOnly][SerializeField]
	private BookShelfCategory[] categoryObjectList;

	void Awake()
	{
		MasterBundle = AssetBundleManager.Instance.GetLoadedBundle("master");
	}

	public void SetBookShelfContents(BookShelfData.Category[] categoryDataList)
	{
		if (MasterBundle == null)
		{
			Debug.LogError("MasterBundle is not loaded!");
		}

		if (categoryObjectList != null && categoryObjectList.Length > 0)
		{
			ClearAll();
		}

		categoryObjectList = new BookShelfCategory[categoryDataList.Length];

		for (int i = 0; i < categoryDataList.Length; i++)
		{
			BookShelfCategory category = GameObject.Instantiate(CategoryPrefab);
			// Passing false keeps the prefab's local layout values instead of its world position.
			category.transform.SetParent(transform, false);
			category.transform.SetAsLastSibling();

			category.SetCategoryData(categoryDataList[i]);
			categoryObjectList[i] = category;
			
			var bookList = categoryDataList[i].book_list;
			for (int j = 0; j < bookList.Length; j++)
			{
				// With isBannerLayout on, an image named X is loaded as X_Banner.
				string bookImageName = isBannerLayout ? bookList[j].book_image + "_Banner" : bookList[j].book_image;
				Sprite sprite = MasterBundle.LoadAsset<Sprite>(bookImageName);
				category.AddBook(bookList[j], sprite);
			}
		}


	}

	public void ClearAll()
	{

	}
}
//EOF
