/*
 * Allows purchases whenever Unity reports any network reachability, carrier or local; otherwise
 * refuses them.
 */
using UnityEngine;

public class ShopManager : Singleton<ShopManager>
{
    public bool CanMakePurchase()
    {
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            return false;
        }
        else
        {
            return true;
        }
    }
}
