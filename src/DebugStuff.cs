/*
 * Debug overlay refreshed from Update each frame. Resource and income for indices 0, 1 and 2 go to
 * the green, blue and red fields, and timerStuff refreshes FPS and ping about once per second.
 */
using UnityEngine;
using UnityEngine.UI;
using Photon.Pun;

public class DebugStuff : MonoBehaviour {
    [SerializeField] private ResourceTracker resourceTracker;
    [SerializeField] private Text resourceTextGreen;
    [SerializeField] private Text resourceTextBlue;
    [SerializeField] private Text resourceTextRed;

    [SerializeField] private Text incomeGreen;
    [SerializeField] private Text incomeBlue;
    [SerializeField] private Text incomeRed;

    [SerializeField] private Text framesPerSecond;
    [SerializeField] private Text ping;

    private int frameCount;
    private float timer;
    private float fps;

    void Update() {
        resourceTextGreen.text = resourceTracker.GetResourceAmount(0).ToDouble().ToString();
        incomeGreen.text = resourceTracker.GetIncomeAmount(0).ToDouble().ToString();
        resourceTextBlue.text = resourceTracker.GetResourceAmount(1).ToDouble().ToString();
        incomeBlue.text = resourceTracker.GetIncomeAmount(1).ToDouble().ToString();
        resourceTextRed.text = resourceTracker.GetResourceAmount(2).ToDouble().ToString();
        incomeRed.text = resourceTracker.GetIncomeAmount(2).ToDouble().ToString();

        timerStuff();
    }

    void timerStuff() {
        frameCount += 1;
        timer += Time.deltaTime;
        // Averages over a window just past one second: 75 frames in 1.02 s gives 73.5, shown as 73
        // after truncation. Ping is read only here and shows OFF when Photon runs in offline mode.
        if (timer > 1f) {
            fps = frameCount / timer;
            frameCount = 0;
            timer = 0;
            framesPerSecond.text = ((int)fps).ToString();
            if (PhotonNetwork.OfflineMode) {
                ping.text = "OFF";
            } else {
                ping.text = PhotonNetwork.GetPing().ToString();
            }
        }
    }
}
