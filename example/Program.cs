// The engine player's part and no more: loads the scenes of Scenes.cs, runs their frames and feeds
// them the commands typed one a line (see README), printing what the screen shows after each.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

public static class Program
{
    public static void Main() => Run(Console.In, Console.Out);

    private static T Find<T>() where T : Component => Object.FindObjectOfType<T>();

    /// <summary>
    /// Scenes.Register has to run first, because LoadScene looks the name up in the build list. The
    /// Menu is only built at the end of the first frame that Frames runs.
    /// </summary>
    public static void Run(TextReader input, TextWriter output)
    {
        Scenes.Register();
        SceneManager.LoadScene("Menu");
        output.WriteLine(Frames(1));
        string line;
        // The flag is checked before each read, so nothing after "quit" is read. The end of input,
        // where ReadLine returns null, also stops the loop.
        while (!Application.quitRequested && (line = input.ReadLine()) != null)
            output.WriteLine(Command(line.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
    }

    private static string Command(string[] words)
    {
        string word = words.FirstOrDefault() ?? "";
        // With only one word, TryParse gets null and fails. So "wait" or "volume" with no number
        // falls through to the unknown-command reply.
        bool hasNumber = float.TryParse(words.ElementAtOrDefault(1), CultureInfo.InvariantCulture, out float number);
        MainMenu menu = Find<MainMenu>();
        // Found only while it shows.
        GameOverScreen screen = Find<GameOverScreen>();
        // A button that belongs to the screen not showing is refused before the switch can
        // dereference a null menu or screen. A refused command runs no frame.
        if (word is "play" or "quit" or "volume" or "fullscreen" or "reset" && menu == null || word is "restart" or "exit" && screen == null)
            return $"{word}: not a button on this screen";
        switch (word)
        {
            case "space": Input.Press(KeyCode.Space); break;
            case "w": Input.Press(KeyCode.W); break;
            case "click": Input.Press(KeyCode.Mouse0); break;
            // Seconds are turned into 0.02-second frames. "wait 1" runs 50 frames, and "wait
            // 0.001" rounds to 0 and is raised to 1.
            case "wait" when hasNumber: return Frames(Math.Max(1, (int)Math.Round(number / Time.fixedDeltaTime)));
            case "play": menu.PlayGame(); break;
            case "quit": menu.QuitGame(); break;
            // The slider clamps the value and calls SetVolume only when the clamped value changes.
            case "volume" when hasNumber: menu.volumeSlider.value = number; break;
            case "fullscreen" when words.ElementAtOrDefault(1) is "on" or "off": menu.SetFullscreen(words[1] == "on"); break;
            case "reset": Find<GameManager>().DeleteData(); break;
            case "restart": screen.RestartButton(); break;
            case "exit": screen.ExitButton(); break;
            default: return $"unknown command: {string.Join(' ', words)}";
        }
        return Frames(1);
    }

    // A scene loaded by the last frame runs one frame more, so that its texts are drawn.
    private static string Frames(int count)
    {
        // Loading a scene replaces the GameManager, so a different instance after the loop means a
        // load happened. On the first call, before is null.
        GameManager before = Find<GameManager>();
        for (int i = 0; i < count; i++)
            Engine.Frame();
        if (Find<GameManager>() != before)
            Engine.Frame();
        return Shown();
    }

    private static string Shown()
    {
        GameManager manager = Find<GameManager>();
        if (SceneManager.GetActiveScene().name == "Menu")
        {
            MainMenu menu = Find<MainMenu>();
            menu.mixer.GetFloat("MainVolume", out float decibels);
            return $"Menu | {manager.highScoretext.text} | volume {menu.volumeSlider.value:0.00}, MainVolume {decibels:0.00} dB | fullscreen {(Screen.fullScreen ? "on" : "off")}";
        }
        // Find sees active objects only, so the ship reads as gone once its object is deactivated.
        // Likewise, over stays null until the game-over screen is shown.
        PlayerController ship = Find<PlayerController>();
        GameOverScreen over = Find<GameOverScreen>();
        return $"Game | {manager.scoreText.text} | {manager.highScoretext.text} | gas {manager.currentGas:0.00}, gauge {Find<Image>().fillAmount:0.00}"
            + $" | ship {(ship == null ? "gone" : $"at y {ship.transform.position.y:0.00}")} | {Object.FindObjectsOfType<ObstacleMove>().Length} obstacles"
            + $" | thruster {(Find<AudioManager>().thruster.isPlaying ? "on" : "off")}"
            + (over == null ? "" : $" | GAME OVER {over.scoreText.text}, {over.highScoreText.text}");
    }
}
