/*
 * Serializable Key/Value/Lan text entries, a wrapper holding an array of them, and an asset whose
 * array starts empty.
 */
using System;
using UnityEngine;

[Serializable]
public class I18N_Text
{
    public string Key;
    public string Value;
    public string Lan;
}

[Serializable]
public class I18N
{
    public I18N_Text[] Texts;
}

[CreateAssetMenu] 
public class I18NSettings : ScriptableObject
{
    public I18N_Text[] Texts = new I18N_Text[0];
}
