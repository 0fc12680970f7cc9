/*
 * Tracks frame rate and reports it as user metrics. Update keeps a smoothed frame time, and one
 * coroutine samples it each second into spike counters and a running total. A second coroutine
 * logs and resets those counters every 180 seconds, starting after 10 seconds. Both coroutines
 * skip their work while the browser tab is inactive.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using GameSparks.Api.Responses;

public class FPSDisplay : MonoBehaviour
{
    float deltaTime = 0.0f;

    public int spikes30 = 0;
    public int spikes15 = 0;
    public float fpsTotal = 0;
    public int fpsCount = 0;
    private int _totalMetricsToLog = 10;

    private void Start() {
        StartCoroutine(CheckForSpike());
        StartCoroutine(LogMetrics());
    }

    void Update()
    {
        // Exponential moving average, where each frame moves the value 10% toward the latest
        // delta. For example, from 0.02 a 0.05 frame gives 0.023.
        deltaTime += (Time.deltaTime - deltaTime) * 0.1f;
    }

    private IEnumerator CheckForSpike() {
        while (true) {
            yield return new WaitForSeconds(1f);
            if (MainMenuManager.instance.browserTabActive) {
                // A smoothed delta of 0.05 gives 20 fps, which counts as a 30 spike. Below 15
                // counts only as a 15 spike, so each sample adds to at most one counter.
                float fps = 1.0f / deltaTime;
                fpsTotal += fps;
                fpsCount += 1;
                if (fps < 15) {
                    spikes15 += 1;
                } else if (fps < 30) {
                    spikes30 += 1;
                }
            }
        }
    }

    private IEnumerator LogMetrics() {
        yield return new WaitForSeconds(10f);

        // Only logged intervals use up the 10-report budget. Inactive intervals keep their samples
        // and add them to the next report.
        while (_totalMetricsToLog > 0) {
            // Metrics, don't log frame misses if the game is not the active tab
            if (MainMenuManager.instance.browserTabActive) {
                MetricsManager.instance.LogUserMetric("FPS", spikes15, "15", null);
                MetricsManager.instance.LogUserMetric("FPS", spikes30, "30", null);
                // No average without a sample, as when the tab was inactive all interval.
                if (fpsCount > 0)
                    MetricsManager.instance.LogUserMetric("FPS", Mathf.FloorToInt(fpsTotal / fpsCount), "AVG", null);
                spikes15 = 0;
                spikes30 = 0;
                fpsTotal = 0;
                fpsCount = 0;

                _totalMetricsToLog -= 1;
            }
            yield return new WaitForSeconds(180f);
        }
    }
}
