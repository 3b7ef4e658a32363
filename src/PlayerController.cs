/*
 * Controls the player ship. A constant downward force and jump impulses from InputManager move it,
 * and gas pickups are reported to GameManager. Touching an asteroid or leaving the vertical bounds
 * kills it. Death runs once: it ends the round through GameManager, saves the high score, plays
 * the explosion and hides the ship when the animation finishes. GameManager calls MoreGas and
 * GasEnded to switch the thruster particles and sound as fuel refills and runs out.
 */
using System.Collections;
using UnityEngine;

public class PlayerController : MonoBehaviour
{
    private Rigidbody2D rb;
    private InputManager inputManager;
    private Animator animator;

    private BoxCollider2D boxCollider;
    private ParticleSystem ps;

    public GameManager gameManager;
    public AudioManager audioManager;

    public float jumpForce = 1.0f;
    public float gravity = 3.0f;

    /// <summary>
    /// This guards Death so that later collisions and bounds checks cannot run it again.
    /// </summary>
    private bool DeathOnce;
    public bool NoGasOnce;
    public bool MoreGasOnce;

    #region Core

    private void Awake()
    {
        TryGetComponent<Rigidbody2D>(out rb);
        TryGetComponent<InputManager>(out inputManager);
        TryGetComponent<Animator>(out animator);
        TryGetComponent<BoxCollider2D>(out boxCollider);

        // The thruster particle system is taken from the first child.
        if (transform.childCount != 0)
            ps = transform.GetChild(0).GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        OutOfBounds();
    }

    private void FixedUpdate()
    {
        Movement();
        Jumping();
    }

    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.collider.CompareTag("Asteroid") && !DeathOnce)
            Death();
    }
    private void OnTriggerEnter2D(Collider2D collider)
    {
        // Score and refill come together, which GameManager.HealthBar relies on when it treats
        // score 0 as still being on the first tank.
        if (collider.CompareTag("Gas"))
        {
            gameManager.AddScore();
            gameManager.AddGas();
            // Destroying the pickup keeps the same gas from triggering a second time.
            Destroy(collider.gameObject);
        }
    }

    #endregion

    #region Methods

    private void Movement()
    {
        // Gravity is applied as a continuous force each physics step, and Death sets it to 0.
        rb.AddForce(Vector2.down * gravity);
    }


    private void Jumping()
    {
        // InputManager.Update sets the flag and this clears it, so one press gives one impulse
        // even if several frames pass before the next physics step.
        if (inputManager.jump)
        {
            rb.AddForce(Vector2.up * jumpForce, ForceMode2D.Impulse);
            inputManager.jump = false;
        }
    }

    private void OutOfBounds()
    {
        // Leaving the y range -6.9 to 6.9 kills the ship.
        if (transform.position.y < -6.9f || transform.position.y > 6.9f)
        {
            if (!DeathOnce)
            {
                rb.constraints = RigidbodyConstraints2D.FreezePosition;
                Death();
            }
        }
    }

    private void Death()
    {
        DeathOnce = true;

        // Disabling the collider stops further asteroid hits and gas pickups after death.
        boxCollider.enabled = false;
        // Setting gameOver stops spawning, gas use and the gas bar, and starts the obstacle
        // slowdown.
        gameManager.gameOver = true;
        gameManager.EmptyHealth();
        // Keeps a freeze set by OutOfBounds, so the ship stays put there, and stops rotation.
        rb.constraints |= RigidbodyConstraints2D.FreezeRotation;
        gravity = 0;

        ps.Stop();

        audioManager.thruster.Stop();
        audioManager.explosion.Play();

        animator.SetBool("Exploded", true);

        // This saves the high score that GameManager has kept current during play.
        gameManager.SaveData(Application.persistentDataPath + "/playerData.dat");
        gameManager.GameOver();

        StartCoroutine(WaitForAnimation());
    }

    public void GasEnded()
    {
        NoGasOnce = true;
        MoreGasOnce = false;

        ps.Stop();
        audioManager.thruster.Stop();
    }
    public void MoreGas()
    {
        NoGasOnce = false;
        MoreGasOnce = true;

        ps.Play();
        audioManager.thruster.Play();
    }

    /// <summary>
    /// The coroutine first waits until the animator has entered the Explosion state, since setting
    /// Exploded does not switch states immediately. It then waits until normalizedTime reaches 1,
    /// the end of one play of the clip, before hiding the ship.
    /// </summary>
    private IEnumerator WaitForAnimation()
    {
        while(!animator.GetCurrentAnimatorStateInfo(0).IsName("Explosion"))
        {
            yield return null;
        }

        while(animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1.0f)
        {
            yield return null;
        }

        animator.SetBool("Exploded", false);
        gameObject.SetActive(false);
    }

    #endregion
}
