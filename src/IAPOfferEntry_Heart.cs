/*
 * An offer asset whose successful purchase adds HeartAmount through the user's key data, raises a
 * currency-updated event, then runs the base purchase handling.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "love-life/IAPOffer/Heart", fileName = "IAPOfferEntry/Heart", order = 0)]
public class IAPOfferEntry_Heart : IAPOfferEntry
{

    [Header("Purchase Item")]
    public int HeartAmount;

    public override void PurchaseSuccess()
    {
        GameData.getInstance().addUserKeyData(HeartAmount);
        this.RaiseEvent(EventNames.CurrencyValueUpdated);
        base.PurchaseSuccess();
    }
}
