/*
 * Declares a menu screen type with no members beyond its base.
 */
using UnityEngine;
using UnityEngine.UI.Extensions;

public class PersistentScreen : SimpleMenu<PersistentScreen>
{
}
