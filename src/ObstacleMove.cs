/*
 * Moves a spawned asteroid or gas pickup left each physics step, caps its horizontal speed,
 * destroys it past x -20, and slows it after game over. GameManager must call SetComponent right
 * after spawning, because Update reads its gameOver flag.
 */
using UnityEngine;

public class ObstacleMove : MonoBehaviour
{
    private Rigidbody2D rb;

    public float speed = 10.0f;
    public float maxSpeed = 6f;
    public float mass = 10.0f;

    public Vector2 velocity = new Vector2(-6, 0);
    /// <summary>
    /// Each obstacle's own slow-down timer, set to 1 when it starts; spawning stops at game over,
    /// so all of them slow down together.
    /// </summary>
    private float time;

    private GameManager gameManager;

    private void Awake()
    {
        TryGetComponent<Rigidbody2D>(out rb);
    }

    private void Start()
    {
        rb.mass = mass;

        // Each newly spawned obstacle starts its slow-down timer.
        time = 1.0f;
    }

    private void Update()
    {
        if (gameManager.gameOver)
            GameOverStop();
    }

    private void FixedUpdate()
    {
        MoveObject();
        SpeedLimit();
        DestroyOutOfBounds();
    }

    private void MoveObject()
    {
        // Asteroids get an impulse every step and SpeedLimit clamps their x velocity, so they
        // travel at -maxSpeed; gas moves at velocity instead.
        if (gameObject.CompareTag("Asteroid"))
            rb.AddForce(Vector2.left * speed, ForceMode2D.Impulse);

        if (gameObject.CompareTag("Gas"))
            rb.MovePosition(rb.position + velocity * Time.fixedDeltaTime);
    }

    private void SpeedLimit()
    {
        Vector2 vel = rb.velocity;
        vel.x = Mathf.Clamp(vel.x, -maxSpeed, maxSpeed);
        rb.velocity = vel;
    }

    private void DestroyOutOfBounds()
    {
        if (transform.position.x < -20)
            Destroy(gameObject);
    }

    private void GameOverStop()
    {
        if (time >= 0)
        {
            // Lerp clamps time to 0..1: time 1 gives 6, 0.5 gives 3.4 and 0 gives 0.8.
            maxSpeed = Mathf.Lerp(0.8f, 6f, time);
            velocity = new Vector2(Mathf.Lerp(-0.8f, -6f, time), 0);

            // At 0.04 per second the slowdown takes 25 seconds, after which the values stay at
            // their last setting.
            time -= 0.04f * Time.deltaTime;
        }
    }

    public void SetComponent(GameManager gameManager)
    {
        this.gameManager = gameManager;
    }
}
