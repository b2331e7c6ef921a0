/*
 * Holds one account record as public fields marked Serializable so Unity serialization can fill
 * it. Counts and dates are kept as strings, while the flags and the daily reward count are typed
 * values.
 */
using System.Collections.Generic;
using System;

[Serializable]
public class GetAccountAPI
{
    public string id;
    public string user_id;
    public string device_id;
    public string facebook_id;
    public string twitter_id;
    public string language_code;
    /// <summary>
    /// Gem and key counts are text here, so any arithmetic on them needs a parse first.
    /// </summary>
    public string gem_count;
    public string key_count;
    public string create_date;
    public string login_date;
    public string free_key_date;
    public bool is_first_login;
    public bool is_pay_user;
    public int daily_reward_times;
    public string token;
    public string expire_date;

    [UnityEngine.SerializeField]
    public List<EventData> is_claimed_reward;
    [UnityEngine.SerializeField]
    public List<UserActionData> actionData;
    [UnityEngine.SerializeField]
    public List<BookStatusData> bookStatusData;
    [UnityEngine.SerializeField]
    public List<CardData> cardData;
    public List<DependencyData> bookDependencyData;
}
