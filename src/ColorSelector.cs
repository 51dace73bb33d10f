/*
 * Builds the paint palette from a chart texture and keeps the gloss and metallic sliders in sync
 * with the car being painted. The instance is published as a singleton in Awake.
 * CarSetupManager.showColorMenu calls initColorButtons and then the two slider setters, and each
 * generated button calls CarSetupManager.setColor with itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class ColorSelector : MonoBehaviour
{

    public Transform colorButtonPrefab;
    public Texture2D colorChart;
    private bool colorButtonsInitialized;

    public static ColorSelector ins;

    void Awake()
    {
        ins = this;
    }

    // Use this for initialization
    void Start()
    {
        colorButtonsInitialized = false;
    }

    public void initColorButtons()
    {
        // The flag makes repeated opens of the colour menu reuse the buttons rather than add
        // duplicates.
        if (colorButtonsInitialized) { return; } // Initialize only once

        int sampleStep = 30;
        int i = 0;

        Color c = Color.white;

        // Samples the chart row at y = 2 every 30 pixels from x = 1 (1, 31, 61, and so on). The
        // first sample always becomes a button; a later sample is skipped when it equals the last
        // colour kept. For example, a 100-pixel-wide chart yields at most four buttons.
        for (int x = 1; x < colorChart.width; x += sampleStep)
        {
            Color matchedPixel = colorChart.GetPixel(x, 2);
            if (matchedPixel == c && x > sampleStep) { continue; }
            c = matchedPixel;
            Transform t = Instantiate(colorButtonPrefab);
            t.GetComponent<Image>().color = matchedPixel;
            t.SetParent(CarHolderManager.ins.getScrollViewContent());
            t.localScale = Vector3.one;
            i++;
            // Labels are numbered from 1 and count only the buttons actually created, so skipped
            // samples leave no gaps.
            t.Find("NumberImage").Find("Text").GetComponent<Text>().text = "" + i;

            // t is declared inside the loop, so each listener captures its own button.
            t.GetComponent<Button>().onClick.AddListener(() => CarSetupManager.ins.setColor(t));
        }

        colorButtonsInitialized = true;
    }

    public void setGlossValue(float val)
    {
        Slider slider = GarageManager.ins.getCanvas().Find("ScrollView").Find("BgImage").Find("GlossSlider").GetComponent<Slider>();

        // Assigning value fires the slider's onValueChanged, so any handler hooked to it also runs
        // with this value.
        slider.value = val;
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");

    }

    public void setMetallicValue(float val)
    {
        Slider slider = GarageManager.ins.getCanvas().Find("ScrollView").Find("BgImage").Find("MetallicSlider").GetComponent<Slider>();

        slider.value = val;
        slider.transform.Find("ValueText").GetComponent<Text>().text = slider.value.ToString("F2");
    }

}
