/*
 * Shows the end-of-round panel with the final and best score, and reloads scenes by name from its
 * buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class GameOverScreen : MonoBehaviour
{
    public PlayerController playerController;
    public Text scoreText;
    public Text highScoreText;

    public void Setup(int score, int highScore)
    {
        // Setting its own object active is what makes the panel appear when GameManager.GameOver
        // calls Setup.
        gameObject.SetActive(true);

        scoreText.text = "Score: " + score.ToString();
        highScoreText.text = "Highscore: " + highScore.ToString();
    }

    public void RestartButton()
    {
        SceneManager.LoadScene("Game");
    }

    public void ExitButton()
    {
        SceneManager.LoadScene("Menu");
    }
}
