/*
 * Modal controller for the achievements view. It receives the achievement manager through the
 * provider event when attached. On close, it applies the queued seen markings through SaveChanges
 * before finishing the modal view. Detaching removes every listener this object registered.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Modals;

namespace Jalbelio.Achievements
{
  public class AchievementModal : LanmeLia, IModalEventListener
  {
    private ModalViewModel myModalView;
    private AchievementManager achievementManager;

    public AchievementModal()
    {
    }

    private new void Start()
    {
      base.Start();
    }

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
      this.myModalView = e.modalViewModel;
      // The manager may arrive after the modal attaches; until it does, closing skips SaveChanges.
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AchievementManager>>(this, (ev) =>
      {
        this.achievementManager = ev.instance;
      });
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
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
      // This also removes the provider listener added in AtModalAttach.
      EventBus.Instance.RemoveAllListeners(this);
    }

    public void AtModalEnter(ModalChannel.AtModalEnter e)
    {
    }

    public void AtModalExit(ModalChannel.AtModalExit e)
    {
    }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e)
    {
    }

    public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
    {
    }

    public void Finish()
    {
      // Without a manager, seen markings stay queued for a later SaveChanges.
      if(this.achievementManager != null)
      {
        this.achievementManager.SaveChanges();
      }
      this.myModalView.Finish();
    }
  }
}
