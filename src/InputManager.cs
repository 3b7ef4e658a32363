/*
 * Reads the jump keys each frame and raises a jump flag that PlayerController uses and clears in
 * its next physics step. Input is ignored while out of gas and briefly after each press.
 */
using System.Collections;
using UnityEngine;

public class InputManager : MonoBehaviour
{
    public GameManager gameManager;

    [HideInInspector]
    public bool jump;

    /// <summary>
    /// WaitForSeconds resumes on a frame after this time has passed, so even 0.01 blocks input for
    /// at least the next frame.
    /// </summary>
    public float shipDisabledTimer = 0.01f;

    public bool frozen;

    private void Update()
    {
        InputKeys();
    }

    public void InputKeys()
    {
        if (!gameManager.noGas && !frozen)
        {
            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Mouse0) || Input.GetKeyDown(KeyCode.W))
            {
                jump = true;
                StartCoroutine(FreezeRoutine());
            }
        }
    }

    private IEnumerator FreezeRoutine()
    {
        frozen = true;
        yield return new WaitForSeconds(shipDisabledTimer);
        frozen = false;
    }

}
