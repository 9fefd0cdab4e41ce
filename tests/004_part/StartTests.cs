/*
 * Plays the game through its title screen using scripted controller commands, such as presses,
 * held axes and frame waits, then checks scenes, UI, audio mixer levels and save data. Each test
 * first reaches a ready title screen, either through TitleReady or through FromTitle with save
 * entries written as key:value strings. TitleReady starts the game and returns only after the
 * title's wait screen has gone from opaque to clear. The tests then press Cross or Square and
 * follow the load into the next scene. All tests except the Square one end by checking that
 * Engine.Exceptions is empty.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The game run through its start, from the title screen, with scripted controller commands
[Collection("Game")]
public class StartTests : GameTest
{
    // The title screen up, its wait screen faded out
    static TitleScreen TitleReady()
    {
        GameStart.Begin();
        Run("wait 1");
        TitleScreen title = UnityEngine.Object.FindObjectOfType<TitleScreen>();
        // One frame after Begin the wait screen is still fully opaque, so the fade is known to
        // start from 1 before the wait for 0.
        Assert.Equal(1f, title.waitScreen.alpha);
        Until(() => title.waitScreen.alpha == 0f, 1000);
        Run("wait 1");
        return title;
    }

    static bool Deformed(PlanetoidSetup planet)
    {
        // A vertex counts as moved when its distance from the mesh origin differs from 0.5 by more
        // than 0.01. For example, a vertex at magnitude 0.52 makes this true, while an untouched
        // sphere of radius 0.5 gives false.
        return planet.GetComponent<MeshFilter>().mesh.vertices.Any(v => Mathf.Abs(v.magnitude - 0.5f) > 0.01f);
    }

    [Fact]
    public void TitleScreenMakesTheSkyAndStarsAndCrossLoadsTheGame()
    {
        TitleScreen title = TitleReady();
        Assert.Equal("SkyboxCubemap", Camera.main.GetComponent<Skybox>().material.GetTexture("_Tex").name);
        Texture2D stars = (Texture2D)BackgroundCamera.Instance.starParticles.GetComponent<Renderer>().material.mainTexture;
        Assert.Equal("StarTexture", stars.name);
        // Walks all 1024×1024 pixels in rows, with i % 1024 as x and i / 1024 as y, looking for at
        // least one pure white star. For example, i = 1025 reads pixel (1, 1).
        Assert.Contains(Enumerable.Range(0, 1024 * 1024), i => stars.GetPixel(i % 1024, i / 1024) == Color.white);
        // No Rewired player is bound before Cross, and the press binds player 0.
        Assert.Null(WalkControl.player);

        Run("press Cross; wait 60");
        Assert.Same(Rewired.ReInput.players.GetPlayer(0), WalkControl.player);
        // After Cross, the wait screen fades back in to cover the load of the main scene.
        Assert.True(title.waitScreen.alpha > 0f);
        Run("wait 140");
        Assert.Equal("MainGameScene", SceneManager.GetActiveScene().name);
        Assert.Null(UnityEngine.Object.FindObjectOfType<TitleScreen>());
        Assert.NotNull(SystemManager.Instance);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SquareLoadsTheLanguageSelectSceneEmpty()
    {
        TitleReady();
        Run("press Square; wait 2");
        Assert.Equal("LanguageSelectScreen", SceneManager.GetActiveScene().name);
        Assert.Null(UnityEngine.Object.FindObjectOfType<TitleScreen>());
        // The language select scene is expected to hold no camera at all.
        Assert.Null(UnityEngine.Object.FindObjectOfType<Camera>());
    }

    [Fact]
    public void NewGameAppliesTheSettingsScalesTheUISetsUpThePlanetAndPlaysTheIntro()
    {
        FromTitle("invertVerticalFlight:1", "musicVolume:1", "difficulty:0");
        SettingsManager settings = SettingsManager.Instance;
        Assert.True(settings.invertFlightYToggle.isOn);
        Assert.False(settings.invertFlightXToggle.isOn);
        Assert.Equal(Localization.GetString("difficulty_basic"), settings.difficultyDisplay.text);
        Assert.Equal(Localization.GetString("volume_quiet"), settings.musicDisplay.text);
        float volume;
        Assert.True(settings.musicMaster.audioMixer.GetFloat("MasterMusic", out volume));
        // With these save values the music display reads quiet and the mixer's MasterMusic level
        // is -10.
        Assert.Equal(-10f, volume);

        // no UI scale saved: the scaling screen holds the game until Cross
        Assert.True(settings.scalingUI.activeSelf);
        // While the scaling screen waits, the system still initialises and the planet is not yet
        // deformed.
        Run("wait 100");
        Assert.True(SystemManager.isInit);
        Assert.False(Deformed(SystemManager.Instance.initPlanet));
        // Holding zaxis at 1 for 20 frames changes the scale, and the test only requires it to end
        // between 0.8 and 0.99.
        Run("axis zaxis 1; wait 20; axis zaxis 0; press Cross; wait 1");
        Assert.False(settings.scalingUI.activeSelf);
        Assert.InRange(settings.uiScale, 0.8f, 0.99f);
        Assert.Equal(settings.uiScale, settings.uiParent.localScale.x);
        // The save stores the scale as a whole percent, cut down rather than rounded, so a scale
        // of 0.876 is saved as 87.
        Assert.Equal((int)(settings.uiScale * 100f), SaveGameManager.Instance.GetSaveDataInt("uiScale"));

        // the first planet, its label, the sky and stars, then the story intro waits for Cross
        PlanetoidSetup planet = SystemManager.Instance.initPlanet;
        Until(() => StartGameManager.Instance.introScreen.alpha == 1f, 1500);
        Assert.Equal(TerrainDeformation.TerrainStyle.Desert, planet.GetComponent<TerrainDeformation>().terrainStyle);
        Assert.True(Deformed(planet));
        Assert.Equal("PlanetTexture", planet.GetComponent<Renderer>().material.mainTexture.name);
        Assert.Empty(planet.GetComponentsInChildren<Deformer>());
        Assert.NotNull(planet.GetComponentInChildren<Crater>()); // the robot's landing on it
        Assert.NotNull(planet.GetComponentInChildren<UnityEngine.UI.Text>(true));
        Assert.Equal("StarTexture", BackgroundCamera.Instance.starParticles.GetComponent<Renderer>().material.mainTexture.name);
        Assert.True(SystemManager.isInit);
        Assert.Same(planet.gameObject, WalkControl.Instance.landedPlanet);

        Run("wait 30; press Cross; wait 70");
        Assert.False(SystemManager.isInit);
        Assert.Equal(0f, StartGameManager.Instance.introScreen.alpha);
        Until(() => RobotThoughts.waitForDialog, 300); // the robot's opening thoughts wait for Cross
        // Dismisses at most five bubbles, each after 60 frames, and stops early once no dialog is
        // waiting.
        for (int i = 0; i < 5 && RobotThoughts.waitForDialog; i++) Run("wait 60; press Cross; wait 1");
        Until(() => NotificationUIManager.Instance.notificationPopup.isEnabled, 600);
        // Compares only the end of the popup text with the localized string minus its first
        // character.
        Assert.EndsWith(Localization.GetString("tut_walk").Substring(1), NotificationUIManager.Instance.notificationPopup.GetComponentInChildren<UnityEngine.UI.Text>().text);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ReturningGameSkipsTheIntroWithItsSavedProgress()
    {
        FromTitle("ReturnGame:1", "TutorialComplete:1", "uiScale:90", "StorySegmentsCollected:2", "FirstSystemCompleted:1");
        Assert.False(SettingsManager.Instance.scalingUI.activeSelf);
        // A saved uiScale of 90 means 90 percent, so the scale is 0.9, compared to four decimals.
        Assert.Equal(0.9f, SettingsManager.Instance.uiParent.localScale.x, 4);
        // A returning game with its tutorial complete shows neither the scaling screen nor the
        // intro, so no Cross press is needed here.
        Until(() => !SystemManager.isInit, 1500);
        Assert.Equal(0f, StartGameManager.Instance.introScreen.alpha);
        Assert.True(NotificationUIManager.Instance.tutorialCompleted);
        Assert.Equal(2, SaveGameManager.Instance.GetSaveDataInt(SaveGameManager.SaveData.StorySegmentsCollected));
        Assert.Empty(Engine.Exceptions);
    }
}
