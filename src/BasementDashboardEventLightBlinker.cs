/*
 * Makes an image flicker at random moments. A DOTween sequence waits a random gap between
 * minBlinkRate and maxBlinkRate seconds, shows the image for 0.1–0.3 seconds, hides it, waits
 * another random gap, then builds a fresh sequence.
 */
using System;

using DG.Tweening;

using UnityEngine;
using UnityEngine.UI;

public class BasementDashboardEventLightBlinker : Jalbelio.Base.LanmeLia
{
    public float minBlinkRate;
    public float maxBlinkRate;
    public Image blinkImage;

    private Sequence blinkSequence;

    private void Start()
    {
        base.Start();

        if (blinkImage != null)
        {
            StartBlink();
        }
    }

    private void StartBlink()
    {
        // Each cycle overwrites the field with the new sequence, so OnDestroy kills the one
        // currently running.
        blinkSequence = DOTween.Sequence();
        blinkSequence.AppendInterval(UnityEngine.Random.Range(minBlinkRate, maxBlinkRate));
        blinkSequence.AppendCallback(() => { SetBlink(true); });
        blinkSequence.AppendInterval(UnityEngine.Random.Range(0.1f, 0.3f));
        blinkSequence.AppendCallback(() => { SetBlink(false); });
        blinkSequence.AppendInterval(UnityEngine.Random.Range(minBlinkRate, maxBlinkRate));
        blinkSequence.AppendCallback(() => { StartBlink(); });
        blinkSequence.Play();
    }

    private void SetBlink(bool enabled) 
    {
        blinkImage.enabled = enabled;
    }

    private void OnDestroy()
    {
        if (blinkSequence != null)
        {
            blinkSequence.Kill();
        }
    }
}
