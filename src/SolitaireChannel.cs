using AlraVex;

using UnityEngine;

/// <summary>
/// Base type for board and view-attachment messages. GameChannel.BoardReadyAfterInitPlayer and
/// BoardReadyTest derive from it, so they travel on this channel.
/// </summary>
public class SolitaireChannel : Jalbelio.Events.GameEvent
{
    public string channelName = "SolitaireChannel";

    #region Events

    /// <summary>
    /// slotName is accepted but never stored, so listeners cannot read the slot from this event.
    /// </summary>
    public class AttachedFoundation : SolitaireChannel
    {
        /* Data */
        public GameObject view;

        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "AttachedFoundation";

        /* Constructor */
        public AttachedFoundation(GameObject view, string slotName)
        {
            this.view = view;
        }
    }

    /// <summary>
    /// As with AttachedFoundation, slotName is dropped and only the view is kept.
    /// </summary>
    public class AttachedTableau : SolitaireChannel
    {
        /* Data */
        public GameObject view;
        
        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "AttachedTableau";

        /* Constructor */
        public AttachedTableau(GameObject view, string slotName)
        {
            this.view = view;
        }
    }

    /// <summary>
    /// slotName is dropped and only the view is kept.
    /// </summary>
    public class AttachedDrawAndDiscard : SolitaireChannel
    {
        /* Data */
        public GameObject view;

        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "AttachedDrawAndDiscard";

        /* Constructor */
        public AttachedDrawAndDiscard(GameObject view, string slotName)
        {
            this.view = view;
        }
    }

    /// <summary>
    /// slotName is dropped and only the view is kept.
    /// </summary>
    public class AttachedMovingLayer : SolitaireChannel
    {
        /* Data */
        public GameObject view;

        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "AttachedMovingLayer";

        /* Constructor */
        public AttachedMovingLayer(GameObject view, string slotName)
        {
            this.view = view;
        }
    }

    /// <summary>
    /// Event that will be triggered when the Avatar view has been loaded is ready to be attached to a player slot and thereby viewed.
    /// </summary>
    public class AttachedAvatarToPlayer : SolitaireChannel
    {
        /* Data */
        public GameObject view;
        /// <summary>
        /// Unlike the other Attached events, this one keeps slotName so the listener knows which
        /// slot to fill.
        /// </summary>
        public string slotName;
        /// <summary>
        /// Defaults to true, so the avatar appears with a transition unless the caller passes
        /// false.
        /// </summary>
        public bool withTransition;

        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "AttachedAvatarToPlayer";

        /* Constructor */
        public AttachedAvatarToPlayer(GameObject view, string slotName, bool withTransition = true)
        {
            this.view = view;
            this.slotName = slotName;
            this.withTransition = withTransition;
        }
    }

    /// <summary>
    /// This event is triggered by an object that contains the view that is used to show the name of the player. Will always be TEXT_PLAYER_NAME as well as default view for names.
    /// </summary>
    public class AttachedNameViewToPlayer : SolitaireChannel
    {
        /* Data */
        public AlraVex.Player player;
        /// <summary>
        /// Set by the name-based constructor. Listeners look the view up by this name when
        /// textViewObject is null.
        /// </summary>
        public string textViewName;
        public GameObject textViewObject;


        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "AttachedNameViewToPlayer";

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="player">Player the texts belongs to.</param>
        /// <param name="textViewName">Name of the text.</param>
        public AttachedNameViewToPlayer(AlraVex.Player player, string textViewName)
        {
            this.player = player;
            this.textViewName = textViewName;
            this.textViewObject = null;
        }

        /// <summary>
        /// textViewName stays null here, so listeners should check textViewObject first.
        /// </summary>
        public AttachedNameViewToPlayer(AlraVex.Player player, GameObject textViewObject)
        {
            this.player = player;
            this.textViewObject = textViewObject;
        }
    }

    /// <summary>
    /// This event is triggered by the text that contains the scorev value (either the prefab instance or the object containing this class json). Will normally have the name TEXT_PLAYER_SCORE.
    /// </summary>
    public class AttachedScoreViewToPlayer : SolitaireChannel
    {
        /* Data */
        public AlraVex.SolitaireBoardModel board;
        /// <summary>
        /// Used for a lookup by name when textViewObject is null.
        /// </summary>
        public string textViewName;
        public GameObject textViewObject;

        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "AttatchedScoreViewToPlayer";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="board">Board the texts belongs to.</param>
        /// <param name="textViewName">Name of the text.</param>
        public AttachedScoreViewToPlayer(AlraVex.SolitaireBoardModel board, string textViewName)
        {
            this.board = board;
            this.textViewName = textViewName;
            this.textViewObject = null;
        }


        /// <summary>
        /// textViewName stays null here.
        /// </summary>
        public AttachedScoreViewToPlayer(AlraVex.SolitaireBoardModel board, GameObject textViewObject)
        {
            this.board = board;
            this.textViewObject = textViewObject;
        }
    }

    public class AttachedScoreProgressBarToPlayer : SolitaireChannel
    {
        /* Data */
        public Jalbelio.Events.IEventBus eventBus;

        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "AttachedScoreProgressBarToPlayer";

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="bus">Event bus the progress bar belongs to.</param>
        /// <param name="textViewName">Name of the text.</param>
        public AttachedScoreProgressBarToPlayer(Jalbelio.Events.IEventBus bus, string textViewName)
        {
            // textViewName is accepted but not stored. Only the bus reaches listeners.
            this.eventBus = bus;
        }
    }
    /// <summary>
    /// The type parameter is never used in the body. Each type argument still gives a different
    /// closed type, so a listener has to subscribe with the same argument the publisher used.
    /// </summary>
    public class ConnectPowerUpToBoardBus<GameBoardInsertable> : SolitaireChannel
    {
        public GameObject prefabInstance;

        public ConnectPowerUpToBoardBus(GameObject prefabInstance)
        {
            this.prefabInstance = prefabInstance;
        }
    }

    /// <summary>
    /// Attach the score animation component to the game board with its 3D animations.
    /// </summary>
    public class AttachedScoreAnimations : SolitaireChannel
    {
        public GameObject prefabInstance;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="prefabInstance">The object to attach.</param>
        public AttachedScoreAnimations(GameObject prefabInstance)
        {
            this.prefabInstance = prefabInstance;
        }
    }

    /// <summary>
    /// Starts a deal of cards. Called by SolitaireStartCenter.
    /// </summary>
    public class StartDeal : SolitaireChannel
    {
        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "StartDeal";
    }

    public class InitSingleGame : SolitaireChannel
    {
        /// <summary>
        /// Holds the functionName representing this event. While most errorhandling has been removed the functionality name is one of less then a handful handlers and is used in several scripts.
        /// If the name of the event in a listener is changed make sure that all other scripts are updated to use the new version.
        /// </summary>
        public string functionName = "InitSingleGame";
    }
    #endregion
}
