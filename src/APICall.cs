using System.Collections.Generic;

/// <summary>
/// One request for APICaller: the URL and the form fields to post.
/// </summary>
public class APICall
{
    public string APIURL;
    public Dictionary<string, string> PostForm;

    public APICall(string apiURL, Dictionary<string, string> postForm)
    {
        APIURL = apiURL;
        PostForm = postForm;
    }
}
