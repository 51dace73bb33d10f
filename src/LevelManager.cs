/*
 * Controls the level select screen. A group button calls loadLevelGroup, which checks that the
 * group is unlocked and paid for, then labels and locks the shared level buttons and shows the
 * levels panel. An unpaid group opens the coin pay panel instead, where payCoinsForLevel deducts
 * the price and calls loadLevelGroup again. A level button calls LoadLevel, which loads the scene
 * named after its number. currentLevelContainer ties these steps together, so the pay panel
 * methods need loadLevelGroup to have run first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class LevelManager : MonoBehaviour
{
    public Transform loadingImage;

    Transform levelGroupPanel;
    Transform levelsPanel;
    Transform coinPayPanel;


    LevelContainer currentLevelContainer;



    public static LevelManager ins;
    void Awake()
    {
        ins = this;

        // Written on every load of this scene, so level 1 is always unlocked.
        PlayerPrefs.SetInt("LevelUnlocked_1", 1); //Unlock first level.
        PlayerPrefs.Save();
    }

    // Start is called before the first frame update
    void Start()
    {
        levelGroupPanel = GameObject.Find("Canvas").transform.Find("LevelGroupPanel");
        levelsPanel = GameObject.Find("Canvas").transform.Find("LevelsPanel");
        coinPayPanel = GameObject.Find("Canvas").transform.Find("LevelCoinsPayPanel");

        levelsPanel.gameObject.SetActive(false);
        loadingImage.gameObject.SetActive(false);

        hideCoinPayPanel();
    }


    /// <summary>
    /// Reopens the group whose startLevel is stored under ShowCoinPayPanel. The key is reset only
    /// when a matching container is found, so a value with no match stays stored for the next call.
    /// </summary>
    public void checkForCoinPayPanelMesssage()
    {
        int startLevel = PlayerPrefs.GetInt("ShowCoinPayPanel", 0);
        if (startLevel > 0)
        {
            // Find the level container that has this startLevel
            LevelContainer[] levelContainers = FindObjectsOfType<LevelContainer>();
            for (int i = 0; i < levelContainers.Length; i++)
            {
                LevelContainer levelContainer = levelContainers[i];
                if(levelContainer.startLevel == startLevel)
                {
                    loadLevelGroup(levelContainer);
                    PlayerPrefs.SetInt("ShowCoinPayPanel", 0);
                    PlayerPrefs.Save();
                    break;
                }
            }
        }
    }





    public void closeLevelsPanel()
    {
        SoundManager.ins.playButtonClickSound();

        levelsPanel.gameObject.SetActive(false);
    }

    public void loadLevelGroup(LevelContainer levelContainer)
    {
        SoundManager.ins.playButtonClickSound();

        currentLevelContainer = levelContainer;




        // A locked group does nothing, matching the disabled button state that LevelContainer
        // sets.
        int firstLevelUnlocked = PlayerPrefs.GetInt("LevelUnlocked_" + currentLevelContainer.startLevel, 0);
        int bAllLevelsUnlocked = PlayerPrefs.GetInt("AllLevelsUnlocked", 0);
        if (firstLevelUnlocked == 0 && bAllLevelsUnlocked == 0)
        {
            return;
        }



        int coinsPaidForLevel = PlayerPrefs.GetInt("CoinsPaidForLevel_" + currentLevelContainer.startLevel, 0);
        // Payment is recorded by the group's startLevel, so paying once opens the whole group.
        if(currentLevelContainer.neededCoins > 0 && coinsPaidForLevel == 0)
        {
            showCoinPayPanel();
            return;
        }




        // The buttons are shared by all groups: button k shows level startLevel+k-1, so for a
        // group starting at 16, LevelButton_1 shows 16. The panel needs at least as many buttons
        // as the largest group has levels.
        int levelButtonIndex = 1;
        for (int i = currentLevelContainer.startLevel; i < currentLevelContainer.endLevel + 1; i++)
        {
            Transform levelButton = levelsPanel.Find("LevelButtons").Find("LevelButton_" + levelButtonIndex);
            levelButton.Find("Text").GetComponent<Text>().text = i.ToString();




            int levelUnlockedForSure = PlayerPrefs.GetInt("LevelUnlocked_" + i, 0);
            if (levelUnlockedForSure == 1 || bAllLevelsUnlocked == 1)
            {
                levelButton.Find("Locked").gameObject.SetActive(false);
                levelButton.GetComponent<Button>().interactable = true;
            }
            else
            {
                levelButton.Find("Locked").gameObject.SetActive(true);
                levelButton.GetComponent<Button>().interactable = false;
            }



            levelButtonIndex += 1;
        }

        levelsPanel.gameObject.SetActive(true);
    }



    public void LoadLevel(Transform button)
    {
        if (button.Find("Locked").gameObject.activeSelf)
        {
            return;
        }

        // The scene name is rebuilt from the label set in loadLevelGroup: label 7 loads the scene
        // Level7, so every level needs a scene with that exact name in the build.
        string levelSceneName = "Level" + button.Find("Text").GetComponent<Text>().text;

        SoundManager.ins.playButtonClickSound();
        loadingImage.gameObject.SetActive(true);
        SceneManager.LoadScene(levelSceneName);
    }





    public void showCoinPayPanel()
    {
        coinPayPanel.gameObject.SetActive(true);

        // Example: with a price of 500 and 320 coins, the message says 180 more coins are needed.
        int totalCoins = PlayerPrefs.GetInt("Coins", 0);
        coinPayPanel.Find("BgImage").Find("TotalCoinsText").GetComponent<Text>().text = "Total Coins: " + totalCoins.ToString();

        Text message = coinPayPanel.Find("BgImage").Find("MessageText").GetComponent<Text>();
        message.text = "You need to spend " + currentLevelContainer.neededCoins + " coins to play this stage.";
        if (totalCoins < currentLevelContainer.neededCoins)
        {
            message.text
                = "You don't have enough coins to play this stage. You need " + (currentLevelContainer.neededCoins - totalCoins) + " more coins.";
        }


    }

    public void hideCoinPayPanel()
    {
        coinPayPanel.gameObject.SetActive(false);
    }

    public void payCoinsForLevel()
    {
        int totalCoins = PlayerPrefs.GetInt("Coins", 0);
        // With too few coins the panel just closes and nothing is charged.
        if (totalCoins < currentLevelContainer.neededCoins)
        {
            hideCoinPayPanel();
            return;
        }


        totalCoins -= currentLevelContainer.neededCoins;
        PlayerPrefs.SetInt("Coins", totalCoins);
        PlayerPrefs.Save();

        PlayerPrefs.SetInt("CoinsPaidForLevel_" + currentLevelContainer.startLevel, 1);
        PlayerPrefs.Save();


        // Now that the payment flag is set, loadLevelGroup passes the payment check and opens the
        // levels panel.
        loadLevelGroup(currentLevelContainer);
        hideCoinPayPanel();
    }


    public void loadGameScreen ()
    {
        loadingImage.gameObject.SetActive(true);
        SceneManager.LoadScene("GameScreen"); 
    }



    private void Update()
    {
        // Escape also reports the Android back button, so both lead back to GameScreen.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            SceneManager.LoadScene("GameScreen"); // Better here on update, instead of adding it on home manager or GameManager
        }
    }


}
