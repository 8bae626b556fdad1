/// <summary>
/// Button handler that asks the game manager to show the deal.
/// </summary>
public class DealButton : UnityEngine.MonoBehaviour {
    public void ShowDeal() {
        Singleton<GameManager>.Instance.ShowDeal();
    }
}
