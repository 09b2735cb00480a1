/*
 * Menu settings panel: LoadSettingsMenu reads the current screen state and shows the items, each
 * Click method changes one setting and rewrites every label, and ClickReturn applies any pending
 * window size before it hides the panel and hands control back to MenuMain. Quality, fullscreen,
 * volumes and vibration take effect at once; the window size waits for UpdateSettings(true).
 */
using UnityEngine;
using UnityEngine.UI;

// Settings panel of the menu, driven by MenuMain's left/right/up/down handling
public class SettingsMain : MonoBehaviour
{
    private static SettingsMain instance;

    public static SettingsMain I
    {
        get
        {
            if (instance == null) { instance = new SettingsMain(); }
            return instance;
        }
    }

    public GameObject SettingsItems;
    public Text TextVisualQuality, TextFullscreen, TextWindowSize, TextEffectsVolume, TextMusicVolume, TextVibration, TextReturn;

    /// <summary>
    /// Paired by index with Heights, so entry i is one window size.
    /// </summary>
    static readonly int[] Widths = { 1280, 1600, 1920 };
    static readonly int[] Heights = { 720, 900, 1080 };

    // static so the chosen levels survive loading the next track's scene
    static int effectsLevel = 10;
    static int musicLevel = 10;
    int windowIndex;
    bool windowChanged;
    bool fullScreen;

    void Awake()
    {
        instance = this;
    }

    void Start()
    {
        SettingsItems.SetActive(false);
    }

    public void LoadSettingsMenu()
    {
        fullScreen = Screen.fullScreen;
        windowIndex = 0;
        // A screen size that is not in the table leaves windowIndex at 0, so the first size is
        // shown.
        for (int i = 0; i < Widths.Length; i++)
        {
            if (Screen.width == Widths[i] && Screen.height == Heights[i])
            {
                windowIndex = i;
            }
        }

        SettingsItems.SetActive(true);
        UpdateTexts();
    }

    public void ClickVisualQuality()
    {
        // Steps to the next quality level, wrapping from the last back to the first.
        QualitySettings.SetQualityLevel((QualitySettings.GetQualityLevel() + 1) % QualitySettings.names.Length);
        UpdateTexts();
    }

    public void ClickFullScreen()
    {
        // Screen.fullScreen only changes next frame, so keep our own copy for the text
        fullScreen = !fullScreen;
        Screen.fullScreen = fullScreen;
        UpdateTexts();
    }

    // chosen here, applied by UpdateSettings when the selection leaves the item
    public void ClickWindowSize(bool fromLeft)
    {
        // Adding the length keeps the result non-negative: at index 0 going left, (0 - 1 + 3) % 3
        // = 2, the last size.
        windowIndex = (windowIndex + (fromLeft ? -1 : 1) + Widths.Length) % Widths.Length;
        windowChanged = true;
        UpdateTexts();
    }

    public void UpdateSettings(bool apply)
    {
        if (apply && windowChanged)
        {
            // Uses the panel's own fullscreen copy, so a toggle made this frame is kept.
            Screen.SetResolution(Widths[windowIndex], Heights[windowIndex], fullScreen);
            windowChanged = false;
        }
        UpdateTexts();
    }

    public void ClickEffectsVolume(bool fromLeft)
    {
        // Levels stay within 0 to 10; the mixer gets the decibel value and the label gets the
        // level.
        effectsLevel = Mathf.Clamp(effectsLevel + (fromLeft ? -1 : 1), 0, 10);
        SoundControl.I.Mixer.SetFloat("EffectsVolume", Decibels(effectsLevel));
        UpdateTexts();
    }

    public void ClickMusicVolume(bool fromLeft)
    {
        musicLevel = Mathf.Clamp(musicLevel + (fromLeft ? -1 : 1), 0, 10);
        SoundControl.I.Mixer.SetFloat("MusicVolume", Decibels(musicLevel));
        UpdateTexts();
    }

    public void ClickControllerVibration()
    {
        SoundControl.I.VibrationAllowed = !SoundControl.I.VibrationAllowed;
        UpdateTexts();
    }

    public void ClearItemsWhite()
    {
        // Resets all seven labels, Return included, to white.
        foreach (Text t in new Text[] { TextVisualQuality, TextFullscreen, TextWindowSize, TextEffectsVolume, TextMusicVolume, TextVibration, TextReturn })
        {
            t.color = Color.white;
        }
    }

    public void ClickReturn()
    {
        UpdateSettings(true);
        SettingsItems.SetActive(false);
        MenuMain.I.IsShowingSettings = false;
        MenuMain.I.ReturnFromSettings();
    }

    static float Decibels(int level)
    {
        // Linear level to decibels: 10 gives 0 dB, 5 gives about -6 dB and 1 gives -20 dB; 0 would
        // give minus infinity, so -80 dB is used instead.
        return level == 0 ? -80f : 20f * Mathf.Log10(level / 10f);
    }

    void UpdateTexts()
    {
        TextVisualQuality.text = "◀Quality: " + QualitySettings.names[QualitySettings.GetQualityLevel()] + "▶";
        TextFullscreen.text = "◀Fullscreen: " + (fullScreen ? "On" : "Off") + "▶";
        TextWindowSize.text = "◀Window: " + Widths[windowIndex] + " x " + Heights[windowIndex] + "▶";
        TextEffectsVolume.text = "◀Effects Volume: " + effectsLevel + "▶";
        TextMusicVolume.text = "◀Music Volume: " + musicLevel + "▶";
        TextVibration.text = "◀Vibration: " + (SoundControl.I.VibrationAllowed ? "On" : "Off") + "▶";
    }
}
