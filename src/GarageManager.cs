/*
 * Keeps the player's coin balance for the garage screen, loading it from PlayerPrefs in Start and
 * writing it back after purchases, ad rewards and spending, while refreshing the top-panel coin
 * text each time. Awake caches the CanvasGroup, Canvas, Canvas_IAP and dialog transforms and hides
 * the popups, so it must run before any method that uses canvas. The static ins reference lets
 * other scripts reach this instance. It also shows message and confirmation dialogs, toggles
 * top-panel buttons, forwards rotation calls to GarageCamera and loads scenes.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Monetization;
using UnityEngine.Events;

public class GarageManager : MonoBehaviour {
	private int coins;
	/// <summary>
	/// Counts only coins added through addCoins since Start reset it to zero; purchases, ad rewards
	/// and spending leave it unchanged.
	/// </summary>
	private int levelCoins;
	private Transform canvas;
	private Transform iapCanvas;
	private Transform canvasGroup;
	private Transform confirmationDialog;
	private Transform loadingImage;
	public bool isGarage=true;

	/// <summary>
	/// Set in Awake to the most recently awakened instance.
	/// </summary>
	public static GarageManager ins;
	
	void Awake(){
		Screen.fullScreen=true;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		ins=this;
		// GameObject.Find returns null when no object named CanvasGroup is active, so the lookups
		// that follow would throw.
		canvasGroup=GameObject.Find("CanvasGroup").transform;
		canvas=GameObject.Find("CanvasGroup").transform.Find("Canvas");
		iapCanvas=GameObject.Find("CanvasGroup").transform.Find("Canvas_IAP");
		confirmationDialog= canvas.Find("ConfirmationDialog");
		// Hidden at startup so popups appear only through their show methods.
		confirmationDialog.gameObject.SetActive(false);
		loadingImage= canvas.Find("LoadingImage");
		loadingImage.gameObject.SetActive(false);
		canvas.Find("MessageBoxImage").gameObject.SetActive(false);
		canvas.Find("PurchaseConfirmationImage").gameObject.SetActive(false);
	}
	// Use this for initialization
	void Start () {
		IAPManager.OnCoinsPurchased+=OnCoinsPurchased;
		// Falls back to 0 on a first run with no saved value.
		coins= PlayerPrefs.GetInt("Coins", 0);
		levelCoins=0;
		updateCoinsText();
	}

	void Update(){
		Screen.fullScreen=true;
	}
	public void loadGameScreen(){
		SceneManager.LoadScene("GameScreen");
	}
	public void updateCoinsText(){
		Transform coinsInfo=canvas.Find("TopPanelImage").Find("CoinInfo");
		coinsInfo.Find("CoinText").GetComponent<Text>().text=coins.ToString();	
		// Needs AnimationManager.ins to be set before any coin update.
		AnimationManager.ins.scaleUpAnimation(canvas.Find("TopPanelImage").Find("CoinInfo").Find("CoinImage"));
	}
	public void saveCoins(){
		 PlayerPrefs.SetInt("Coins", coins);
		 PlayerPrefs.Save();
	}

	public int getCoins(){
		return coins;
	}
	public int getLevelCoins(){
		return levelCoins;
	}
	/// <summary>
	/// Subscribed in Start; unlike addCoins, it saves the new balance right away.
	/// </summary>
	public void OnCoinsPurchased(int amount){
		this.coins=this.coins+amount;
		saveCoins();
		updateCoinsText();
		SoundManager.ins.playCountPrizeSound();
	}	
		public void OnRewardedAdReward(int amount){
		this.coins=this.coins+amount;
		saveCoins();
		updateCoinsText();
		SoundManager.ins.playCountPrizeSound();
	}
	/// <summary>
	/// Does not save: with 100 coins, addCoins(20, false) shows 120, but PlayerPrefs keeps 100
	/// until saveCoins runs.
	/// </summary>
	public void addCoins(int amount,bool playSound){
		this.coins=this.coins+amount;
		this.levelCoins=this.levelCoins+amount;
		updateCoinsText();
		if(playSound){
			SoundManager.ins.playCountPrizeSound();
		}
	}
	public Transform getCanvas(){
		return canvas;
	}
	public void hideMyCarsButton(){
		canvas.Find("TopPanelImage").Find("MyCarsButton").gameObject.SetActive(false);
	}
	public void showMyCarsButton(){
		canvas.Find("TopPanelImage").Find("MyCarsButton").gameObject.SetActive(true);
	}
	public void hideAllCarsButton(){
		canvas.Find("TopPanelImage").Find("AllCarsButton").gameObject.SetActive(false);
	}
	public void showAllCarsButton(){
		canvas.Find("TopPanelImage").Find("AllCarsButton").gameObject.SetActive(true);
	}
	public void hideCoinInfo(){
		canvas.Find("TopPanelImage").Find("CoinInfo").gameObject.SetActive(false);
	}
	public void showCoinInfo(){
		canvas.Find("TopPanelImage").Find("CoinInfo").gameObject.SetActive(true);
	}

	public void showMessageBox(string message){
		canvas.Find("MessageBoxImage").gameObject.SetActive(true);
		canvas.Find("MessageBoxImage").Find("Text").GetComponent<Text>().text=message;
	}
	
	public void closeMessageBox(){
		SoundManager.ins.playButtonClickSound();
		canvas.Find("MessageBoxImage").gameObject.SetActive(false);
	}
	void rateGame(){
	if (Application.platform == RuntimePlatform.Android){
		Application.OpenURL("market://details?id=com.example.garagegame");
	}
else if (Application.platform == RuntimePlatform.IPhonePlayer ||
		 Application.platform == RuntimePlatform.OSXPlayer) {
		Application.OpenURL("itms-apps://itunes.apple.com/app/idxxxxxxx");
	}
	}
	/// <summary>
	/// Each call adds new listeners that wrap the given actions, and they stay attached until
	/// closeConfirmationDialog clears them. The dialog should be closed before it is shown again.
	/// </summary>
	public void showConfirmationDialog(string msg,UnityAction yesAction,UnityAction noAction){
		if(confirmationDialog==null){
			return;
		}
		confirmationDialog.Find("YesButton").GetComponent<Button>().onClick.AddListener(delegate{yesAction.Invoke();});
		confirmationDialog.Find("NoButton").GetComponent<Button>().onClick.AddListener(delegate{noAction.Invoke();});
		confirmationDialog.Find("Text").GetComponent<Text>().text=msg;
		confirmationDialog.gameObject.SetActive(true);
		SoundManager.ins.playSound(SoundManager.ins.buttonClickSound);

	}

	public void closeConfirmationDialog(){
		if(confirmationDialog==null){
			return;
		}
		// RemoveAllListeners drops every listener on both buttons, including any set up in the
		// editor.
		confirmationDialog.Find("YesButton").GetComponent<Button>().onClick.RemoveAllListeners();
		confirmationDialog.Find("NoButton").GetComponent<Button>().onClick.RemoveAllListeners();
		confirmationDialog.gameObject.SetActive(false);
		SoundManager.ins.playSound(SoundManager.ins.buttonClickSound);
	}

	/// <summary>
	/// Amounts above the balance are ignored with no feedback: with 50 coins, spendCoins(80) leaves
	/// 50, so callers that care should check getCoins first.
	/// </summary>
	public void	spendCoins(int amount){
		if(coins<amount){
			return;
		}
		coins=coins-amount;
		saveCoins();
		updateCoinsText();
	}

	public void toggleAutoRotate(){
		GarageCamera.ins.toggleAutoRotate();
	}
	
	public void stopAutoRotate(){
		GarageCamera.ins.stopAutoRotate();
	}
	public void loadTestTrack(){
		// The loading image is activated before the scene switch starts.
		loadingImage.gameObject.SetActive(true);
		SceneManager.LoadScene("Level1");
	}

	public void loadTrackMenu(){
		SceneManager.LoadScene("TrackMenu");
	}
	
}
