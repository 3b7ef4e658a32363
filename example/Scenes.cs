// The host's part: the Menu and Game scenes as the editor's scenes would hold them, built in code.
// Every value not set here keeps the scripts' own default.
using System;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public static class Scenes
{
    public static void Register() => SceneManager.buildList = new (string, Action)[] { ("Menu", Menu), ("Game", Game) };

    private static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        GameObject obj = new GameObject(name);
        obj.transform.SetParent(parent);
        return obj.AddComponent<T>();
    }

    private static void Menu()
    {
        Add<GameManager>("GameManager").highScoretext = Add<TextMeshProUGUI>("HighScore");
        MainMenu menu = Add<MainMenu>("MainMenu");
        menu.mixer = new AudioMixer();
        menu.volumeSlider = Add<Slider>("VolumeSlider");
        // Above zero, so that SetVolume never takes the log of 0.
        menu.volumeSlider.minValue = 0.0001f;
        menu.volumeSlider.value = 1;
        menu.volumeSlider.onValueChanged += menu.SetVolume;
    }

    private static void Game()
    {
        Add<BackgroundMove>("Background").gameObject.AddComponent<Renderer>();
        GameManager manager = Add<GameManager>("GameManager");

        AudioManager audio = Add<AudioManager>("AudioManager");
        // Thruster, explosion, gas collect, music.
        for (int i = 0; i < 4; i++)
            audio.gameObject.AddComponent<AudioSource>();

        PlayerController player = Add<PlayerController>("Player");
        GameObject ship = player.gameObject;
        ship.transform.position = new Vector2(-5, 0);
        ship.AddComponent<Rigidbody2D>();
        ship.AddComponent<BoxCollider2D>();
        ship.AddComponent<Animator>().states["Exploded"] = ("Explosion", 0.5f);
        ship.AddComponent<InputManager>().gameManager = manager;
        player.gameManager = manager;
        player.audioManager = audio;
        Add<ParticleSystem>("Flame", ship.transform);

        HealthBar bar = Add<HealthBar>("HealthBar");
        new GameObject("Tank").transform.SetParent(bar.transform);
        Add<Image>("Fill", bar.transform);

        GameOverScreen screen = Add<GameOverScreen>("GameOverScreen");
        screen.playerController = player;
        screen.scoreText = Add<Text>("Score", screen.transform);
        screen.highScoreText = Add<Text>("HighScore", screen.transform);
        screen.gameObject.SetActive(false);

        manager.playerController = player;
        manager.audioManager = audio;
        manager.GameOverScreen = screen;
        manager.scoreText = Add<TextMeshProUGUI>("Score");
        manager.highScoretext = Add<TextMeshProUGUI>("HighScore");
        // A private [SerializeField], set as loading the scene would set it.
        typeof(GameManager).GetField("healthBar", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(manager, bar);
        manager.GasPrefab = Template("Gas", 0.5f, true);
        manager.AsteroidPrefabs = new[] { Template("Asteroid", 1, false) };
    }

    // An inactive object in the scene that GameManager clones; its tag is its name.
    private static GameObject Template(string name, float size, bool trigger)
    {
        GameObject template = new GameObject(name) { tag = name };
        template.AddComponent<Rigidbody2D>();
        BoxCollider2D box = template.AddComponent<BoxCollider2D>();
        box.size = new Vector2(size, size);
        box.isTrigger = trigger;
        template.AddComponent<ObstacleMove>();
        template.SetActive(false);
        return template;
    }
}
