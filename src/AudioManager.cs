/*
 * Exposes this object's first four AudioSource components under fixed names, which the game and
 * player scripts play and stop.
 */
using UnityEngine;

public class AudioManager : MonoBehaviour
{
    public AudioSource[] sounds;

    [HideInInspector]
    public AudioSource thruster;

    [HideInInspector]
    public AudioSource explosion;

    [HideInInspector]
    public AudioSource gasCollect;

    [HideInInspector]
    public AudioSource backgroundMusic;

    private void Start()
    {
        sounds = GetComponents<AudioSource>();

        // The order of the sources on the object decides which name each one gets, so at least
        // four are needed.
        thruster = sounds[0];
        explosion = sounds[1];
        gasCollect = sounds[2];
        backgroundMusic = sounds[3];
    }
}
