using UnityEngine;

/// <summary>
/// Base of the shop offers; a subclass grants its item, then calls this.
/// </summary>
public class IAPOfferEntry : ScriptableObject
{
    public virtual void PurchaseSuccess()
    {
    }
}
