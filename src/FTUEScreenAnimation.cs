/*
 * Runs the looping animations of one FTUE screen. On start it caches the first child Animation.
 * Every tween with id "FINAL_ANIM" then gets a completion callback that restarts all child DOTween
 * animations and that Animation, so the sequence loops. ResetAllAnimations rewinds everything to
 * its first frame.
 */
using DG.Tweening;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

public class FTUEScreenAnimation : LanmeLia
{
    private Animation animationComponent;

    void Start()
    {
        base.Start();
        animationComponent = GetComponentInChildren<Animation>();

        // TweensById searches every active tween with this id, not only this object's, and each
        // one gets the restart callback.
        var allTwens = DOTween.TweensById("FINAL_ANIM");
        if (allTwens != null)
        {
            for (int i = 0; i < allTwens.Count; i++)
            {
                allTwens[i].OnComplete(RestartAllAnimations);
            }
        }
    }

    public void RestartAllAnimations()
    {
        DOTweenAnimation[] doTweenAnimations = gameObject.GetComponentsInChildren<DOTweenAnimation>();
        foreach (var item in doTweenAnimations)
        {
            item.DORestart();
        }

        if (animationComponent != null)
        {
            animationComponent.Play();
        }
    }

    public void ResetAllAnimations()
    {
        DOTweenAnimation[] doTweenAnimations = gameObject.GetComponentsInChildren<DOTweenAnimation>();
        foreach (var item in doTweenAnimations)
        {
            item.DORewind();
        }

        if (animationComponent != null)
        {
            // Rewind, Play, Sample and Stop apply the first frame's pose and then halt, leaving
            // the screen in its start state without running.
            animationComponent.Rewind();
            animationComponent.Play();
            animationComponent.Sample();
            animationComponent.Stop();
        }
    }
}
