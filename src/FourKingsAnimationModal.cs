/*
 * Shows a modal that picks one card animation from its enabled child CardAnimationPlayer
 * components, plays it and closes itself when the animation ends. On show, Init gathers the
 * players and fills a shuffled queue of (player, animation) pairs, and then PlayAnimation takes
 * one pair from that queue. Init must run first because it sets animationPlayers and the queue.
 * The queue is static, so all instances share it and it lasts across shows. Each show uses up one
 * pair, and the queue is rebuilt and reshuffled only when it is empty. Clicking the overlay once
 * doubles the playback speed.
 */
using Jalbelio.TelvoZo;
using System.Collections.Generic;
using UnityEngine;
using Jalbelio.Events;
using Jalbelio.Modals;
using Jalbelio.Base;
using Jalbelio.CardAnimations;

public class FourKingsAnimationModal : LanmeLia, Jalbelio.Modals.IModalEventListener
{
    /// <summary>
    /// Set when the modal is attached. It is used to hide the close button and to finish the modal
    /// on completion or on any failure.
    /// </summary>
    private ModalViewModel myModalView;

    private CardAnimationPlayer[] animationPlayers;
    private CardAnimationPlayer currentAnimationPlayer;
    private const float ANIMATION_SPEED_NORMAL = 1f;
    private const float ANIMATION_SPEED_FAST = 2f;
    /// <summary>
    /// Makes sure the overlay click applies the fast speed only once per animation.
    /// AnimationFinished resets it.
    /// </summary>
    private bool animationIsSetToFast;

    /// <summary>
    /// Shared queue of draws. Each entry keeps the player index in x and the animation index in y
    /// as floats, which are cast back to int where used.
    /// </summary>
    private static List<Vector2> randomIndexList;
    /// <summary>
    /// Created lazily with a seed from Random.Range(0, 1000), so the order of the shuffled queue
    /// changes from one instance to the next.
    /// </summary>
    private Shuffler<Vector2> shuffler;
    
    public FourKingsAnimationModal() { }

    public void AtModalAttach(ModalChannel.AtModalAttach e)
    {
        myModalView = e.modalViewModel;
        myModalView.HideCloseButton();
    }

    public void AtModalShow(ModalChannel.AtModalShow e)
    {
        Init();
        PlayAnimation();
    }

    public void AtModalClickOverlay(ModalChannel.AtModalClickOverlay e)
    {
        // Does nothing before an animation has started or after the speed has already been raised.
        if (currentAnimationPlayer != null && !animationIsSetToFast)
        {
            currentAnimationPlayer.SetTweensTimeScale(ANIMATION_SPEED_FAST);
            animationIsSetToFast = true;
        }
    }

    public void AtModalClickClose(ModalChannel.AtModalTouchClose e)
    {
        
    }
    
    public void AtModalHide(ModalChannel.AtModalHide e) { }

    public void AtModalDetach(ModalChannel.AtModalDetach e) { }

    public void AtModalEnter(ModalChannel.AtModalEnter e) { }

    public void AtModalExit(ModalChannel.AtModalExit e) { }

    public void AtModalInAnimationFinished(ModalChannel.AtModalInAnimationFinished e) { }

    public void AtModalOutAnimationFinished (ModalChannel.AtModalOutAnimationFinished e) { }

    private void Init()
    {
        animationPlayers = GetComponentsInChildren<CardAnimationPlayer>();
        List<CardAnimationPlayer> listAnimations = new List<CardAnimationPlayer>(animationPlayers);

        // Removes disabled players so that the queue's x indices point only into the filtered
        // array. With three children where the middle one is disabled, the array has two entries,
        // at indices 0 and 1.
        List<CardAnimationPlayer> disableAnimationPlayers = new List<CardAnimationPlayer>();
        foreach (CardAnimationPlayer animationPlayer in listAnimations)
        {
            if (animationPlayer.enabled == false)
            {
                disableAnimationPlayers.Add(animationPlayer);
            }
        }

        foreach (CardAnimationPlayer disableAnimationPlayer in disableAnimationPlayers)
        {
            listAnimations.Remove(disableAnimationPlayer);
        }

        animationPlayers = listAnimations.ToArray();

        int totalAnimations = 0;

        for (int i = 0; i < animationPlayers.Length; i++)
        {
            totalAnimations += animationPlayers[i].AnimationCount();
        }

        // With no animations on any enabled player, the modal finishes at once.
        if (totalAnimations == 0)
        {
            Log("4KingsAnimation", "Trying to play 4kings animation but no animations assigned to player!");
            myModalView.Finish();
            return;
        }

        InitRandomIndices();
    }
    
    private void PlayAnimation()
    {
        if (animationPlayers == null || animationPlayers.Length == 0 || randomIndexList == null)
        {
            myModalView.Finish();
            return;
        }

        Vector2 randomIndex = GetRandomIndex();
        
        Log("4KingsAnimation", "Animation : first random index " + randomIndex);

        // The static queue can still hold pairs built for an earlier show that had more enabled
        // players. For example, an entry with x = 2 when only two players exist now. The stale
        // queue is dropped and rebuilt for the current players.
        if ((int)randomIndex.x >= animationPlayers.Length)
        {
            randomIndexList = null;
            InitRandomIndices();
            randomIndex = GetRandomIndex();
            Log("4KingsAnimation", "Animation : second random index " + randomIndex);
        }
        
        // Still out of range after the rebuild, so the modal ends instead of indexing past the
        // array.
        if ((int)randomIndex.x >= animationPlayers.Length)
        {
            myModalView.Finish();
            return;
        }
        
        CardAnimationPlayer animationPlayer = animationPlayers[(int)randomIndex.x];

        if (animationPlayer == null)
        {
            myModalView.Finish();
            return;
        }

        // The handler is subscribed before Play, so the completion callback cannot be missed.
        animationPlayer.OnAnimationFinished += AnimationFinished;
        animationPlayer.Play((int)randomIndex.y);
        currentAnimationPlayer = animationPlayer;
    }
    
    private void AnimationFinished()
    {
        Log("4KingsAnimation", "Animation finished!");
        animationIsSetToFast = false;
        myModalView.Finish();
    }
    
    /// <summary>
    /// Refills only an empty queue; a queue that still has pairs is kept as it is. Every player
    /// adds one entry per animation it reports.
    /// </summary>
    protected void InitRandomIndices()
    {
        if (animationPlayers == null || animationPlayers.Length == 0)
        {
            return;
        }

        if (randomIndexList == null)
        {
            randomIndexList = new List<Vector2>();
        }

        if (randomIndexList.Count > 0)
        {
            return;
        }

        randomIndexList.Clear();

        for (int i = 0; i < animationPlayers.Length; i++)
        {
            long totalAnimations = animationPlayers[i].AnimationCount();

            for (int j = 0; j < totalAnimations; j++)
            {
                // A player with a forced id adds that id once for each of its animations. For
                // example, 3 animations with forcedAnimationId 1 add (i,1) three times, so the
                // player keeps its share of the draws.
                if (animationPlayers[i].forcedAnimationId != -1)
                {
                    randomIndexList.Add(new Vector2(i, animationPlayers[i].forcedAnimationId));
                }
                else
                {
                    randomIndexList.Add(new Vector2(i, j));
                }
            }

        }

        if (shuffler == null)
        {
            shuffler = new Shuffler<Vector2>(Random.Range(0, 1000));
        }
        
        shuffler.ShuffleList(randomIndexList);
    }

    /// <summary>
    /// Takes the front of the queue and refills it first if it is empty. If the queue is still
    /// empty after that, the result is (0,0). The list must not be null when this is called.
    /// </summary>
    protected Vector2 GetRandomIndex()
    {
        Vector2 randomIndex = new Vector2(0, 0);

        if (randomIndexList.Count == 0)
        {
            InitRandomIndices();
        }

        if (randomIndexList.Count != 0)
        {
            randomIndex = randomIndexList[0];
            randomIndexList.RemoveAt(0);
        }
        return randomIndex;
    }
}
