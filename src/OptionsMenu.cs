/*
 * Fills the resolution dropdown and the volume sliders from the display and from saved player
 * preferences, then records the player's picks. Volume changes take effect in the audio mixer
 * immediately. Resolution and fullscreen are only stored until ApplyResolution commits both in one
 * Screen.SetResolution call.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using System.Linq;

public class OptionsMenu : MonoBehaviour
{
    public AudioMixer audioMixer;
    public Dropdown resolutionDropdown;

    Resolution[] resolutions;
    int resolutionIndex;

    public Toggle fullscreenToggle;
    bool fullscreen;

    [SerializeField]
    private Slider masterSlider;
    [SerializeField]
    private Slider musicSlider;
    [SerializeField]
    private Slider sfxSlider;

    void Start()
    {
        // Copying only width and height drops the refresh rate, so Distinct merges modes that
        // differ only in refresh rate into one dropdown entry.
        resolutions = Screen
            .resolutions
            .Select(resolution => new Resolution{width = resolution.width, height = resolution.height})
            .Distinct()
            .ToArray();

        resolutionDropdown.ClearOptions();

        System.Collections.Generic.List<string> options = new System.Collections.Generic.List<string>();

        // Stays 0, the first entry, when no listed size matches the current resolution.
        int aktuellResolutionIndex = 0;

        for(var i = 0; i < resolutions.Length; i++)
        {
            string option = resolutions[i].width + " x " + resolutions[i].height;
            options.Add(option);

            if(resolutions[i].width == Screen.currentResolution.width && resolutions[i].height == Screen.currentResolution.height)
            {
                aktuellResolutionIndex = i;
            }
        }

        resolutionDropdown.AddOptions(options);

        SetFullscreen(Screen.fullScreen);

        fullscreenToggle.isOn = fullscreen;

        resolutionDropdown.value = aktuellResolutionIndex;
        resolutionDropdown.RefreshShownValue();

        // Each key is read only if it was saved before; otherwise the slider keeps its scene
        // default. The stored value is the raw slider value, not decibels.
        if (PlayerPrefs.HasKey("Master"))
        {
            masterSlider.value = PlayerPrefs.GetFloat("Master");
        }
        
        if (PlayerPrefs.HasKey("Music"))
        {
            musicSlider.value = PlayerPrefs.GetFloat("Music");
        }

        if (PlayerPrefs.HasKey("SFX"))
        {
            sfxSlider.value = PlayerPrefs.GetFloat("SFX");
        }
    }

    public void SetMasterVolume(float value)
    {
        // Converts the linear slider value to decibels: 1 gives 0 dB and 0.5 gives about -6 dB.
        audioMixer.SetFloat("Master", Mathf.Log10(value) * 20);
        PlayerPrefs.SetFloat("Master", value);
    }
    
    public void SetMusicVolume (float value)
    {
        audioMixer.SetFloat("Music", Mathf.Log10(value) * 20);
        PlayerPrefs.SetFloat("Music", value);
    }

    public void SetSfxVolume (float value)
    {
        audioMixer.SetFloat("SFX", Mathf.Log10(value) * 20);
        PlayerPrefs.SetFloat("SFX", value);
    }

    public void SetFullscreen (bool value)
    {
        fullscreen = value;
    }

    public void SetResolution (int value)
    {
        resolutionIndex = value;
    }

    /// <summary>
    /// Uses the index and fullscreen flag last recorded by SetResolution and SetFullscreen;
    /// resolutionIndex is 0 until SetResolution is called.
    /// </summary>
    public void ApplyResolution()
    {
        Resolution res = resolutions[resolutionIndex];
        Screen.SetResolution(res.width, res.height, fullscreen);
    }
}
