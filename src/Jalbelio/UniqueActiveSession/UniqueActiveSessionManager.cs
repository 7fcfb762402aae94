/*
 * Keeps this client joined to a persistent-connection room named after the CIL document's ID, so
 * that a kick from that room can be treated as another active session. JoinRoom is tried whenever
 * a CIL manager or connection manager arrives, a document updates, a connect succeeds (after 0.2
 * s), or a JoinRoom event comes in, and it does nothing until both managers and a document exist.
 * A successful join turns CIL data sending on, and a kick turns it off and shows a popup. If the
 * board is not ready yet, the popup waits for a board-ready event. The shared joinedRoom flag
 * stops repeat joins and is cleared on disconnect, failed connect, new identity or kick.
 */
using UnityEngine;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.CIL;
using Jalbelio.Navigation;
using Jalbelio.Framework.PersistentConnection;
using DG.Tweening;

namespace Jalbelio.UniqueActiveSession
{
    public class UniqueActiveSessionManager : BelriLin
    {
        private CILManager cilManager;
        private PersistentConnectionManager connectionManager;

        /// <summary>
        /// Set only by the AutoOpen/AutoClose handlers in full-modal mode; it blocks reopening the
        /// screen and the deferred kick.
        /// </summary>
        public bool modalShowing;
        /// <summary>
        /// True from a board-ready event (for the local user's board in V2) until BeforeStopGame.
        /// </summary>
        private bool gameReady;
        /// <summary>
        /// Set by a kick that arrives before the board is ready, and checked by both board-ready
        /// handlers.
        /// </summary>
        private bool kickedFromRoomBeforeBoardReady;
        /// <summary>
        /// Mirrors popupOpened from LostConnectionModalAction; while true, the partial popup is not
        /// moved to the front.
        /// </summary>
        private bool lostConnectionModalOpened;

        /// <summary>
        /// Room ID of the last successful join. LeaveRoom uses it because the CIL manager, and with
        /// it the document ID, may already be replaced.
        /// </summary>
        protected string lastRoomId = string.Empty;

        /// <summary>
        /// Chooses between the navigation screen (true) and the slot-attached partial popup
        /// (false).
        /// </summary>
        private bool useFullModal;
        private UniqueActiveSessionPopup partialPopup;
        protected bool joinedRoom;

        public UniqueActiveSessionManager()
        {
            EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<CILManager>>(this, (e) =>
            {
                cilManager = e.instance;
                // Either dependency may arrive first, and JoinRoom returns early until both are
                // present.
                JoinRoom();
            });

            EventBus.Instance.AddListener<CilEventChannel.NewIdentity>(this, (e) =>
            {
                cilManager = e.cilManager;
                // The manager is swapped first, but LeaveRoom leaves lastRoomId, the old
                // identity's room. Rejoining waits for a later trigger such as DocumentUpdate.
                LeaveRoom();
            });

            EventBus.Instance.AddListener<CilEventChannel.DocumentUpdate>(this, (e) =>
            {
                cilManager = e.cilManager;
                JoinRoom();
            });

            EventBus.Instance.AddListener<Events.StickyChannel.ProviderRequestAsync<IPersistentConnectionManager>>(this, (e) =>
            {
                connectionManager = e.instance as PersistentConnectionManager;
                if (connectionManager == null)
                {
                    // The join and leave calls need the concrete PersistentConnectionManager, so
                    // any other implementation is rejected.
                    throw new UnityException("Wrong type of IPersistentConnectionManager, check bundles!");
                }
                JoinRoom();
            });

            EventBus.Instance.AddListener<PersistentConnectionChannel.OnConnectRequestFinished>(this, (e) => 
            {
                if (e.connected)
                {
                    // The rejoin runs 0.2 s after the connect finishes, on a DOTween sequence.
                    var seq = DG.Tweening.DOTween.Sequence();
                    seq.AppendInterval(0.2f);
                    seq.AppendCallback(() =>
                    {
                        JoinRoom();
                    });
                    seq.Play();
                }
                else
                {
                    // A failed connect clears the flag so that the next trigger tries to join
                    // again.
                    joinedRoom = false;
                }
            });

            EventBus.Instance.AddListener<PersistentConnectionChannel.OnDisconnected>(this, (e) =>
            {
                joinedRoom = false;
            });

            AddListeners();
            EventBus.Instance.Publish<Events.StickyChannel.ProviderRequestAsync<UniqueActiveSessionManager>>(new Events.StickyChannel.ProviderRequestAsync<UniqueActiveSessionManager>(this));

            if (!useFullModal)
            AddPartialModalToScene();
        }

        private void AddListeners()
        {
            EventBus.Instance.AddListener<PersistentConnectionChannel.LostConnectionModalAction>(this, AtLostConnectionModalAction);
            EventBus.Instance.AddListener<PersistentConnectionChannel.KickedFromRoom>(this, AtKickedFromRoom);
            EventBus.Instance.AddListener<PersistentConnectionChannel.JoinRoom>(this, (e) =>
            {
                JoinRoom();
            });
            EventBus.Instance.AddListener<GameChannel.BoardReadyAfterInitPlayer>(this, AtBoardReadyAfterInitPlayer);
            EventBus.Instance.AddListener<BoardV2.BoardV2Channel.BoardReadyAfterInitPlayer>(this, AtBoardV2ReadyAfterInitPlayer);
            EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, AtBeforeStopGame);

            EventBus.Instance.AddListener<NavigationChannel.AutoOpen>(this, (e) =>
            {
                // Compares type names rather than types.
                if (useFullModal && e.screen.GetType().Name == typeof(AlraVex.DrabeLia.UniqueActiveSessionScreen).Name)
                {
                    modalShowing = true;
                }
            });

            EventBus.Instance.AddListener<NavigationChannel.AutoClose>(this, (e) =>
            {
                if (useFullModal && e.sender.GetType().Name == typeof(AlraVex.DrabeLia.UniqueActiveSessionScreen).Name)
                {
                    modalShowing = false;
                }
            });
        }

        private void JoinRoom()
        {
            if (cilManager == null || cilManager.currentDocument == null || connectionManager == null)
            {
                joinedRoom = false;
                return;
            }

            // joinedRoom becomes true only inside the join callback, so this check does not block
            // calls made while a join is still in flight.
            if (joinedRoom)
            {
                return;
            }
            
            connectionManager.JoinRoom(GetRoomId(), (connected) =>
            {
                if (connected)
                {
                    EventBus.Instance.Publish(new PersistentConnectionChannel.OnJoinedRoom());
                    // CIL sending is enabled only after the server confirms the join.
                    EventBus.Instance.Publish(new CilEventChannel.SetCILCanSendData(true));

                    joinedRoom = connected;
                    lastRoomId = GetRoomId();
                }
                else
                {
                    joinedRoom = false;
                }
            });
        }

        private void LeaveRoom()
        {
            if (joinedRoom)
            {
                // The flag is cleared before the leave request is sent.
                joinedRoom = false;
                connectionManager.LeaveRoom(lastRoomId);
            }
        }

        #region After Board ready Kick from Room handling
        private void AtBeforeStopGame(GameChannel.BeforeStopGame e)
        {
            gameReady = false;
            // Resetting here means a kick during the next load is deferred again.
            kickedFromRoomBeforeBoardReady = false;
        }

        private void AtBoardReadyAfterInitPlayer(GameChannel.BoardReadyAfterInitPlayer e)
        {
            gameReady = true;
            if (kickedFromRoomBeforeBoardReady && !modalShowing)
            {
                // Replays the deferred kick with a null event; AtKickedFromRoom never reads its
                // argument, and since gameReady is now true it takes the popup path.
                AtKickedFromRoom(null);
            }
        }

        private void AtBoardV2ReadyAfterInitPlayer(BoardV2.BoardV2Channel.BoardReadyAfterInitPlayer e)
        {
            // Only the local user's board counts as the game being ready.
            if (!e.boardModel.isLocalUser)
                return;

            gameReady = true;
            if (kickedFromRoomBeforeBoardReady && !modalShowing)
            {
                AtKickedFromRoom(null);
            }
        }

        private void AtKickedFromRoom(PersistentConnectionChannel.KickedFromRoom e)
        {
            // A kick before the board is ready turns off syncing at once. The popup is shown once a
            // board-ready event arrives.
            if (!gameReady)
            {
                joinedRoom = false;
                EventBus.Instance.Publish(new CilEventChannel.SetCILCanSendData(false));
                kickedFromRoomBeforeBoardReady = true;
                return;
            }

            // Once the game is ready, a kick shows the popup right away and stops CIL sending.
            joinedRoom = false;
            ShowModal();
            EventBus.Instance.Publish(new CilEventChannel.SetCILCanSendData(false));
        }
        #endregion

        private string GetRoomId()
        {
            if (cilManager == null || cilManager.currentDocument == null)
            {
                throw new UnityException("Trying to get CIL id before CIL is ready!");
            }
            var persistentConnection = GetMHModule<PersistentConnectionMHModule>();
            // With the flag on, project code "ABC" and CIL ID "123" give "abc_123"; with it off,
            // just "123".
            if (persistentConnection.appendProjectCodeToRoomId.AsBool == true)
            {
                return ConfigManager.ConfigMain.projectCode.ToString().ToLower() + "_" + cilManager.currentDocument.cilID;
            }
            return cilManager.currentDocument.cilID;
        }

        public bool IsUniqueUser()
        {
            // True only between a successful join and the next kick, disconnect, failed connect or
            // leave.
            return joinedRoom;
        }

        private void AddPartialModalToScene()
        {
            // Requests the "Popup" item from the "UniqueActiveSession" pool in the popup slot. The
            // callback resets the object's transform and initialises its UniqueActiveSessionPopup.
            EventBus.Instance.Publish<SlotChannel.ForceAttachGameObject>(new SlotChannel.ForceAttachGameObject(
                "unique_active_session", 
                Manager.ScreenType.Popup, 
                "UniqueActiveSession",// pool 
                "Popup", // poolItem
                (go) =>
                {
                    GameObjectHelper.ResetLocalPositionScaleRotation(go);
                    partialPopup = go.GetComponent<UniqueActiveSessionPopup>();
                    if (partialPopup != null)
                    {
                        partialPopup.Init();
                    }
                }
                ));

        }

        private void ShowModal()
        {
            if (useFullModal)
            {
                if (modalShowing == false)
                {
                    EventBus.Instance.Publish(new NavigationChannel.Open(new AlraVex.DrabeLia.UniqueActiveSessionScreen(Manager.ScreenType.Popup)));
                }
            }
            else
            {
                if(partialPopup==null)
                {
                    // Requests the attachment again; partialPopup is assigned only by that
                    // attachment callback.
                    AddPartialModalToScene();
                }

                if (!lostConnectionModalOpened)
                {
                    // Moving the popup to the last sibling draws it above its siblings. This is
                    // skipped while the lost-connection modal is open, so that modal stays in
                    // front.
                    partialPopup.transform.SetAsLastSibling();
                }
                partialPopup.StartInAnimation();
            }
        }

        private void AtLostConnectionModalAction(PersistentConnectionChannel.LostConnectionModalAction e)
        {
            lostConnectionModalOpened = e.popupOpened;
        }
    }
}
