/*
 * Moves a menu cloud sprite leftward at a random speed. When it passes x = -15, it wraps back to x
 * = 15 with a new speed, a random horizontal flip and a new scale. Start keeps the starting y, so
 * the cloud only ever moves along x.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class MainMenuCloud : MonoBehaviour
{
    private float speed;
    public float x;
    private float y;
    private float cloudRGB;
    private float cloudT;
    private float scaleX;
    private float scaleY;

    private void Start()
    {
        speed = UnityEngine.Random.Range(0.4f, 0.7f);

        x = transform.localPosition.x;
        y = transform.localPosition.y;
    }

    private void Update()
    {
        this.MoveCloud();
    }

    private void MoveCloud()
    {
        x -= speed * Time.deltaTime;

        transform.position = new Vector2(x, y);

        // The cloud reappears on the right edge, so a fixed set of clouds keeps cycling.
        if (x < -15)
            GenerateCloud();
    }

    public void GenerateCloud()
    {
        x = 15;
        speed = UnityEngine.Random.Range(0.3f, 0.8f);

        // The integer Range excludes its upper bound, so this picks 0 or 1, giving each
        // orientation an equal chance.
        switch (UnityEngine.Random.Range(0, 2))
        {
            case 0:
                GetComponent<SpriteRenderer>().flipX = false;
                break;
            case 1:
                GetComponent<SpriteRenderer>().flipX = true;
                break;
        }

        scaleX = UnityEngine.Random.Range(0.9f, 1.3f);
        scaleY = UnityEngine.Random.Range(0.7f, 1.1f);
        transform.localScale = new Vector2(scaleX, scaleY);
    }
}
