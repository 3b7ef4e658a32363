/*
 * Scrolls this object's material texture sideways at a steady rate to make a moving background.
 */
using UnityEngine;

public class BackgroundMove : MonoBehaviour
{
    private Renderer render;
    private Vector2 offset;

    private float speed = 0.03f;

    private void Awake()
    {
        TryGetComponent<Renderer>(out render);
    }

    private void Update()
    {
        // The offset is derived from Time.time rather than added up each frame, e.g. after 10
        // seconds it is 0.3.
        offset = new Vector2(Time.time * speed, 0);
        render.material.mainTextureOffset = offset;
    }
}
