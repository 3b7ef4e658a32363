/*
 * Handles the menu buttons: starting the game, quitting and fullscreen. It also maps the volume
 * slider to the mixer and keeps the slider value in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.Audio;

public class MainMenu : MonoBehaviour
{
    public Slider volumeSlider;
    public AudioMixer mixer;

    private void OnEnable()
    {

        if (PlayerPrefs.HasKey("sliderValue"))
        {
            volumeSlider.value = PlayerPrefs.GetFloat("sliderValue");
        }

    }

    public void PlayGame()
    {
        // From index 0 this loads index 1, the scene in which GameManager runs the game.
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex + 1);
    }

    public void QuitGame()
    {
        Application.Quit();
    }

    public void SetVolume(float sliderValue)
    {
        // This turns the linear slider into decibels: 1 gives 0 dB, 0.5 gives about -6 dB, and 0.1
        // gives -20 dB.
        mixer.SetFloat("MainVolume", Mathf.Log10(sliderValue) * 20);
        PlayerPrefs.SetFloat("sliderValue", sliderValue);
        PlayerPrefs.Save();
    }

    public void SetFullscreen(bool isFullscreen)
    {
        Screen.fullScreen = isFullscreen;
    }
}
