/*
 * Turns the sky clockwise by FInt.TIME_STEP per GameUpdate, since speed is FInt._1, and wraps from
 * below zero back to 360. DisplayUpdate then applies z as the local rotation.
 */
using UnityEngine;

public class SkyRotation : MonoBehaviour {
    FInt z;
    FInt speed;
    // Start is called before the first frame update
    void Start() {
        z = FInt._0;
        speed = FInt._1;
    }

    public void GameUpdate() {
        
        rotateUnitClockwise(speed);
        
    }

    void rotateUnitClockwise(FInt speed) {
        z -= FInt.TIME_STEP * speed;
        if (z < FInt._0) {
            z = FInt._360;
        }
    }

    public void DisplayUpdate() {
        transform.localRotation = Quaternion.Euler(0, 0, (float)z.ToDouble());
    }
}
