using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;
using EasyMobile;
using UnityEngine.Purchasing;

public class CharacterSelectionScreen : SimpleMenu<CharacterSelectionScreen>
{
	public const string CHEST_NAME = "endgame_chest";

	public HorizontalScrollSnap CharactersScroll;
	public GameObject CharacterListItemPrefab;
	public GameObject CharactersList;
	public GameObject SuggestedCharacterHelper;
	public GameObject GoldIcon;
	public GameObject BuyCharacterButtons;
	public GameObject BuyChestButton;
	public GameObject PlayCharacterButtons;
	public GameObject PlayButton;
	public GameObject PlayVIPButton;
	public GameObject TryButton;
	public GameObject LeftArrow;
	public GameObject RightArrow;
	public GameObject TextAvailabilityHint;
	public GameObject SubscribeButton;
	public GameObject VIPContainer;
	public Button BuyWithGoldButton;
	public Button BuyWithInvitesButton;
	public Button BuyWithSharesButton;
	public Button BuyWithAdsButton;
	public Button BuyWithMoneyButton;
	public Color TextNormalColor;
	public Color TextInactiveColor;

	public Transform ContentTop;
	public Sprite OpenedBG;
	public Sprite ClosedBG;
	public Sprite OpenedTextBG;
	public Sprite ClosedTextBG;

	private int _characterSelectionCount;

	public static void Show()
	{
		GameAdManager.UnmuteGame ();

		CharacterSelectionScreen.Open ();
	}
	
	// Use this for initialization
	void Start () {
		CharacterSelectionScreen.Instance.PopulateCharacterList ();
	}

	void OnEnable()
	{
		_characterSelectionCount = 0;

		InAppPurchasing.PurchaseCompleted += PurchaseCompletedHandler;
		InAppPurchasing.PurchaseFailed += PurchaseFailedHandler;

		UpdateCharacterList ();

		SuggestedCharacterHelper.SetActive (Player.Instance.CurrentCharacter.CanBeBoughtWithGold ());
	}

	void OnDisable()
	{
		InAppPurchasing.PurchaseCompleted -= PurchaseCompletedHandler;
		InAppPurchasing.PurchaseFailed -= PurchaseFailedHandler;
	}

	void PurchaseCompletedHandler(IAPProduct product)
	{
		GameManager.Instance.CloseMessages ();

		CharacterData character = GameManager.Instance.Config.GameSettings.GetCharacter (product.Name);

		if (character != null)
		{
			character.Opened = true;
			Player.Instance.CurrentCharacter = character;

			Product unityProduct = InAppPurchasing.GetProduct (product.Name);
			AnalyticsManager.Instance.BuyEvent (new BuyEventParams { BuyType = BuyType.Money, Place = "characters", ProductName = Player.Instance.CurrentCharacter.Name, Cost = (double)unityProduct.metadata.localizedPrice, Product = unityProduct});

			SoundManager.Instance.PlayEffect(SoundManager.Effects.Purchase);
		}

		UpdateCharacterList ();
	}

	void PurchaseFailedHandler(IAPProduct product)
	{
		GameManager.Instance.CloseMessages ();

		UpdateCharacterList ();
	}

	public void CharacterChanged(int index)
	{
		LeftArrow.SetActive (CharactersScroll.CurrentPage > 0);
		RightArrow.SetActive (CharactersScroll.CurrentPage < CharactersScroll.ChildObjects.Length - 1);

		_characterSelectionCount++;

		var c = CharactersScroll.ChildObjects [CharactersScroll.CurrentPage].GetComponent<CharacterListItem> ().Character;
		
		if (c == Player.Instance.CurrentCharacter) {
			return;
		}


		Refresh ();
	}

	public void Refresh()
	{
		CharacterData newCharacter = CharactersScroll.ChildObjects [CharactersScroll.CurrentPage].GetComponent<CharacterListItem> ().Character;
		Player.Instance.CurrentCharacter = newCharacter;
		GameManager.Instance.SetCurrentCharacter (newCharacter);

		UpdateCurrentCharacter ();
		SuggestedCharacterHelper.SetActive(false);
	}

	public void SetCurrentCharacter(CharacterData character)
	{
		if (character == Player.Instance.CurrentCharacter) {
			return;
		}

		CharacterListItem[] charactersItems = GetComponentsInChildren<CharacterListItem> ();
		for (int i = 0; i < charactersItems.Length; i++) {
			if (charactersItems [i].Character == character) {
				CharactersScroll.ChangePage (i);
				break;
			}
		}

		UpdateCharacterList ();
	}

	public void UpdateCurrentCharacter()
	{
		UpdateCharacterButtons ();
		UpdateCharacterList ();
	}

	void UpdateCharacterButtons() {
		// Update the buttons what we need.
		CharacterData config = Player.Instance.CurrentCharacter;

		bool opened = config.Opened;

		PlayCharacterButtons.SetActive (opened);
		BuyCharacterButtons.SetActive (!opened);

		bool isSubscribed = StatisticsManager.Instance.IsDiamondMembershipSubscribed;

		SubscribeButton.SetActive (!isSubscribed);

		if (opened) {
			UpdateAvailableCharacterButtons(config);
		} else {
			UpdateUnAvailableCharacterButtons(config.OpenType);
			SetupButtonsByOpenType(config);
		}

		SetupBuyWithMoneyButtons(config);

		LayoutRebuilder.ForceRebuildLayoutImmediate(GoldIcon.transform.parent.GetComponent<RectTransform>());
	}

	void UpdateAvailableCharacterButtons(CharacterData config)
	{
		bool isCharacterOpenBySubscription = config.IsOpenBySubscription() ;

		PlayVIPButton.SetActive(isCharacterOpenBySubscription);
		PlayButton.SetActive(!isCharacterOpenBySubscription);
	}

	void UpdateUnAvailableCharacterButtons(CharacterOpenType openType)
	{
		bool isCharacterTryable = openType == CharacterOpenType.AdWatches || 
									openType == CharacterOpenType.Gold ||
									openType == CharacterOpenType.ChestOnly;
			
		bool isTryCharacterEnabledOnPlatform = true;
		#if UNITY_ANDROID
		isTryCharacterEnabledOnPlatform = GameManager.Instance.Config.GameSettings.IsTryCharacterEnabledOnAndroid;
		#endif

		BuyChestButton.SetActive(openType == CharacterOpenType.ChestOnly);
		VIPContainer.gameObject.SetActive(openType == CharacterOpenType.Subscription || openType == CharacterOpenType.DailyOnly);
		BuyWithGoldButton.gameObject.SetActive(openType == CharacterOpenType.Gold || openType == CharacterOpenType.MoneyOnly);
		BuyWithAdsButton.gameObject.SetActive(openType == CharacterOpenType.AdWatches);
		BuyWithSharesButton.gameObject.SetActive(openType == CharacterOpenType.FBShare);
		BuyWithInvitesButton.gameObject.SetActive(openType == CharacterOpenType.FBInvites);
		TryButton.SetActive(isCharacterTryable && isTryCharacterEnabledOnPlatform);
	}

	void SetupButtonsByOpenType(CharacterData config)
	{
		switch(config.OpenType)
		{
			case CharacterOpenType.DailyOnly:
			case CharacterOpenType.Subscription:
				TextAvailabilityHint.GetComponent<Text>().text = config.OpenTypeAsString();
				break;
				
			case CharacterOpenType.Gold:
				BuyWithGoldButton.interactable = true;

				GoldIcon.SetActive(true);
				BuyWithGoldButton.GetComponentInChildren<Text>().color = config.CanBeBoughtWithGold() ? TextNormalColor : TextInactiveColor;
				BuyWithGoldButton.GetComponentInChildren<Text>().text = config.OpenTypeAsString();
				break;

			case CharacterOpenType.MoneyOnly:
				BuyWithGoldButton.interactable = false;
				GoldIcon.SetActive(false);
				BuyWithGoldButton.GetComponentInChildren<Text>().text = config.OpenTypeAsString();
				break;

			case CharacterOpenType.FBInvites:
				int countInvites = config.OpenTypeValue - config.FriendsInvited;
				var forFBInvites = countInvites > 1 ? "Invite {0} friends" : "Invite {0} friend";
				BuyWithInvitesButton.GetComponentInChildren<Text>().text = string.Format(forFBInvites.Localized(), countInvites);
				LayoutRebuilder.ForceRebuildLayoutImmediate(BuyWithInvitesButton.GetComponent<RectTransform>());
                break;

			case CharacterOpenType.FBShare:
				int countShares = config.OpenTypeValue - config.Shares;
				var forFBShares = countShares > 1 ? "Share {0} posts" : "Share {0} post";
				BuyWithSharesButton.GetComponentInChildren<Text>().text = string.Format(forFBShares.Localized(), countShares);
				LayoutRebuilder.ForceRebuildLayoutImmediate(BuyWithSharesButton.GetComponent<RectTransform>());
                break;

			case CharacterOpenType.AdWatches:
				int watches = config.AdsWatched;
				string forAdWatches = "{0}/{1} ADS";
				BuyWithAdsButton.GetComponentInChildren<Text>().text = string.Format(forAdWatches.Localized(), watches, config.OpenTypeValue);
				LayoutRebuilder.ForceRebuildLayoutImmediate(BuyWithAdsButton.GetComponent<RectTransform>());
                break;
		}
	}

	void SetupBuyWithMoneyButtons(CharacterData config)
	{
		BuyWithMoneyButton.gameObject.SetActive (config.CanBeBoughtWithMoney);
		
		if (!BuyWithMoneyButton.gameObject.activeInHierarchy) {
			return;
		}

		string moneyValue = config.MoneyValue;
		if (moneyValue.Trim () != string.Empty) {
			BuyWithMoneyButton.interactable = true;
			BuyWithMoneyButton.GetComponentInChildren<Text> ().color = TextNormalColor;
			BuyWithMoneyButton.GetComponentInChildren<Text> ().text = string.Format ("{0}", moneyValue);
		} else if (Application.internetReachability != NetworkReachability.NotReachable) {
			BuyWithMoneyButton.interactable = true;
			BuyWithMoneyButton.GetComponentInChildren<Text> ().color = TextNormalColor;
			BuyWithMoneyButton.GetComponentInChildren<Text> ().text = "Buy".Localized ();
		} else {
			BuyWithMoneyButton.interactable = false;
			BuyWithMoneyButton.GetComponentInChildren<Text> ().color = TextInactiveColor;
			BuyWithMoneyButton.GetComponentInChildren<Text> ().text = "Not Available".Localized ();
		}
	}

	public void TryToOpenWithShares()
	{
	}

	void ShareFinished(int count)
	{
		CharacterData playerCharacter = Player.Instance.CurrentCharacter;
		playerCharacter.Shares += count;
		
		if (playerCharacter.Shares >= playerCharacter.OpenTypeValue) {
			playerCharacter.Opened = true;
		}

		UpdateCharacterList ();
		UpdateCharacterButtons ();
	}

	public void TryToOpenWithInvite()
	{
	}

	void InviteFinished(int count)
	{
		CharacterData playerCharacter = Player.Instance.CurrentCharacter;
		playerCharacter.FriendsInvited += count;

		if (playerCharacter.FriendsInvited >= playerCharacter.OpenTypeValue) {
			playerCharacter.Opened = true;
		}
		
		UpdateCharacterList ();
		UpdateCharacterButtons ();
	}

	public void OnAdButtonClick(int unlockAdType)
	{
		UnlockCharacterAdType adType = (UnlockCharacterAdType)unlockAdType;

		var callback = GetAdCallbackBy(adType);
		var screenName = GetAdScreenName(adType);

		if (Application.isEditor)
		{
			callback(true);
		}
		else
		{
			GameAdManager.ShowVideoForReward (callback, AdLocation.ItemStore, screenName);
		}
	}

	System.Action<bool> GetAdCallbackBy(UnlockCharacterAdType adType)
	{
		switch (adType)
		{
			case UnlockCharacterAdType.CountableAd:
				return AdWatchedForCharacter;

			case UnlockCharacterAdType.TryCharacterAd:
				return AdWatchedForTryCharacter;

			case UnlockCharacterAdType.TryChestAd:
				return AdWatchedForChest;

			default:
				Debug.LogError("Add type callback not found...");
				return null;
		}
	}

	string GetAdScreenName(UnlockCharacterAdType adType)
	{
		switch (adType)
		{
			case UnlockCharacterAdType.CountableAd:
				return "open character";

			case UnlockCharacterAdType.TryCharacterAd:
				return "try character";

			case UnlockCharacterAdType.TryChestAd:
				return "chest roulette";

			default:
				Debug.LogError("Add name not found...");
				return string.Empty;
		}
	}

	void AdWatchedForCharacter(bool success)
	{
		if (!success)
		{
			return;
		}

		IncreaseCharacterAdWatches(Player.Instance.CurrentCharacter);
	}

	void AdWatchedForTryCharacter(bool success)
	{
		if (!success)
		{
			return;
		}

		var character = Player.Instance.CurrentCharacter;
		if (character.OpenType == CharacterOpenType.AdWatches)
		{
			IncreaseCharacterAdWatches(character);
		}

		OnPlayPressed();
	}

	void AdWatchedForChest(bool success)
	{
		if (!success)
		{
			return;
		}

		ChestPopup popup = null;
		popup = GameManager.Instance.ShowChestPopup(CHEST_NAME, "menu").GetComponent<ChestPopup>();
	}

	void IncreaseCharacterAdWatches(CharacterData character)
	{
		character.AdsWatched++;
		if (character.AdsWatched >= character.OpenTypeValue)
		{
			character.Opened = true;
		}

		UpdateCharacterList();
		UpdateCharacterButtons();
	}

	public void OnPlayPressed()
	{
		AnalyticsManager.Instance.CharactersChangedEvent (_characterSelectionCount);
		
		GameManager.Instance.StartGame ();
	}

	public void OnTournamentPressed()
	{
		GameManager.Instance.StartTournament();
	}
	
	public void OnBoxesPressed()
	{
		GameManager.Instance.StartBoxes();
	}

	public void OnSubscribePressed()
	{
		GameManager.Instance.ShowDiamondMembershipSubscriptionPopup ("character selection", true);
	}
	
	void OnIAPFailed()
	{
		// Unsubcribe IAP Events
		InAppPurchasing.InitializeSucceeded -= OnIAPSucceeded;
		InAppPurchasing.InitializeFailed -= OnIAPFailed;
		
		// Close the connection dialog
		GameManager.Instance.CloseMessages ();
		GameManager.Instance.ShowError ("Purchase Error".Localized (), "Couldn't connect to IAP Service. Please try again later.".Localized ());
	}
	
	void OnIAPSucceeded()
	{
		// Unsubcribe IAP Events
		InAppPurchasing.InitializeSucceeded -= OnIAPSucceeded;
		InAppPurchasing.InitializeFailed -= OnIAPFailed;
		
		GameManager.Instance.CloseMessages ();
		InAppPurchasing.Purchase (Player.Instance.CurrentCharacter.Name);
	}

	public void OnBuyPressed(bool iap)
	{
		if (iap)
		{
			if (!InAppPurchasing.IsInitialized())
			{
				GameManager.Instance.ShowMessage ("Please wait".Localized (), "Connecting to IAP Service".Localized (), true);
				InAppPurchasing.InitializeSucceeded += OnIAPSucceeded;
				InAppPurchasing.InitializeFailed += OnIAPFailed;
				InAppPurchasing.InitializePurchasing();    
			}
			else
			{
				GameManager.Instance.ShowMessage ("Please wait".Localized (), "Connecting to IAP Service".Localized (), true);
				InAppPurchasing.Purchase(Player.Instance.CurrentCharacter.Name);
			}
		}
		else
		{
			if (!Player.Instance.CurrentCharacter.CanBeBoughtWithGold ()) {
				IAPScreen.Show ();
				IAPScreen.Instance.SetMessage ("Not enough gold!".Localized ());
				return;
			}
			// Buy with gold
			AnalyticsManager.Instance.BuyEvent (new BuyEventParams{BuyType = BuyType.Gold, Place = "characters", ProductName = Player.Instance.CurrentCharacter.Name, Cost = Player.Instance.CurrentCharacter.GoldValue});
			Player.Instance.CurrentCharacter.Opened = true;
			Player.Instance.RemoveGold (Player.Instance.CurrentCharacter.GoldValue);
			UpdateCharacterList ();
		}
	}

	void PopulateCharacterList()
	{
		int currentCharacterID = 0, id = 0;
		foreach (CharacterData character in GameManager.Instance.Config.GameSettings.Characters)
		{
			if (character.Enabled)
			{
				GameObject newItem = Instantiate(CharacterListItemPrefab);
				newItem.transform.SetParent(CharactersList.transform, false);

				newItem.GetComponent<CharacterListItem> ().Init (character, this, id);
				id++;

				CharactersScroll.AddChild (newItem);

				if (character == Player.Instance.CurrentCharacter)
				{
					currentCharacterID = CharactersScroll.ChildObjects.Length - 1;
				}
			}
		}
	
		CharactersScroll.StartingScreen = currentCharacterID;
		CharactersScroll.GoToScreen (currentCharacterID);

		UpdateCharacterButtons ();
	}

	void UpdateCharacterList()
	{
		foreach (GameObject go in CharactersScroll.ChildObjects) {
			if (go.GetComponent<CharacterListItem> () != null) {
				go.GetComponent<CharacterListItem> ().UpdateCharacter ();
			}
		}

		UpdateCharacterButtons ();
	}
}
