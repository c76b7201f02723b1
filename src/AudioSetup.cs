/*
 * Restores saved volume levels into the mixer at startup. Each stored linear slider value is
 * converted to decibels with 20·log10, so 1 gives 0 dB and 0.5 about -6 dB. A missing key leaves
 * that mixer parameter unchanged.
 */
using UnityEngine;
using UnityEngine.Audio;

public class AudioSetup : MonoBehaviour {
    [SerializeField] private AudioMixer audioMixer;

    // Start is called before the first frame update
    void Start() {
        if (PlayerPrefs.HasKey("Master")) {
            float sliderValue = PlayerPrefs.GetFloat("Master");
            audioMixer.SetFloat("Master", Mathf.Log10(sliderValue) * 20);
        }

        if (PlayerPrefs.HasKey("Music")) {
            float sliderValue = PlayerPrefs.GetFloat("Music");
            audioMixer.SetFloat("Music", Mathf.Log10(sliderValue) * 20);
        }

        if (PlayerPrefs.HasKey("SFX")) {
            float sliderValue = PlayerPrefs.GetFloat("SFX");
            audioMixer.SetFloat("SFX", Mathf.Log10(sliderValue) * 20);
        }
    }
}
