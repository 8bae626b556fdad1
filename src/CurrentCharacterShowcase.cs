/*
 * Shows the player's current character in the menu. On a character change it destroys the old
 * spawned prefab, spawns the new one under this object and starts it with a win, lose or
 * shop-reveal animation. Each frame a countdown triggers a random interaction and then restarts
 * with a random interval from the game settings.
 */
using UnityEngine;

public class CurrentCharacterShowcase : MonoBehaviour
{
    public SpineController SpineController;

    public string StartWithAnimation;
    
    private bool _disableRandomInteraction = false;
    private CharacterData _currentConfiguration;

    /// <summary>
    /// Seconds until the next random interaction; it starts at 4 until the first spawn resets it.
    /// </summary>
    private float _timer = 4;
    
    public bool DisableRandomInteraction { 
        get => _disableRandomInteraction;
        set
        {
            _disableRandomInteraction = value;
            // The value is also kept here so that a newly spawned controller receives it.
            if ( SpineController != null ) SpineController.DisableRandomInteraction = value;
        }
    }

    private void OnEnable()
    {
        GameManager.OnCharacterChange += OnCharacterChange;
    }

    private void OnDisable()
    {
        GameManager.OnCharacterChange -= OnCharacterChange;
    }

    public void UpdateCharacter(bool force = false)
    {
        Debug.Log("Updating Character");
        
        OnCharacterChange(Singleton<Player>.Instance.CurrentCharacter, force);
    }
    
    public void ResetTimer()
    {
        _timer = Random.Range(Singleton<GameManager>.Instance.Config.GameSettings.ShowcaseGreetingInterval.x,
            Singleton<GameManager>.Instance.Config.GameSettings.ShowcaseGreetingInterval.y);
    }

    private void Update()
    {
        // When the timer runs out while interactions are disabled or no controller exists, it
        // keeps going negative, so an interaction fires on the first frame one becomes possible.
        if (_timer <= 0 && SpineController != null && !DisableRandomInteraction)
        {
            SpineController.RandomInteraction();
            ResetTimer();
        }
        else
        {
            _timer -= Time.deltaTime;
        }
    }

    private void OnCharacterChange(CharacterData currentCharacter)
    {
        OnCharacterChange(currentCharacter, false);
    }

    private void OnCharacterChange(CharacterData currentCharacter, bool force)
    {
        // Without force, a repeat of the same character is ignored, so repeated change events
        // don't restart its animation.
        if (!force && currentCharacter != null && currentCharacter == _currentConfiguration)
        {
            return;
        }
        
        if (SpineController != null)
        {
            Destroy(SpineController.gameObject);
        }

        _currentConfiguration = currentCharacter;
        ResetTimer();
        
        var go = Instantiate(currentCharacter.CharacterPrefab, transform.position, Quaternion.identity, transform);
        SpineController = go.GetComponent<SpineController>();
        
        Debug.Log("Starting with " + StartWithAnimation);
        SpineController.DisableRandomInteraction = _disableRandomInteraction;
        
        if ( StartWithAnimation != string.Empty )
        {
            switch (StartWithAnimation)
            {
                case "lose":
                    SpineController.Lose();
                    break;
                
                case "win":
                    SpineController.Win();
                    break;
            }
            // The start animation is used once; later spawns play the shop reveal.
            StartWithAnimation = string.Empty;
        }
        else
        {
            SpineController.ShopReveal();
        }
    }
}
