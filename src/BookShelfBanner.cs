/*
 * Shows a rotating banner strip on the book shelf. SetBanner turns banner data into sprites from
 * the "master" asset bundle, pairs each with an action that selects the linked book, and resets to
 * the first banner. Update moves to the next banner after BannerSlideDuration seconds.
 * InvokeBannerAction runs the action of the banner on screen.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class BookShelfBanner : MonoBehaviour
{
	public AssetBundle MasterBundle;
	public float BannerSlideDuration;
	public Image CurrentBannerImage;
	public Image NextBannerImage;
	[ReadOnly][SerializeField] private int bannerIndex;
	[ReadOnly][SerializeField] private float bannerSlideTimer;
	[ReadOnly][SerializeField] private List<Banner> banners;
	[SerializeField] private BookShelfData bookShelfData;

	public BookShelfData.Banner[] BannerList
	{
		// Assigning this property rebuilds the banners exactly as SetBanner does.
		set { SetBanner(value); }
	}
	void Awake()
	{
		MasterBundle = AssetBundleManager.Instance.GetLoadedBundle("master");
	}
	void Update()
	{
		bannerSlideTimer += Time.deltaTime;
		// Each period the next banner shows, round the list.
		if (bannerSlideTimer > BannerSlideDuration)
		{
			bannerSlideTimer = 0f;
			if (banners.Count > 0)
			{
				// With 3 banners, index 2 wraps round to 0.
				bannerIndex = (bannerIndex + 1) % banners.Count;
				CurrentBannerImage.sprite = banners[bannerIndex].BannerImage;
			}
		}
	}
	public void SetBanner(BookShelfData.Banner[] bannerList)
	{
		if (MasterBundle == null)
		{
			Debug.LogError("MasterBundle is not loaded!");
		}
		banners.Clear();
		for (int i = 0; i < bannerList.Length; i++)
		{
			// The id is copied into a local so that each closure keeps its own book id instead of
			// sharing the loop variable.
			int id = bannerList[i].book_id;
			Sprite sprite = MasterBundle.LoadAsset<Sprite>(bannerList[i].banner_image);
			banners.Add(new Banner(bannerList[i].banner_id,sprite, () => 
			{
				Debug.Log("BookID = "+ id);
				// Opens the book's dialog as a tap on the book on the shelf does.
				BookShelfData.Book book = bookShelfData.TryFindBook(id);
				if (book != null)
				{
					BookShelfBook.SelectBook(this, book);
				}
			}));
		}
		// Starts over at the first banner; an empty list leaves the image blank.
		bannerIndex = 0;
		CurrentBannerImage.sprite = banners.Count > 0 ? banners[bannerIndex].BannerImage : null;
	}
	public void InvokeBannerAction()
	{
		if (banners == null || banners.Count == 0)
			return;

		// The checks let a tap on an empty or actionless banner do nothing.
		if (banners[bannerIndex] == null)
			return;
		if (banners[bannerIndex].BannerAction == null)
			return;
		banners[bannerIndex].BannerAction.Invoke();

	}
	[Serializable]
	private class Banner
	{
		public int ID;
		public Sprite BannerImage;
		public Action BannerAction;

		public Banner(int id, Sprite bannerImage, Action action)
		{
			ID = id;
			BannerImage = bannerImage;
			BannerAction = action;
		}
	}
}
//EOF
