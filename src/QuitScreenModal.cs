/*
 * Modal listener for the quit screen. On attach it keeps the modal view model and initializes the
 * sibling QuitScreenViewModel with isInTree. The close button routes to that view model's
 * Continue, and Finish closes the modal. Other modal events, including an overlay click, do
 * nothing.
 */
using Jalbelio.Base;
using Jalbelio.Modals;
using Jalbelio.Events;
using UnityEngine;

public class QuitScreenModal : LanmeLia, IModalEventListener
{
   #region Components

   // Private
   private ModalViewModel myModalView = null;

   // Cached components
   private QuitScreenViewModel quitScreenViewModel;

   #endregion

   #region Private fields

   /// <summary>
   /// Must be set before the modal attaches, because AtModalAttach hands it to Init. It stays
   /// public but is hidden from the inspector.
   /// </summary>
   [HideInInspector]
   public bool isInTree;

   #endregion

   #region Unity callbacks
   /// <summary>
   /// Use this for initialization
   /// </summary>
   void Start()
   {
      base.Start();
   }

   public void AtModalAttach(ModalChannel.AtModalAttach e)
   {
      myModalView = e.modalViewModel;
      quitScreenViewModel = GetComponent<QuitScreenViewModel>();
      quitScreenViewModel.Init(isInTree);
   }

   public void AtModalShow(ModalChannel.AtModalShow e)
   {
      
   }

   public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
   {
      
   }

   public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
   {
      quitScreenViewModel.Continue();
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
      
   }

   public void AtModalOutAnimationFinished(ModalChannel.AtModalOutAnimationFinished e)
   {
      
   }

   /// <summary>
   /// Works only after AtModalAttach has stored myModalView.
   /// </summary>
   public void Finish()
   {
      myModalView.Finish();
   }

   #endregion

}
