/*
 * Owns the sky visuals. SetupClouds seeds each cloud once with eight random values in the order
 * GenerateCloud reads them. GameUpdate and DisplayUpdate pass through to every cloud and then to
 * the sky rotation.
 */
using UnityEngine;

public class SkyManager : MonoBehaviour {
    [SerializeField] private SkyRotation sky;

    public Clouds[] clouds;

    public void SetupClouds() {
        for (int i = 0; i < clouds.Length; i++) {
            float[] rand = new float[8];
            rand[0] = Random.Range(0f, 360f); // z
            rand[1] = Random.Range(0.3f, 1.5f); // speed
            // The int overload excludes its upper bound, so this gives 0 or 1, matching the two
            // flip cases in Clouds.
            rand[2] = Random.Range(0, 2); // spriteRenderer.flipX
            rand[3] = Random.Range(0.9f, 1f); // spriteRenderer.color RGB
            rand[4] = Random.Range(0.6f, 1f); // spriteRenderer.color Transparency
            rand[5] = Random.Range(0.9f, 1.3f); // transform.localScale X
            rand[6] = Random.Range(0.7f, 1.1f); // transfrom.localScale Y
            rand[7] = Random.Range(43f, 48f); // transform.localPosition y

            clouds[i].GenerateCloud(rand);
        }
    }

    public void GameUpdate() {
        for (int i = 0; i < clouds.Length; i++) {
            clouds[i].GameUpdate();
        }

        sky.GameUpdate();
    }

    public void DisplayUpdate() {
        for (int i = 0; i < clouds.Length; i++) {
            clouds[i].DisplayUpdate();
        }

        sky.DisplayUpdate();
    }
}
