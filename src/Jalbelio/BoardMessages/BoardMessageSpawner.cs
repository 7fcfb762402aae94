using Jalbelio.Events;
using Jalbelio.TelvoZo;
using UnityEngine;
using UnityEngine.Assertions;

namespace Jalbelio.BoardMessages
{
    /// <summary>
    /// Spawner for board messages. Instantiate when a show message command is called from the BoardManager.
    /// Works with new pool system
    /// </summary>
    public class BoardMessageSpawner : Base.LanmeLia
    {
        /// <summary>
        /// Static so the pool is warmed only once across all spawners and board instances.
        /// </summary>
        private static bool poolCreated = false;

        public AudioClip[] messageAudioClips;
        
        IEventBus boardBus;
        BoardMessageViewModel currentActiveMessage;

        /// <summary>
        /// Add listeners and prewarm pool on first run
        /// </summary>
        /// <param name="boardBus">Board bus from BoardManager</param>
        public void Init(IEventBus boardBus)
        {
            this.boardBus = boardBus;
            AddListeners();
            if (!poolCreated)
            {
                poolCreated = true;
                // The same prefab is loaded again in AtMessageShow to spawn from this pool.
                PoolManager.WarmPool(ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("BoardMessage", "BoardMessage")), 2);
            }
        }

        /// <summary>
        /// Add listeners for show and hide board message event, and a global event for game end.
        /// </summary>
        private void AddListeners()
        {
            boardBus.AddListener<BoardMessagesChannel.ShowMessage>(this, AtMessageShow);
            boardBus.AddListener<BoardMessagesChannel.HideMessage>(this, AtMessageHide);
            
            EventBus.Instance.AddListener<GameChannel.TheGameHasFinished>(this, e =>
            {
                RemoveListeners();
            });
        }

        /// <summary>
        /// Remove listeners on game end
        /// </summary>
        private void RemoveListeners()
        {
            if (boardBus != null)
            {
                boardBus.RemoveAllListeners(this);
            }
        }

        /// <summary>
        /// Show board message event listener. Can be called before or after a previous message is dismissed. 
        /// </summary>
        /// <param name="e"></param>
        private void AtMessageShow(BoardMessagesChannel.ShowMessage e)
        {
            // Each show spawns a new instance. An older message stays on screen until its own
            // sequence ends, and only the newest is tracked for Hide.
            var obj = PoolManager.SpawnObject(ResourceLoader.LoadPrefab(new FeatureSkinElementSlugs("BoardMessage", "BoardMessage")));
            if (obj == null)
            {
                this.Log("Could not spawn board message!");
                return;
            }
            
            obj.transform.SetParent(this.transform, false);
            obj.ResetLocalPositionScaleRotation();
            
            var vm = obj.GetComponent<BoardMessageViewModel>();
            if (vm == null)
            {
                this.Log("Board message missing view model "+obj.name);
                return;
            }

            vm.Show(e.messageId, e.imageId);
            currentActiveMessage = vm;
        }
        
        /// <summary>
        /// Hide current message event listener
        /// </summary>
        /// <param name="e"></param>
        private void AtMessageHide(BoardMessagesChannel.HideMessage e)
        {
            // Only the newest message can be hidden. Earlier ones end on their own timers.
            if (currentActiveMessage != null && currentActiveMessage.gameObject.activeSelf)
            {
                currentActiveMessage.Hide();
            }
        }
        
        /// <summary>
        /// Clear current message event and remove listeners
        /// </summary>
        private void OnDestroy()
        {
            RemoveListeners();
            currentActiveMessage = null;
        }
    }
}
