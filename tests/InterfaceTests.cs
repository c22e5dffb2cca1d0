/*
 * Checks the HUD, menus, audio sliders, seed and FPS readouts, end music and menu camera. The
 * tests load scene 0 or start the game, run frames, and call UIManager's button methods directly.
 * They then read panels by name, the time scale, texts and mixer levels.
 */
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class InterfaceTests : GameTest
{
    /// <summary>
    /// Finds a panel by name; an unknown name gives null, and the following activeSelf then throws.
    /// </summary>
    static GameObject Panel(string name) => Scenes.panels.Find(p => p.name == name);

    [Fact]
    public void HudShowsHealthKeysAndMoney()
    {
        StartGame();
        Inventory.currentHealth = 5;
        Inventory.keysCollected = 2;
        PlayerPrefs.SetInt("Money", 42);
        Frames(1);
        Assert.Equal(1f, Field<Image>(Object.FindAnyObjectByType<HUDHandler>(), "totalHealthBar").fillAmount);
        // Health 5 gives a half-filled bar, tinted halfway from red to green.
        Assert.Equal(0.5f, Scenes.healthBar.fillAmount);
        Assert.Equal(Color.Lerp(Color.red, Color.green, 0.5f), Scenes.healthBar.color);
        Assert.Equal(2, Scenes.keyIcons.FindAll(k => k.activeSelf).Count);
        Assert.Equal("42", Scenes.moneyText.text);
    }

    [Fact]
    public void MenusPauseWinAndChangeScenes()
    {
        Engine.LoadScene(0);
        Frames(1);
        Scenes.ui.StartGame();
        // The switch to scene 1 is not immediate, so 40 frames are allowed for it.
        Frames(40);
        Assert.Equal(1, Engine.sceneIndex);

        Press(KeyCode.Escape);
        // Escape pauses with time scale 0, and pressing it again restores 1.
        Assert.Equal(0f, Time.timeScale);
        Assert.True(Panel("PauseMenu").activeSelf);
        Scenes.ui.OpenAudioSettings();
        Assert.True(Panel("AudioSettings").activeSelf && !Panel("PauseMenu").activeSelf);
        Scenes.ui.CloseAudioSettings();
        Assert.True(!Panel("AudioSettings").activeSelf && Panel("PauseMenu").activeSelf);
        Press(KeyCode.Escape);
        Assert.Equal(1f, Time.timeScale);
        Assert.False(Panel("PauseMenu").activeSelf);

        Inventory.bossKilled = true;
        Frames(1);
        Assert.True(Panel("WinScreen").activeSelf);
        // A won game slows time to 0.2 rather than stopping it.
        Assert.Equal(0.2f, Time.timeScale);
        var generator = Generator;
        Scenes.ui.RestartGame();
        Frames(1);
        Assert.False(Inventory.bossKilled);
        Assert.Equal(1f, Time.timeScale);
        // Restarting replaces the generator: the old one reads as destroyed and a new one exists.
        Assert.True(generator == null && Generator != null);

        // The flag is set before returning to the menu, so the next start must itself clear the
        // win screen and the time scale.
        Inventory.bossKilled = true;
        Scenes.ui.ReturnToMenu();
        Frames(1);
        Assert.Equal(0, Engine.sceneIndex);
        Scenes.ui.StartGame();
        Frames(40);
        Assert.False(Panel("WinScreen").activeSelf);
        Assert.Equal(1f, Time.timeScale);
        Scenes.ui.ExitGame();
        Assert.True(Engine.quitRequested);
    }

    [Fact]
    public void SlidersSetTheMixerAndComeBackAtStart()
    {
        PlayerPrefs.SetFloat("SFXVolume", 0.25f);
        Engine.LoadScene(0);
        Frames(1);
        var sfx = Field<Slider>(Scenes.ui, "sfxSlider");
        // The saved SFXVolume is read into the slider and into the mixer's SFX level when scene 0
        // loads.
        Assert.Equal(0.25f, sfx.value);
        Assert.True(Scenes.mixer.GetFloat("SFX", out float db));
        Assert.Equal(-55f, db);

        Field<Slider>(Scenes.ui, "masterSlider").value = 0.8f;
        Assert.True(Scenes.mixer.GetFloat("Master", out db));
        // Setting the slider writes the mixer level at once, with no frame run, and stores the
        // value under MasterVolume.
        Assert.Equal(0f, db, 4);
        Assert.Equal(0.8f, PlayerPrefs.GetFloat("MasterVolume"));
    }

    [Fact]
    public void SeedIsShownAsTheDungeonsSeed()
    {
        StartGame();
        // Reseeding with the dungeon's seed repeats its first draw, which the seed text must show.
        UnityEngine.Random.InitState(Seed);
        Assert.Equal("Seed:" + UnityEngine.Random.Range(0, 100), Scenes.seedText.text);
    }

    [Fact]
    public void FpsIsSmoothed()
    {
        Engine.LoadScene(1);
        Engine.RunFrame(1f);
        // A one-second frame shows 10, not 1, so the reading moves gradually; 100 frames at 1/30
        // bring it to 30.
        Assert.Equal("FPS: 10", Scenes.fpsText.text);
        for (int i = 0; i < 100; i++) Engine.RunFrame(1f / 30);
        Assert.Equal("FPS: 30", Scenes.fpsText.text);
    }

    [Fact]
    public void EndMusicReplacesTheMusicOnce()
    {
        StartGame();
        var music = Music;
        var endMusic = Field<AudioClip>(Panel("WinScreen").GetComponent<EndScreenMusicPlayer>(), "endMusic");
        Assert.NotSame(endMusic, music.clip);
        Panel("WinScreen").SetActive(true);
        Frames(60);
        Assert.Same(endMusic, music.clip);
        // Over 60 frames the end clip must be played exactly once.
        Assert.Single(music.played, endMusic);
    }

    [Fact]
    public void MenuCameraOrbitsThePivot()
    {
        Engine.LoadScene(0);
        Frames(50);
        var camera = Camera.main.transform;
        Assert.Equal(5f, new Vector3(camera.position.x, 0, camera.position.z).magnitude, 3);
        Assert.Equal(3f, camera.position.y);
        // -position points from the camera to the origin, so the camera looks at a pivot at the
        // origin, 5 away horizontally and 3 up.
        Assert.True(Vector3.Angle(camera.forward, -camera.position) < 0.1f);
    }
}
