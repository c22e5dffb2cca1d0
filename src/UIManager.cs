/*
 * Drives the menus and in-game UI. Start restores saved slider values. In game scenes, Update
 * toggles pause on Escape while the player is alive and shows the win screen once bossKilled is
 * set. The public methods act as button handlers for loading scenes, switching panels and setting
 * volumes. Each volume slider's 0 to 1 value maps linearly to -80 to 20 on a mixer parameter, and
 * the raw slider value is saved to PlayerPrefs under the key Start reads.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;

public class UIManager : MonoBehaviour
{
    [SerializeField] GameObject audioSettings;
    [SerializeField] GameObject mainMenu;
    [SerializeField] AudioMixer audioMixer;
    [SerializeField] Slider masterSlider;
    [SerializeField] Slider sfxSlider;
    [SerializeField] Slider musicSlider;
    [SerializeField] bool gameScene;
    [SerializeField] GameObject winScreen;
    [SerializeField] PlayerInventory playerInventory;

    void Start()
    {
        // Scenes without all three sliders assigned skip loading; the second arguments are the
        // defaults used when nothing is saved yet.
        if (masterSlider != null && sfxSlider != null && musicSlider != null)
        {
            // Load saved values or set to default
            masterSlider.value = PlayerPrefs.GetFloat("MasterVolume", 0.69f); 
            sfxSlider.value = PlayerPrefs.GetFloat("SFXVolume", 0.9f);
            musicSlider.value = PlayerPrefs.GetFloat("MusicVolume", 0.84f);
        }
    }

    void Update()
    {
        if (gameScene)
        {
            // Once the player is dead, Escape leaves the death screen and its frozen time alone.
            if (Input.GetKeyDown(KeyCode.Escape) && playerInventory.currentHealth > 0f)
            {
                // A timeScale of exactly 0 means paused, so Escape toggles.
                if (Time.timeScale == 0f)
                {
                    Time.timeScale = 1f;
                    Cursor.lockState = CursorLockMode.Locked;
                    Cursor.visible = false;
                    mainMenu.SetActive(false);
                    audioSettings.SetActive(false);
                }
                else
                {
                    Cursor.lockState = CursorLockMode.None;
                    Cursor.visible = true;
                    Time.timeScale = 0f;
                    mainMenu.SetActive(true);
                }
            }

            // This runs every frame while the flag is set, so it reapplies the 0.2 time scale even
            // right after the Escape branch above has set it to 0.
            if (playerInventory.bossKilled)
            {
                winScreen.SetActive(true);
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
                Time.timeScale = 0.2f;
            }
        }
    }

    public void ResumeGame()
    {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        Time.timeScale = 1f;
        mainMenu.SetActive(false);
    }

    public void ExitGame()
    {
        Application.Quit();
    }

    public void StartGame()
    {

        SceneManager.LoadScene(1);

    }

    public void BackToMenu()
    {
        SceneManager.LoadScene(0 );
    }

    public void OpenAudioSettings()
    {
        mainMenu.SetActive(false);
        audioSettings.SetActive(true);
    }

    public void CloseAudioSettings()
    {
        mainMenu.SetActive(true);
        audioSettings.SetActive(false);
    }

    public void setMasterVolume()
    {
        // Mathf.Lerp clamps the slider value to 0 to 1: 0.69 gives -80 + 100 * 0.69 = -11.
        float volume = Mathf.Lerp(-80f, 20f, masterSlider.value);
        audioMixer.SetFloat("Master", volume);
        PlayerPrefs.SetFloat("MasterVolume", masterSlider.value);
    }

    public void setSFXVolume()
    {
        float volume = Mathf.Lerp(-80f, 20f, sfxSlider.value);
        audioMixer.SetFloat("SFX", volume);
        PlayerPrefs.SetFloat("SFXVolume", sfxSlider.value);
    }

    public void setMusicVolume()
    {
        float volume = Mathf.Lerp(-80f, 20f, musicSlider.value);
        audioMixer.SetFloat("Music", volume);
        PlayerPrefs.SetFloat("MusicVolume", musicSlider.value);
    }

    public void RestartGame()
    {
        // The asset keeps bossKilled across the reload; without clearing it, the win screen would
        // reappear at once.
        playerInventory.bossKilled = false;
        // reset the game
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
        // LoadScene completes on a later frame, so these settings still carry into the reloaded
        // scene.
        Time.timeScale = 1f;
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
    }

    public void ReturnToMenu()
    {
        // Cleared for the same reason as in RestartGame, before the next game starts from the menu.
        playerInventory.bossKilled = false;
        Time.timeScale = 1f;
        SceneManager.LoadScene(0);
    }
}
