/*
 * Serializable data tree: the top object holds a banner list and a category list, each category
 * holds its book list, and each book carries a category id, name, image, news and release flags
 * and a price.
 */
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class CategoryMasterData
{
    [SerializeField]
    public List<BannerData> banner_list;
    [SerializeField]
    public List<CategoryData> category_list;
}

[System.Serializable]
public class BannerData
{
    [SerializeField]
    public int banner_id;
    [SerializeField]
    public int banner_book_id;
    [SerializeField]
    public string banner_image;
}

[System.Serializable]
public class CategoryData
{
    [SerializeField]
    public int category_id;
    [SerializeField]
    public string category_name;
    [SerializeField]
    public List<CategoryBookData> book_list;
}

[System.Serializable]
public class CategoryBookData
{
    [SerializeField]
    public int book_id;
    /// <summary>
    /// Each book stores a category id of its own, alongside the category_id of the category that
    /// lists it.
    /// </summary>
    [SerializeField]
    public int book_category_id;
    [SerializeField]
    public string book_name;
    [SerializeField]
    public string book_image;
    [SerializeField]
    public bool is_news;
    [SerializeField]
    public bool is_release;
    [SerializeField]
    public int price;
}
