/*
 * Pairs a ScriptableObject gift description with a MonoBehaviour view. The data asset spawns its
 * prefab, hands itself to the prefab's AbstractGift and lets that view draw itself in Prepare.
 * Subclasses define how the gift is granted, how it is labelled for analytics and how it is loaded
 * from a SuperGiftItem.
 */
using UnityEngine;


[System.Serializable]
public abstract class AbstractGift : MonoBehaviour
{
    public AbstractGiftData Data;
    public abstract void Prepare(AbstractGiftData data);
}

public abstract class AbstractGiftData : ScriptableObject
{
    public GameObject Prefab;

    public GameObject Instantiate(Transform parent)
    {
        // With two arguments this calls UnityEngine.Object.Instantiate, which creates the prefab
        // under parent, rather than this one-argument method.
        var gift = Instantiate(Prefab, parent);
        var script = gift.GetComponent<AbstractGift>();

        // A prefab without an AbstractGift is still returned, but it has no Data and Prepare is
        // never called on it.
        if (script == null)
        {
            Debug.LogError("Undefined gift script for corresponding Prefab.");
            return gift;
        }

        script.Data = this;
        script.Prepare(this);

        return gift;
    }

    public abstract void Apply();
    public abstract string Type();
    public abstract string Description();

    public virtual bool IsActual()
    {
        return true;
    }

    public virtual void ApplyData(SuperGiftItem Item)
    {
    }
}
