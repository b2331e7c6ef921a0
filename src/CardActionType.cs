/*
 * Serializable holder of a card id that defaults to -1.
 */
using UnityEngine;

[System.Serializable]
public class CardActionType
{
    [SerializeField]
    public int card_id = -1;
}
