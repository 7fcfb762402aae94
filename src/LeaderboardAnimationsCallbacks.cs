/*
 * Forwards the enter and exit animation finish calls to UnityEvents, so any listeners assigned to
 * them run.
 */
using UnityEngine;
using UnityEngine.Events;
public class LeaderboardAnimationsCallbacks : MonoBehaviour
{
    public UnityEvent AtEnterAnimationFinished;
    public UnityEvent AtExitAnimationFinished;

    public void EnterAnimationFinished()
    {
        AtEnterAnimationFinished.Invoke();
    }

    public void ExitAnimationFinished()
    {
        AtExitAnimationFinished.Invoke();
    }
}
