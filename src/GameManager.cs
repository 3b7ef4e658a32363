/*
 * Runs a round of play: in the game scene (build index 1) it spawns asteroid pairs with a gas
 * pickup between them, burns gas each physics step, tracks score and high score, and drives the
 * gas bar. PlayerController reports pickups through AddScore and AddGas, and reports death through
 * gameOver, EmptyHealth, SaveData and GameOver. ObstacleMove instances read gameOver after
 * SetComponent hands them this manager. The high score is loaded from a JSON file in persistent
 * storage when the component is enabled and written back on death; in other scenes the manager
 * only shows it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using System.IO;

/// <summary>
/// Serialized with JsonUtility to the player data file; it holds only the best score.
/// </summary>
[System.Serializable]
class PlayerData
{
    public int playerHighScore;
}

public class GameManager : MonoBehaviour
{
    private Rigidbody2D obstacleRB;

    public PlayerController playerController;
    public AudioManager audioManager;

    public GameObject GasPrefab;

    [SerializeField]
    private HealthBar healthBar;

    /// <summary>
    /// Obstacles start at x 16, and ObstacleMove destroys them once x falls below -20.
    /// </summary>
    private readonly float spawnPosX = 16.0f;

    private float spawnPosY;
    private float spawnInterval;

    private float asteroidSpacing;
    private float asteroidRotateSpeed;
    private float rotateDirection;

    public float maxGas = 3.0f;

    private Scene currentScene;
    /// <summary>
    /// 0 for build index 0 and 1 for build index 1; any other index leaves it at 0, so the
    /// game-only logic stays off.
    /// </summary>
    private int gameScene;

    [Header("Game State")]
    public bool gameOver = false;
    public bool noGas = false;

    public GameOverScreen GameOverScreen;

    [Header("Score Settings")]
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI highScoretext;

    public int score;
    public int highScore;

    public float startDelay = 2.0f;
    public float currentGas;

    /// <summary>
    /// Each pair holds the min in x and the max in y for Random.Range in SpawnAsteroid.
    /// </summary>
    public Vector2 spawnIntervalMinMax = new Vector2(2, 5);
    public Vector2 asteroidSpacingMinMax = new Vector2(3, 7);
    public Vector2 asteroidRotateSpeedMinMax = new Vector2(0.3f, 0.7f);

    [Header("Asteroid Settings")]
    public GameObject[] AsteroidPrefabs;

    #region Core

    private void Start()
    {
        // OnEnable has already run by now, so the saved high score is loaded before the first
        // Update shows it.
        currentScene = SceneManager.GetActiveScene();
        CheckScene();

        if (gameScene == 1)
        {
            StartCoroutine("SpawnAsteroid");

            // The first tank is larger than a refill to maxGas; HealthBar divides by the same 8.6
            // while score is still 0.
            currentGas = 8.6f;
            score = 0;
        }
    }

    private void Update()
    {
        if (gameScene == 1)
        {
            HealthBar();
            UpdateHighScore();

            scoreText.text = "Score: " + score.ToString();
        }

        // This is set in every scene, so the menu also shows the loaded high score.
        highScoretext.text = "Highscore: " + highScore.ToString();
    }

    private void FixedUpdate()
    {
        if (gameScene == 1)
        {
            // This runs in FixedUpdate, where Time.deltaTime equals the fixed step, so gas falls
            // by one unit per second of game time.
            GasConsumption();
        }
    }

    private void OnEnable()
    {
        LoadData(Application.persistentDataPath + "/playerData.dat");
    }

    #endregion

    #region Methods

    private void CheckScene()
    {
        switch (currentScene.buildIndex)
        {
            case 0:
                gameScene = 0;
                break;

            case 1:
                gameScene = 1;
                break;
        }
    }

    private IEnumerator SpawnAsteroid()
    {
        // The first pair appears startDelay seconds after the game scene starts.
        yield return new WaitForSeconds(startDelay);

        // The condition is checked after each wait, so no new pair spawns once the player has died
        // during the wait.
        while (!gameOver)
        {
            spawnInterval = Random.Range(spawnIntervalMinMax.x, spawnIntervalMinMax.y);
            asteroidSpacing = Random.Range(asteroidSpacingMinMax.x, asteroidSpacingMinMax.y);
            asteroidRotateSpeed = Random.Range(asteroidRotateSpeedMinMax.x, asteroidRotateSpeedMinMax.y);

            // These use the integer overload with an exclusive upper bound: y is 1 to 5 and the
            // direction is 0 or 1.
            spawnPosY = Random.Range(1, 6);
            rotateDirection = Random.Range(0, 2);

            Vector2 posAsteroid1 = new Vector2(spawnPosX, spawnPosY);
            // Example: y 3 and spacing 5 put the lower asteroid at -2 and the gas at the midpoint
            // 0.5, so the gas always sits in the gap.
            Vector2 posAsteroid2 = new Vector2(spawnPosX, spawnPosY - asteroidSpacing);
            Vector2 posGas = new Vector2(spawnPosX, (posAsteroid1.y + posAsteroid2.y) / 2);

            GameObject asteroid1 = Instantiate(AsteroidPrefabs[0], posAsteroid1, Quaternion.Euler(0, 0, Random.Range(0, 359)));
            GameObject gas = Instantiate(GasPrefab, posGas, Quaternion.identity);
            GameObject asteroid2 = Instantiate(AsteroidPrefabs[0], posAsteroid2, Quaternion.Euler(0, 0, Random.Range(0, 359)));

            // Instantiate runs Awake at once, but Start and Update come later, so each obstacle
            // has this manager before it first reads gameOver.
            asteroid1.GetComponent<ObstacleMove>().SetComponent(this);
            gas.GetComponent<ObstacleMove>().SetComponent(this);
            asteroid2.GetComponent<ObstacleMove>().SetComponent(this);

            // Both asteroids of a pair get the same spin: positive torque, counterclockwise, for 0
            // and clockwise for 1.
            switch (rotateDirection)
            {
                case 0:
                    asteroid1.GetComponent<Rigidbody2D>().AddTorque(asteroidRotateSpeed, ForceMode2D.Impulse);
                    asteroid2.GetComponent<Rigidbody2D>().AddTorque(asteroidRotateSpeed, ForceMode2D.Impulse);
                    break;

                case 1:
                    asteroid1.GetComponent<Rigidbody2D>().AddTorque(-asteroidRotateSpeed, ForceMode2D.Impulse);
                    asteroid2.GetComponent<Rigidbody2D>().AddTorque(-asteroidRotateSpeed, ForceMode2D.Impulse);
                    break;
            }

            yield return new WaitForSeconds(spawnInterval);
        }
    }

    public void AddGas()
    {
        // A pickup refills to maxGas instead of adding to the tank, so fuel never stacks.
        currentGas = maxGas;
    }

    public void AddScore()
    {
        score += 1;
        audioManager.gasCollect.Play();
    }

    private void GasConsumption()
    {
        // Gas stops draining once gameOver is set.
        if(currentGas > 0 && !gameOver)
        {
            currentGas -= Time.deltaTime;

            noGas = false;

            // MoreGasOnce makes the thruster effects start once per refill rather than every step;
            // MoreGas and GasEnded each clear the other's flag.
            if (!playerController.MoreGasOnce)
                playerController.MoreGas();
        }

        // This is not an else, so the step that burns the last gas also sets noGas, which
        // InputManager checks to block jumps.
        if(currentGas <= 0)
        {
            noGas = true;

            if(!playerController.NoGasOnce)
                playerController.GasEnded();
        }
    }

    private void HealthBar()
    {
        if (!gameOver)
        {
            // Score only rises together with a refill, so score 0 means the first tank. After a
            // refill to maxGas 3 the ratio is 3 / 2.25 ≈ 1.33, and the clamped fill stays full
            // until 0.75 gas has burned.
            if (score == 0)
            {
                healthBar.SetFill(currentGas / 8.6f);
            }

            else
                healthBar.SetFill(currentGas / 2.25f); //Changes the healthbar depending on current gas.
        }
    }
    public void EmptyHealth()
    {
        // This is called on death, because HealthBar stops updating once gameOver is set.
        healthBar.SetFill(0);
    }

    private void UpdateHighScore()
    {
        // It runs every frame during play, so highScore is already current when Death saves it and
        // shows the game over screen.
        if (score > highScore)
            highScore = score;
    }

    public void SaveData(string path)
    {
        PlayerData data = new PlayerData();
        data.playerHighScore = highScore;

        // The whole file is overwritten with JSON text on each save.
        File.WriteAllText(path, JsonUtility.ToJson(data));
    }

    public void LoadData(string path)
    {
        // A missing file leaves the current highScore as it is.
        if (File.Exists(path))
        {
            PlayerData data = null;

            try
            {
                // Malformed JSON raises ArgumentException, which is caught so highScore stays
                // unchanged.
                data = JsonUtility.FromJson<PlayerData>(File.ReadAllText(path));
            }
            catch (System.ArgumentException)
            {
            }

            if (data != null)
                highScore = data.playerHighScore;
        }
    }

    public void DeleteData()
    {
        // The in-memory score is reset only when a file exists; Update then shows the new value.
        if (File.Exists(Application.persistentDataPath + "/playerData.dat"))
        {
            highScore = 0;

            File.Delete(Application.persistentDataPath + "/playerData.dat");
        }
    }

    public void GameOver()
    {
        // This passes highScore as already raised by UpdateHighScore this round.
        GameOverScreen.Setup(score, highScore);
    }

    #endregion
}
