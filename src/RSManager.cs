/*
 * Picks which VIP subscription screen variant to show. It tries in turn a value set through the
 * setter, the config's forced variant, a variant cached in device storage, and a random allowed
 * variant. Last comes the remote-settings value with a built-in default. The forced and random
 * choices are used only when GameManager reports a persisted popup for the subscription popup name
 * plus that variant. ResetState clears the cache so the next read draws again.
 */
using System;
using UnityEngine;

public class RSManager : Singleton<RSManager>
{
    public string ForceVIPScreenType = string.Empty;

    public string VIPScreenType
    {
        get
        {
            // Force VIP screen by GameObject
            if (ForceVIPScreenType.Length > 0)
            {
                Debug.Log("VIP_screen_type + session = " + ForceVIPScreenType);
                return ForceVIPScreenType;
            }

            // Force VIP screen by unity remote
            VIPScreens vip_screens = Singleton<GameManager>.Instance.Config.GameSettings.VIPScreens;
            var key = Singleton<GameManager>.Instance.DiamondMembershipSubscriptionPopupStaticName;
            // The forced variant is checked before the cache, so it applies even on devices that
            // already stored a choice.
            if (vip_screens.Forced.Length > 0 && 
                Singleton<GameManager>.Instance.IsPersistPopup(key + vip_screens.Forced))
            {
                Debug.Log("VIP_screen_type + forced = " + vip_screens.Forced);
                return vip_screens.Forced;
            }
            
            Debug.Log("Missing VIP_screen_type = " + vip_screens.Forced);

            // Random VIP screen from local random variants
            if (App.DeviceStorage.GetString("VIP_screen_type", string.Empty).Length == 0)
            {
                if (vip_screens.Allowed != null && vip_screens.Allowed.Count > 0)
                {
                    int lucky_index = UnityEngine.Random.Range(0, vip_screens.Allowed.Count);
                    string possibly_determined_type = vip_screens.Allowed[lucky_index];
                    // Only a variant with a persisted popup is cached; otherwise nothing is stored
                    // and the next read draws again.
                    if (Singleton<GameManager>.Instance.IsPersistPopup(key + possibly_determined_type))
                    {
                        Debug.Log("VIP_screen_type + allowed = " + vip_screens.Forced);
                        App.DeviceStorage.SetString("VIP_screen_type", possibly_determined_type);
                        return App.DeviceStorage.GetString("VIP_screen_type", string.Empty);
                    }
                    else
                    {
                        Debug.Log("Missing random VIP_screen_type = " + possibly_determined_type);
                    }
                }
            }
            else
            {
                Debug.Log("VIP_screen_type + cached = " + App.DeviceStorage.GetString("VIP_screen_type", string.Empty));
                return App.DeviceStorage.GetString("VIP_screen_type", string.Empty);
            }
                        
            // Remote settings and default
            string type = RemoteSettings.GetString("VIP_screen_type", "B1B3CH");
            Debug.Log("VIP_screen_type + remote settings = " + type);
            
            return type;
        }
        set
        {
            ForceVIPScreenType = value;
        }
    }

    public bool VIPScreenFirstStart
    {
        get
        {
            // Remote-settings flag that reads true when the key is absent.
            return RemoteSettings.GetBool("VIP_screen_first_start", true);
        }
    }

    public void ResetState()
    {
        App.DeviceStorage.SetString("VIP_screen_type", string.Empty);
    }
}
