/*
 * Plays the game through the stub engine with no host loop: each test loads a scene with
 * SceneManager, advances time with Engine.Frame, and then checks the scripts' fields, texts,
 * sounds and files. Time.frames is static and keeps counting across tests, so the checks use time
 * differences or Time.time itself rather than absolute times. Saved data goes to a fresh temporary
 * folder for each test, and the constructor must register the scenes before any LoadScene call
 * looks them up by name. Load, Run and Spawned turn seconds and spawn waits into counts of
 * 0.02-second frames.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The engine's state is static, so every test is in this one class, and they run in turn.
public class GameTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own empty folder for
    /// PlayerPrefs.json and playerData.dat.
    /// </summary>
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;

    public GameTests()
    {
        // This is set before anything reads persistentDataPath, so no test writes to the user's
        // config folder.
        Application.persistentDataPath = folder;
        Scenes.Register();
    }

    /// <summary>
    /// The recursive delete also removes every file the test saved.
    /// </summary>
    public void Dispose() => Directory.Delete(folder, true);

    /// <summary>
    /// This is the file the asteroid test expects the game over to write.
    /// </summary>
    private string DataFile => Path.Combine(folder, "playerData.dat");

    private static T Find<T>() where T : Component => Object.FindObjectOfType<T>();

    private static ObstacleMove[] Obstacles() => Object.FindObjectsOfType<ObstacleMove>();

    // The frame that loads the scene, then its first frame.
    private static void Load(string scene)
    {
        SceneManager.LoadScene(scene);
        // 0.04 / 0.02 gives 2 frames. LoadPending runs at the end of the first one, and Start
        // reaches the new scene in the second.
        Run(0.04f);
    }

    private static void Run(float seconds)
    {
        // Rounding keeps float error from dropping a frame. 0.1 gives 5 frames, 0.6 gives 30 and 1
        // gives 50.
        for (int i = 0; i < Math.Round(seconds / Time.fixedDeltaTime); i++)
            Engine.Frame();
    }

    // Runs until the first pair and its canister spawn.
    private static ObstacleMove[] Spawned()
    {
        // The loop is capped at 500 frames, which is 10 seconds. If nothing spawns by then, it
        // returns an empty array and the caller's assertions fail.
        for (int i = 0; i < 500 && Obstacles().Length == 0; i++)
            Engine.Frame();
        return Obstacles();
    }

    [Fact]
    public void PlayLoadsGameAndAPairSpawnsAtX16WithTheCanisterMidway()
    {
        Load("Menu");
        Find<MainMenu>().PlayGame();
        Engine.Frame();
        // Register lists Menu first and Game second, so index 1 is Game.
        Assert.Equal(1, SceneManager.GetActiveScene().buildIndex);
        float loaded = Time.time;
        ObstacleMove[] spawned = Spawned();
        // The tolerance of 0.05 s is two and a half frames.
        Assert.Equal(Find<GameManager>().startDelay, Time.time - loaded, 0.05);
        Assert.All(spawned, o => Assert.Equal(16, o.transform.position.x));
        float[] asteroids = spawned.Where(o => o.CompareTag("Asteroid")).Select(o => o.transform.position.y).ToArray();
        Assert.Equal(2, asteroids.Length);
        // The canister sits at the mean y of the two asteroids, which is the midpoint between
        // them.
        Assert.Equal(asteroids.Average(), spawned.Single(o => o.CompareTag("Gas")).transform.position.y, 0.001);
    }

    [Fact]
    public void QuitStopsTheHostsLoop()
    {
        // Run stops after "quit" without reading "play", so the scene is still Menu.
        Program.Run(new StringReader("quit\nplay\n"), TextWriter.Null);
        Assert.True(Application.quitRequested);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
        // The flag is static and would end any later Program.Run loop at once.
        Application.quitRequested = false;
    }

    [Fact]
    public void VolumeSetsTheMixerAndIsRestoredWhenMenuLoadsAgain()
    {
        Load("Menu");
        // A changed slider value calls SetVolume through onValueChanged.
        Find<MainMenu>().volumeSlider.value = 0.5f;
        // The first pass checks the same Menu instance. The second pass checks a freshly built
        // Menu, which must restore 0.5 from storage.
        for (int load = 0; load < 2; load++)
        {
            MainMenu menu = Find<MainMenu>();
            Assert.Equal(0.5f, menu.volumeSlider.value);
            Assert.True(menu.mixer.GetFloat("MainVolume", out float decibels));
            // -6.02 is 20·log10(0.5), the decibel form of 0.5.
            Assert.Equal(-6.02, decibels, 0.01);
            Load("Menu");
        }
    }

    [Fact]
    public void FullscreenTurnsOnAndOff()
    {
        Load("Menu");
        Find<MainMenu>().SetFullscreen(true);
        Assert.True(Screen.fullScreen);
        Find<MainMenu>().SetFullscreen(false);
        Assert.False(Screen.fullScreen);
    }

    [Fact]
    public void HighScoreIsSavedShownKeptOverAMalformedFileAndReset()
    {
        Load("Menu");
        Find<GameManager>().highScore = 7;
        Find<GameManager>().SaveData(DataFile);
        Load("Menu");
        GameManager manager = Find<GameManager>();
        // The rebuilt GameManager reads the saved 7 and shows it without any further call.
        Assert.Equal("Highscore: 7", manager.highScoretext.text);

        File.WriteAllText(DataFile, "{ not json");
        // The stub's FromJson throws ArgumentException on bad JSON, and the score of 7 must
        // survive that.
        manager.LoadData(DataFile);
        Assert.Equal(7, manager.highScore);

        manager.DeleteData();
        Engine.Frame();
        Assert.False(File.Exists(DataFile));
        Assert.Equal("Highscore: 0", manager.highScoretext.text);

        manager.highScore = 4;
        manager.DeleteData();
        Engine.Frame();
        // With no file left to delete, the score of 4 stays and the text shows it.
        Assert.Equal("Highscore: 4", manager.highScoretext.text);
    }

    [Fact]
    public void EachThrustKeyGivesOneImpulseAndNoneWithAnEmptyTank()
    {
        Load("Game");
        PlayerController player = Find<PlayerController>();
        Rigidbody2D ship = player.GetComponent<Rigidbody2D>();
        // This is the downward velocity that gravity, applied as a force, adds over Run(0.1f)'s 5
        // physics steps.
        float fall = player.gravity / ship.mass * Time.fixedDeltaTime * 5;
        foreach (KeyCode key in new[] { KeyCode.Space, KeyCode.W, KeyCode.Mouse0 })
        {
            float before = ship.velocity.y;
            Input.Press(key);
            Run(0.1f);
            // Input is cleared after the first frame, so the 5 frames together give exactly one
            // impulse per press.
            Assert.Equal(before + player.jumpForce / ship.mass - fall, ship.velocity.y, 0.0001);
        }

        Find<GameManager>().currentGas = 0;
        // One frame lets the game register the empty tank before the key is pressed.
        Engine.Frame();
        float empty = ship.velocity.y;
        Input.Press(KeyCode.Space);
        Run(0.1f);
        Assert.Equal(empty - fall, ship.velocity.y, 0.0001);
    }

    [Fact]
    public void FuelDrainsOneUnitASecondAndAnEmptyTankStopsTheThruster()
    {
        Load("Game");
        GameManager manager = Find<GameManager>();
        Run(1);
        // 8.6 at the start, less 1.02 seconds of physics steps.
        Assert.Equal(7.58, manager.currentGas, 0.001);
        // The gauge is the share of the 8.6-unit tank still left.
        Assert.Equal(manager.currentGas / 8.6f, Find<Image>().fillAmount, 0.0001);
        ParticleSystem flame = Find<ParticleSystem>();
        Assert.True(manager.audioManager.thruster.isPlaying && flame.isPlaying);

        // The amount is less than one step's drain of 0.02, so a single frame empties the tank.
        manager.currentGas = 0.01f;
        Engine.Frame();
        Assert.True(manager.noGas);
        Assert.False(manager.audioManager.thruster.isPlaying || flame.isPlaying);
    }

    [Fact]
    public void ObstaclesFlyLeftAtMostSixGoPastXMinus20AndStopSpawningAtGameOver()
    {
        Load("Game");
        ObstacleMove[] spawned = Spawned();
        Run(1);
        // After 50 frames each obstacle has moved at least 1 unit and at most about 6 from x 16,
        // which bounds its speed to 6 units a second.
        Assert.All(spawned, o => Assert.InRange(o.transform.position.x, 16 - 6.001f, 15));

        spawned[0].transform.position = new Vector2(-20.1f, 0);
        Engine.Frame();
        Assert.DoesNotContain(spawned[0], Obstacles());

        // With no thrust the ship has left the band below y -6.9, which ends the game.
        Assert.True(Find<GameManager>().gameOver);
        ObstacleMove[] flying = Obstacles();
        // The wait is longer than the longest spawn interval, so any spawn still running would
        // have produced a new obstacle.
        Run(Find<GameManager>().spawnIntervalMinMax.y + 1);
        Assert.Empty(Obstacles().Except(flying));
    }

    [Fact]
    public void MeetingACanisterScoresRefillsAndRemovesIt()
    {
        Load("Game");
        GameManager manager = Find<GameManager>();
        ObstacleMove gas = Spawned().Single(o => o.CompareTag("Gas"));
        // The canister's box is a trigger, so the overlap found in the next frame sends
        // OnTriggerEnter2D rather than a collision.
        gas.transform.position = Find<PlayerController>().transform.position;
        Engine.Frame();
        Assert.Equal(1, manager.score);
        Assert.True(manager.audioManager.gasCollect.isPlaying);
        Assert.Equal(manager.maxGas, manager.currentGas);
        Assert.DoesNotContain(gas, Obstacles());
        Assert.Equal("Score: 1", manager.scoreText.text);
    }

    [Fact]
    public void AnAsteroidHitEndsTheGame()
    {
        Load("Game");
        GameManager manager = Find<GameManager>();
        PlayerController player = Find<PlayerController>();
        ObstacleMove asteroid = Spawned().First(o => o.CompareTag("Asteroid"));
        manager.score = 2;
        Engine.Frame();
        // Neither box is a trigger, so this overlap sends OnCollisionEnter2D to the ship and the
        // asteroid.
        asteroid.transform.position = player.transform.position;
        Engine.Frame();
        Assert.True(manager.gameOver);
        Assert.Equal("Score: 2", manager.GameOverScreen.scoreText.text);
        Assert.Equal("Highscore: 2", manager.GameOverScreen.highScoreText.text);
        // The high score of 2 is written to disk as JSON the moment the game ends.
        Assert.Equal("{\"playerHighScore\":2}", File.ReadAllText(DataFile));
        Assert.True(manager.audioManager.explosion.isPlaying);
        Assert.True(player.gameObject.activeSelf);
        // 30 frames outlast the 0.5-second Explosion state that Scenes sets up, and after that the
        // ship's object is deactivated.
        Run(0.6f);
        Assert.False(player.gameObject.activeSelf);
        Assert.NotEmpty(Obstacles());
        // The obstacles already flying stay in the scene but are slowed below 6 units a second.
        Assert.All(Obstacles(), o => Assert.True(o.maxSpeed < 6));
    }

    [Fact]
    public void GameOverButtonsRestartGameAndExitToMenu()
    {
        Load("Game");
        GameManager first = Find<GameManager>();
        first.GameOverScreen.RestartButton();
        Engine.Frame();
        Assert.Equal("Game", SceneManager.GetActiveScene().name);
        // A new GameManager instance shows that the Game scene was built again, not kept.
        Assert.NotSame(first, Find<GameManager>());
        Find<GameManager>().GameOverScreen.ExitButton();
        Engine.Frame();
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void BackgroundOffsetFollowsTime()
    {
        Load("Game");
        Run(1);
        // Time.time counts every frame since the process began, not since this load, so the check
        // uses Time.time itself.
        Assert.Equal(Time.time * 0.03f, Find<BackgroundMove>().GetComponent<Renderer>().material.mainTextureOffset.x, 0.00001);
    }
}
