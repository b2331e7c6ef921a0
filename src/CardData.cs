/*
 * Serializable record that pairs a user id with a card id.
 */
using System;
using UnityEngine;

[Serializable]
//====================================================================================================
public class CardData
{
    [SerializeField]
    public string user_id;
    [SerializeField]
    public string card_id;
}
