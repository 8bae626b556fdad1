/*
 * Sets the name, fires the show trigger after delay seconds and hide time_to_show seconds later;
 * delay 1, time 2 hides at 3.
 */
using UnityEngine;
using UnityEngine.UI;

public class CurrentPlayerPanel : MonoBehaviour
{
    public Text PlayerText;
    
    private Animator _animator;

    private void Start()
    {
        _animator = GetComponent<Animator>();
    }

    public void ShowPlayer(string name, float delay = 0, float time_to_show = 1)
    {
        PlayerText.text = name;

        Invoke(nameof(Show), delay);
        Invoke(nameof(Hide), delay + time_to_show);
    }
    
    private void Show()
    {
        _animator.SetTrigger("show");
    }
    
    private void Hide()
    {
        _animator.SetTrigger("hide");
    }
}
