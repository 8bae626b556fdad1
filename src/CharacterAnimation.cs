/*
 * Holds the parts a character's animation uses: the Animator, the Ragdoll and the Body child found
 * in Awake. Init stores the character's settings and plays the greeting sound. The Character
 * overload also records the character and can skip the sound, while the CharacterData overload
 * sets only the settings and always plays the sound.
 */
using UnityEngine;

public class CharacterAnimation : MonoBehaviour
{
    private bool _greetingEnded;

    /// <summary>
    /// Внутренняя ссылка на аниматор
    /// </summary>
    [HideInInspector]
    public Animator Animator;                                           

    /// <summary>
    /// Точка рендера оружия
    /// </summary>
    public GameObject Weapon_Position;

    public GameObject Floor_Position;

    [HideInInspector]
    public GameObject Body_Position;

    /// <summary>
    /// Персонаж, с которым работает данная реализация
    /// </summary>

    [HideInInspector]
    public Character Character;                                         

    /// <summary>
    /// Ссылка на настройки анимации
    /// </summary>
    [HideInInspector]
    public CharacterData CharacterSettings;                             

    [HideInInspector]
    public Ragdoll Ragdoll;

    void Awake()
    {
        Animator = GetComponent<Animator>();
        Ragdoll = GetComponent<Ragdoll>();

        // A child named "Body" must exist, or Find returns null and reading gameObject throws.
        Body_Position = transform.Find("Body").gameObject;
    }

    public void Init(Character character, bool use_sound = true) {
        Character = character;
        CharacterSettings = character._settings;

        if (use_sound) {
            Singleton<SoundManager>.Instance.PlayEffect(CharacterSettings.GreetingSound);
        }
    }

    public void Init(CharacterData settings)
    {
        CharacterSettings = settings;

        Singleton<SoundManager>.Instance.PlayEffect(CharacterSettings.GreetingSound);
    }
}
