/*
 * Drives one level-group button. On Start it counts how many levels from startLevel to endLevel
 * have been played and shows the count as "played/total". It enables the button only when the
 * group's first level, or every level, is unlocked. Groups with a coin price also show that price
 * and set a PlayerPrefs flag marking the group as paid.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelContainer : MonoBehaviour
{
    public int startLevel = 1;
    public int endLevel = 15;
    int totalLevels;

    public Transform progressText;

    public int neededCoins;

    // Start is called before the first frame update
    void Start()
    {
        // The range includes both ends: startLevel 1 and endLevel 15 give 15 levels.
        totalLevels = endLevel + 1 - startLevel;
        progressText = transform.Find("ProgressText");
        updateProgressText();
    }

    public void updateProgressText()
    {
        int totalLevelsPlayed = 0;
        for (int i = startLevel; i < endLevel + 1; i++)
        {
            // GetInt returns 0 for levels with no record, so only a stored value of exactly 1
            // counts as played.
            int levelPlayedBefore = PlayerPrefs.GetInt("LevelPlayedBefore_Level" + i);
            if (levelPlayedBefore == 1)
            {
                totalLevelsPlayed += 1;
            }
        }

        progressText.GetComponent<Text>().text = totalLevelsPlayed.ToString() + "/" + totalLevels.ToString();


        int firstLevelUnlocked = PlayerPrefs.GetInt("LevelUnlocked_" + startLevel, 0);

        int bAllLevelsUnlocked = PlayerPrefs.GetInt("AllLevelsUnlocked", 0);
        if (firstLevelUnlocked == 0 && bAllLevelsUnlocked == 0)
        {
            GetComponent<Button>().interactable = false;
        }
        else
        {
            GetComponent<Button>().interactable = true;
        }


        if (neededCoins > 0)
        {
            Transform coinImage = transform.Find("CoinImage");
            if(coinImage != null)
            {
                coinImage.Find("Text").GetComponent<Text>().text = neededCoins.ToString();
            }

            PlayerPrefs.SetInt("LevelNeedCoins_" + startLevel, 1); // For the welcome back script. 
            PlayerPrefs.Save();
        }
    }


    // Update is called once per frame
    void Update()
    {
        
    }
}
