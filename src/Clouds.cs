/*
 * Moves one cloud around the sky. SkyManager supplies random parameters to GenerateCloud,
 * GameUpdate advances the angle z in FInt.TIME_STEP increments, and DisplayUpdate copies z onto
 * the parent's rotation.
 */
using UnityEngine;

public class Clouds : MonoBehaviour {
    Transform parentObj;
    SpriteRenderer sr;
    FInt z;
    FInt speed;
    float cloudRGB;
    float cloudT;
    float scaleX;
    float scaleY;
    float positionY;
    bool clockwise;

    // Start is called before the first frame update
    void Start() {
        parentObj = transform.parent;
    }

    public void GenerateCloud(float[] rand) {
        z = FInt.Create(rand[0]);

        speed = FInt.Create(rand[1]);

        // Only 0 and 1 are handled, so any other value leaves flipX unchanged.
        switch ((int)rand[2]) {
            case 0:
                gameObject.GetComponent<SpriteRenderer>().flipX = false;
                break;
            case 1:
                gameObject.GetComponent<SpriteRenderer>().flipX = true;
                break;
        }

        // Clouds starting below 180 move clockwise (z decreasing), and the rest move
        // counter-clockwise.
        if (z < FInt.Create(180d)) {
            clockwise = true;
        } else {
            clockwise = false;
        }

        sr = gameObject.GetComponent<SpriteRenderer>();
        cloudRGB = rand[3];
        cloudT = rand[4];
        sr.color = new Color(cloudRGB, cloudRGB, cloudRGB, cloudT);

        scaleX = rand[5];
        scaleY = rand[6];
        transform.localScale = new Vector2(scaleX, scaleY);

        positionY = rand[7];
        transform.localPosition = new Vector2(transform.localPosition.x, positionY);

    }

    public void GameUpdate() {
        if (clockwise) {
            rotateUnitClockwise(speed);
        } else {
            rotateUnitCounterClockwise(speed);
        }

    }

    void rotateUnitClockwise(FInt speed) {
        z -= FInt.TIME_STEP * speed;
        // Wraps to 360 rather than adding 360, so any overshoot below zero is dropped. The
        // counter-clockwise case resets to 0 in the same way.
        if (z < FInt._0) {
            z = FInt._360;
        }
    }

    void rotateUnitCounterClockwise(FInt speed) {
        z += FInt.TIME_STEP * speed;
        if (z > FInt._360) {
            z = FInt._0;
        }
    }

    public void DisplayUpdate() {
        parentObj.localRotation = Quaternion.Euler(0,0,(float)z.ToDouble());
    }
}
