/*
 * Test scene for ragdoll impacts. Start fills an angle dropdown and a body-part dropdown, and
 * loads every character prefab listed in the GameSettings resource. ResetCharacters spawns one of
 * each in a row. Fire ragdolls them all and strikes the chosen part at the chosen angle with
 * MaxImpactForce. ReturnToMenu loads the main menu.
 */
using System;
using System.Collections.Generic;
using Spine.Unity;
using UnityEngine;

public class TestCollision : MonoBehaviour
{
    List<GameObject> Characters;
    List<SpineController> CreatedCharacters;

    public GameObject[] WeaponPrefabs;
    public UnityEngine.UI.Dropdown WeaponDropdown;
    public UnityEngine.UI.Dropdown AngleDropdown;
    public float Spacing = 2f;

    void Start()
    {
        List<string> angles = new List<string>();
        // Nineteen options: -90, -80, ... up to 90.
        for (int i = -90; i <= 90; i+=10)
            angles.Add(i.ToString());
        AngleDropdown.ClearOptions();
        AngleDropdown.AddOptions(angles);
        
        List<string> weapons = new List<string>();
        // The option text is passed to transform.Find in Fire, so it must match a child path in
        // every character prefab.
        weapons.Add("RagdollRoot/body");
        weapons.Add("RagdollRoot/head");
        WeaponDropdown.ClearOptions();
        WeaponDropdown.AddOptions(weapons);
        
        CreatedCharacters = new List<SpineController>();
        Characters = new List<GameObject>();

        GameSettings settings = Resources.Load<GameSettings>("GameSettings");
        foreach (var c in settings.Characters)
            Characters.Add(c.CharacterPrefab);
    }

    /// <summary>
    /// Destroys the previous set first, so repeated calls never stack characters.
    /// </summary>
    public void ResetCharacters()
    {
        foreach (var cs in CreatedCharacters)
            Destroy(cs.gameObject);
        CreatedCharacters = new List<SpineController>();
        
        for (int i = 0; i < Characters.Count; i++)
        {
            var c = GameObject.Instantiate<GameObject>(Characters[i]);
            var cs = c.GetComponent<SpineController>();
            // Centres the row on x = 0: with 4 characters and Spacing 2, x runs -4, -2, 0, 2. The
            // skeleton's origin is its floor point, so each character stands on y = 0.
            cs.transform.position = new Vector3((i - Characters.Count / 2) * Spacing, 0, 0);
            CreatedCharacters.Add(cs);
        }
    }
    public void Fire()
    {
        // Parses the selected option text. x uses sin and y uses cos, so 0 degrees points up; at
        // 30 degrees the direction is (0.5, 0.866) before scaling. With no characters spawned yet,
        // nothing is hit.
        float angle = Mathf.Deg2Rad * Convert.ToInt32(AngleDropdown.options[AngleDropdown.value].text);
        Vector2 force = new Vector2(Mathf.Sin(angle), Mathf.Cos(angle));
        force = Singleton<GameManager>.Instance.Config.GameSettings.MaxImpactForce * force;
        
        foreach(var cs in CreatedCharacters)
        {
            cs.Ragdoll(false, false);
            var body = cs.transform.Find(WeaponDropdown.options[WeaponDropdown.value].text).GetComponent<Rigidbody2D>();
            // The impulse acts at the center of mass, so it adds no spin; the fixed torque impulse
            // of 10 adds the spin.
            body.AddForceAtPosition(force, body.worldCenterOfMass, ForceMode2D.Impulse);
            body.AddTorque(10, ForceMode2D.Impulse);
        }
    }
    public void ReturnToMenu()
    {
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenu");
    }
    public void EnableRagdolls()
    {
        foreach (var cs in CreatedCharacters)
            cs.Ragdoll(false, false);
    }
    public void UpdateWeapon()
    {
    }

    void Update()
    {
    }
}
