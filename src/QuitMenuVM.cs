/*
 * Controls the quit-the-app menu modal. With hasCustomAnimations, AtModalAttach plays the ENTER
 * animations and builds a ThrottleCallback that disables the buttons, plays EXIT, publishes
 * QuitAppMenuClosed and finishes the modal. Finish and ExitApp trigger that callback only after
 * the in-animation has finished. Without custom animations they publish the event and finish the
 * modal at once. ExitApp records the quit choice, and when the out-animation ends that choice
 * makes the app quit.
 */
using UnityEngine;
using UnityEngine.UI;

using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;
using System.Collections;

public class QuitMenuVM : LanmeLia, IModalEventListener
{
    private ModalViewModel myModalView = null;
    public Button[] buttons;

    //Animation
    protected ThrottleCallback finishDebouncer;
    /// <summary>
    /// Set by AtModalInAnimationFinished. Until then, close and exit taps are ignored while custom
    /// animations are on.
    /// </summary>
    protected bool entered;
    private bool quitButtonPressed;
    public bool hasCustomAnimations = true;
    public float exitDelay = 3f;

    #region Unity callbacks
    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        this.myModalView = e.modalViewModel;

        if (hasCustomAnimations)
        {
            AnimationHelper.StartAllAnimationsInChildren(gameObject, "ENTER");

            // The callback reads quitButtonPressed when it runs, so the published exitingApp value
            // is the last choice recorded before it fired.
            finishDebouncer = new ThrottleCallback(() =>
            {
                AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, "ENTER");

                foreach (Button button in buttons)
                    button.interactable = false;

                AnimationHelper.StartAllAnimationsInChildren(gameObject, "EXIT");

                EventBus.Instance.Publish(new QuitScreenChannel.QuitAppMenuClosed(quitButtonPressed));
                this.myModalView.Finish();
            }, nameof(QuitMenuVM));
            finishDebouncer.throttleTime = exitDelay;
        }
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
        EventBus.Instance.Publish(new QuitScreenChannel.QuitAppMenuOpened());
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
        Finish();
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
        Finish();
    }

    public void AtModalHide(ModalChannel.AtModalHide e)
    {
      
    }

    public void AtModalDetach(ModalChannel.AtModalDetach e)
    {
        
    }

   public void AtModalEnter(ModalChannel.AtModalEnter e)
    {
       
    }

    public void AtModalExit(ModalChannel.AtModalExit e)
    {
      
    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
   {
      // The buttons become usable only here, after the enter animation, and the menu is marked as
      // entered at the same point.
      foreach (Button button in buttons)
      {
         button.interactable = true;
      }
      entered = true;
   }

   public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
   {
      if (quitButtonPressed)
      {
         // The coroutine is started by its name, so renaming SlowQuit breaks this call without a
         // compile error.
         StartCoroutine("SlowQuit");
      }
   }

   private IEnumerator SlowQuit()
   {
      Application.Quit();
      yield return true;
   }

   #endregion

   /// <summary>
   /// Called when close button clicked
   /// </summary>
   public void Finish()
    {
        // Once the modal is closing, a late close tap leaves the choice already made.
        if (!myModalView.GetModel().CurrentStatus.HasValue)
            quitButtonPressed = false;

        if (hasCustomAnimations)
        {
            if (entered)
                finishDebouncer.Trigger();
        }
        else
        {
            EventBus.Instance.Publish(new QuitScreenChannel.QuitAppMenuClosed(false));
            myModalView.Finish();
        }
    }

    public void ExitApp()
    {
        quitButtonPressed = true;
        if (hasCustomAnimations)
        {
            if (entered)
                finishDebouncer.Trigger();
        }
        else
        {
            EventBus.Instance.Publish(new QuitScreenChannel.QuitAppMenuClosed(true));
            myModalView.Finish();
        }
    }
}
