/*
 * An offer asset whose successful purchase adds DiamondAmount to the user's gems, raises a
 * currency-updated event, then runs the base purchase handling.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "love-life/IAPOffer/Diamond", fileName = "IAPOfferEntry/Diamond", order = 0)]
public class IAPOfferEntry_Diamond : IAPOfferEntry
{

    [Header("Purchase Item")]
    public int DiamondAmount;

    public override void PurchaseSuccess()
    {
        GameData.getInstance().addUserGemData(DiamondAmount);
        this.RaiseEvent(EventNames.CurrencyValueUpdated);
        base.PurchaseSuccess();
    }
}
