/*
 * Shows the player's gold in a Text on the same object and redraws it on each gold change while
 * enabled; AddGold adds 100 from the inspector context menu.
 */
using UnityEngine;
using UnityEngine.UI;

public class StubGoldLabel : MonoBehaviour
{
    private Text _label;

    [ContextMenu("Add Gold")]
    public void AddGold()
    {
        Singleton<Player>.Instance.AddGold(100, true);
    }
    
    // Use this for initialization
    void Start () {
        this._label = this.GetComponent<Text>();

        this.OnGoldSet();	
    }

    private void OnEnable()
    {
        Player.OnGoldChanged += this.OnGoldUpdated;

        this.OnGoldSet();
    }

    private void OnDisable()
    {
        Player.OnGoldChanged -= this.OnGoldUpdated;
    }

    private void OnGoldSet()
    {
        if (!Singleton<Player>.InstanceCreated)
            return;

        // OnEnable runs before Start, so the label is fetched here too; the early return covers a
        // Player that has not been created yet.
        this._label = this.GetComponent<Text>();
        this._label.text = Singleton<Player>.Instance.Gold.ToString();
    }

    private void OnGoldUpdated(int value, int difference)
    {
        this._label.text = value.ToString();
    }

}
