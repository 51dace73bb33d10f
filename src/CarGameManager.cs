/*
 * Runs the race scene's start-up and crash flow. Awake publishes the instance through a static
 * field. Start finds the UI under CanvasGroup by name, wires the end window's restart, back and
 * rate buttons, hides that window and the loading image, and marks the race running. Update polls
 * gameState each frame, and on LevelFailed, OnGameFailed fills and shows the end window. Every
 * scene-leaving method saves coins before loading the next scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class CarGameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so other scripts can reach it from their own Start. Each new scene instance
    /// overwrites it.
    /// </summary>
    public static CarGameManager ins;
    private bool raceStarted;

    public enum GameState
    {
        Paused,
        Startup,
        StartRunning,
        LoadingCandyRack,
        Running,
        LevelCompletedAnimation,
        LevelCompleted,
        LevelFailedAnimation,
        LevelFailed,
        AddMoveWindow,
        AddLifeWindow,
        QuitGameWindow,
        LoadingLevel,
        IAPWindow
    }

    public GameState gameState;
    public GameState previousState;

    /**
	 * Transform holders
	 */
    Transform canvas;
    Transform iapCanvas;
    Transform canvasGroup;

    Transform levelEndWindow;

    Transform loadingImage;

    void Awake()
    {
        ins = this;
    }

    void Start()
    {
        canvasGroup = GameObject.Find("CanvasGroup").transform;
        // GameObject.Find returns null if nothing has the name, and reading transform then throws.
        // A missing child makes Transform.Find return null, so the calls on canvas below fail.
        canvas = GameObject.Find("CanvasGroup").transform.Find("Canvas");
        iapCanvas = GameObject.Find("CanvasGroup").transform.Find("Canvas_IAP");

        levelEndWindow = canvas.Find("LevelEndWindow");
        levelEndWindow.Find("Image").Find("RestartButton").GetComponent<Button>().onClick.AddListener(() => { restartLevel(); });

        // hide by default
        levelEndWindow.gameObject.SetActive(false);
        levelEndWindow.Find("Image").Find("BackButton").GetComponent<Button>().onClick.AddListener(() => { loadGarage(); });
        levelEndWindow.Find("Image").Find("RateButton").GetComponent<Button>().onClick.AddListener(() => { rateGame(); });

        loadingImage = canvas.Find("LoadingImage");
        loadingImage.gameObject.SetActive(false);

        raceStarted = true;
        // Starting in Running keeps the end window hidden until gameState is set to LevelFailed.
        gameState = GameState.Running;

        StartCoroutine(startupJobsCoroutine());
    }

    IEnumerator startupJobsCoroutine()
    {
        // The wait moves hideGui out of Start into a later frame, after the Start methods of this
        // scene's objects have run.
        yield return new WaitForSeconds(0.01f);

        //hide game from start
        hideGui();
    }

    private void hideGui()
    {
        CarHolderManager.ins.hideTuningPanel();
        CarHolderManager.ins.hideNavigationButtons();
        GarageManager.ins.hideMyCarsButton();
        GarageManager.ins.hideAllCarsButton();
    }

    public void Update()
    {
        // While the state stays LevelFailed, this runs every frame. OnGameFailed's activeSelf
        // check makes the ad, the texts and the coin save happen only once.
        if (gameState == GameState.LevelFailed)
        {
            OnGameFailed();
        }
    }

    private void OnGameFailed()
    {
        //No need to show when already visible
        if (levelEndWindow.gameObject.activeSelf)
        {
            return;
        }
        AdsManager.ins.increaseAdsCounter();
        AdsManager.ins.showInterstitial();

        //show on screen
        levelEndWindow.gameObject.SetActive(true);
        //Set texts
        levelEndWindow.Find("Image").Find("Text").GetComponent<Text>().text = "Crashed";
        levelEndWindow.Find("Image").Find("CoinsEarnedText").GetComponent<Text>().text = "Coins Earned: " + GarageManager.ins.getLevelCoins();
        levelEndWindow.Find("Image").Find("TotalCoinsText").GetComponent<Text>().text = "Total Coins: " + GarageManager.ins.getCoins();
        // The rate button shows only when total coins exceed 500: at 500 it is hidden, at 501 it
        // is shown.
        if (GarageManager.ins.getCoins() > 500)
        {
            levelEndWindow.Find("Image").Find("RateButton").gameObject.SetActive(true);
        }
        else
        {
            levelEndWindow.Find("Image").Find("RateButton").gameObject.SetActive(false);
        }
        //save collected coins
        GarageManager.ins.saveCoins();
    }

    public void loadGarage()
    {
        loadingImage.gameObject.SetActive(true);
        GarageManager.ins.saveCoins();
        SceneManager.LoadScene("Garage");
    }

    public void loadTrackMenu()
    {
        GarageManager.ins.saveCoins();
        SceneManager.LoadScene("TrackMenu");
    }

    public void restartLevel()
    {
        GarageManager.ins.saveCoins();
        // Reloading the active scene by build index restarts the same track with fresh objects and
        // a new CarGameManager.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
    }

    public bool isRaceStarted()
    {
        return raceStarted;
    }

    private void rateGame()
    {
        // On any other platform the rate button does nothing.
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.OpenURL("market://details?id=com.example.carracing");
        }
        else if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.OSXPlayer)
        {
            Application.OpenURL("itms-apps://itunes.apple.com/app/idxxxxxx");
        }
    }
}
