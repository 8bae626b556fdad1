using UnityEngine;

public static class GameObjectExtension
{
    /// <summary>
    /// The first descendant with this name, depth first, inactive ones included; null when there
    /// is none.
    /// </summary>
    public static GameObject FindObject(this GameObject parent, string name)
    {
        foreach (Transform child in parent.transform)
        {
            if (child.name == name)
            {
                return child.gameObject;
            }

            GameObject found = FindObject(child.gameObject, name);
            if (found != null)
            {
                return found;
            }
        }
        return null;
    }

    /// <summary>
    /// Moves the object from fromLayer to toLayer, and with recursive its descendants too; objects
    /// on any other layer keep theirs.
    /// </summary>
    public static void SwitchLayer(GameObject obj, int fromLayer, int toLayer, bool recursive)
    {
        if (obj.layer == fromLayer)
        {
            obj.layer = toLayer;
        }

        if (!recursive)
        {
            return;
        }

        foreach (Transform child in obj.transform)
        {
            SwitchLayer(child.gameObject, fromLayer, toLayer, true);
        }
    }
}
