/*
 * Plays a 3D four kings card animation. It builds card meshes from card3DMeshBuilder, reads the
 * foundation pile positions of the user board and hides the cards on those piles, then takes a
 * pooled 3D card for each suit and value and places it at its foundation. Each card that the
 * chosen Card3DAnimationObject describes is tweened to the position, rotation and scale stored for
 * it. Finally the shared container spins, shrinks and calls Finished. During play the camera and
 * scaleContainer are unparented and placed in world space, and Release puts them back, returns the
 * cards to the pool and destroys the meshes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using Jalbelio.CardAnimations;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.UI;
using UnityEngine;
using Random = UnityEngine.Random;
using AlraVex;
using SolitaireBoardModel = Jalbelio.BoardV2.SolitaireBoardModel;
using Card = Jalbelio.BoardV2.Card;
using Jalbelio.BoardV2;

namespace Jalbelio.CardAnimations
{
    public class Card3DAnimationPlayer : CardAnimationPlayer
    {
        public Card3DAnimationObject[] fourKings3DAnimations;
        public Transform scaleContainer;
        private Dictionary<string, Mesh> meshes;
        private Dictionary<CardSuit, Vector3> foundationPositions;
        private List<Card3D> cards;
        public Camera cameraToUse;
        public Card3DMeshBuilder card3DMeshBuilder;
        /// <summary>
        /// Fixed world-space placements used while the camera and container are unparented.
        /// </summary>
        private Vector3 global3dCameraPosition = new Vector3(138, 194, -393);
        private Vector3 cardScale = new Vector3(47, 47, 47);
        private Vector3 finishedObjectPosition = new Vector3(138, 138, 150);
        private Vector3 finishedObjectRotation = new Vector3(340, 0, 0);
        /// <summary>
        /// Length of each card's move, rotate and scale tweens, in seconds.
        /// </summary>
        private float animationDuration = 1f;
        /// <summary>
        /// Horizontal scale of the canvas scaler's holder. It multiplies the camera scale, the
        /// container scale and each card's scale.
        /// </summary>
        private float customScalerScale = 1f;
        protected new static List<int> randomIndexList = new List<int>();
        public Card3DAnimationPlayer() : base() { }

        public override int AnimationCount()
        {
            if (fourKings3DAnimations == null)
            {
                return 0;
            }

            return fourKings3DAnimations.Length;
        }

        public override void Play()
        {
            StartCoroutine(PlayCoroutine());
        }

        public override void Play(int index)
        {
            StartCoroutine(PlayCoroutine(index));
        }

        /// <summary>
        /// An index of -1 means a random animation is chosen. The first yield pushes the setup back
        /// by one frame.
        /// </summary>
        private IEnumerator PlayCoroutine(int index = -1)
        {
            yield return true;
            animationTweens = new List<Tween>();

            if (index == -1)
            {
                index = Random.Range(0, fourKings3DAnimations.Length);
            }

            if (fourKings3DAnimations == null || fourKings3DAnimations.Length == 0)
            {
                Finished();
                yield break;
            }

            if (index < -1 || index >= fourKings3DAnimations.Length)
            {
                Finished();
                yield break;
            }

            CustomCanvasScaler customScaler = GetMyCustomCanvasScaler();
            if (customScaler != null)
            {
                customScalerScale = customScaler.GetScaledHolder().transform.localScale.x;
            }

            // The camera is detached so that the world position it gets below stays fixed and does
            // not depend on this object's transform.
            cameraToUse.transform.SetParent(null);
            cameraToUse.transform.position = global3dCameraPosition;
            cameraToUse.transform.localScale *= customScalerScale;
            cameraToUse.enabled = true;

            scaleContainer.SetParent(null);
            scaleContainer.position = finishedObjectPosition;
            scaleContainer.localScale = cardScale * customScalerScale;
            scaleContainer.localEulerAngles = finishedObjectRotation;

            // Meshes must exist before GenerateCards, which assigns them to every spawned card.
            GenerateMeshes();

            yield return true; // wait a frame so mesh are initialized

            GenerateCards();

            yield return true; // wait a frame so cards are initialized

            // Cards that have data start 0.1 s apart. With four such cards the last one starts at
            // 0.3 s, delay ends the loop at 0.4 and becomes 1.9 s after the end time is added.
            // Cards without data stay at their foundation spots.
            float delay = 0;

            for (int i = 0; i < cards.Count; i++)
            {
                CardData cardData = fourKings3DAnimations[index].GetCardData(cards[i].suit, cards[i].value);
                if (cardData != null)
                {
                    AnimateCard(cards[i], cardData, animationDuration, delay);
                    delay += 0.1f;
                }
            }

            delay += (animationDuration + 0.5f); // add some end time

            FinalAnimation(delay);
        }

        /// <summary>
        /// The mesh references are cleared before each card goes back to the pool, and
        /// ReleaseMeshes then destroys the meshes those cards were sharing. Camera and container
        /// are put back under this transform so the next Play can detach them again.
        /// </summary>
        protected override void Release()
        {
            if (cards != null)
            {
                for (int j = 0; j < cards.Count; j++)
                {
                    cards[j].back.GetComponent<MeshFilter>().mesh = null;
                    cards[j].front.GetComponent<MeshFilter>().mesh = null;
                    cards[j].name = "Card3D Recycled";
                    PoolManager.ReleaseObject(cards[j].gameObject);
                }

                cards.Clear();
                cards = null;
            }

            ReleaseMeshes();

            cameraToUse.transform.SetParent(transform);
            cameraToUse.enabled = false;

            scaleContainer.SetParent(transform);

            EventBus.Instance.RemoveAllListeners(this);
            animationTweens.Clear();
        }

        private void ReleaseMeshes()
        {
            if (meshes != null && meshes.Count > 0)
            {
                foreach (var item in meshes)
                {
                    Destroy(item.Value);
                }

                meshes.Clear();
                meshes = null;
            }
        }

        public override void Stop()
        {
            throw new UnityException("Card2DAnimationPlayer Stop Not implemented!");
        }

        /// <summary>
        /// Calls Finished after a 0.5 s pause.
        /// </summary>
        private void FinishDelayed()
        {
            StartCoroutine(FinishDelayedRoutine());
        }

        private IEnumerator FinishDelayedRoutine()
        {
            yield return new WaitForSeconds(0.5f);
            Finished();
        }

        /// <summary>
        /// Builds one quad mesh per meshData entry, keyed by its name. The Vector4 gives a size in
        /// x and y, and z and w are passed on as two separate arguments.
        /// </summary>
        private void GenerateMeshes()
        {
            meshes = new Dictionary<string, Mesh>();
            meshes.Clear();

            foreach (KeyValuePair<string, Vector4> item in card3DMeshBuilder.meshData)
            {
                meshes.Add(item.Key, card3DMeshBuilder.GenerateQuadMesh(item.Key, new Vector2(item.Value.x, item.Value.y), item.Value.z, item.Value.w));
            }
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException if the builder returns a name that no
        /// generated mesh has.
        /// </summary>
        private Mesh GetMeshForCard(CardSuit suit, CardValue value)
        {
            return meshes[card3DMeshBuilder.GetMeshNameForCard(suit, value)];
        }

        /// <summary>
        /// Reads the foundation positions from the legacy board view. boardView is set only if the
        /// listener's callback runs during AddListener; otherwise the code looks up the board
        /// object by name. Card views on the foundations are hidden so that the 3D cards take their
        /// place.
        /// </summary>
        private void GetFoundationPositions()
        {
            SolitaireBoardViewModel boardView = null;
            
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<GameKlondikeBase>>(this, ev => boardView = ev.instance.userSolitaireBoardViewModel as SolitaireBoardViewModel);
            
            if (boardView == null)
            {
                GameObject boardGO = GameObject.Find("SolitaireBoardUser");
                if (boardGO != null)
                {
                    boardView = boardGO.GetComponent<SolitaireBoardViewModel>();
                    if (boardView == null)
                    {
                        Logger.Info("SolitaireBoardViewModel is null!");
                        return;
                    }
                }
            }

            if (boardView == null)
            {
                Logger.Info("SolitaireBoardViewModel is null!");
                return;
            }

            Dictionary<CardSuit, CardPileViewModel> foundationsListView = boardView.pileFoundationsView;

            if (foundationsListView == null)
            {
                return;
            }

            foundationPositions = new Dictionary<CardSuit, Vector3>();

            foreach (KeyValuePair<CardSuit, CardPileViewModel> pair in foundationsListView)
            {
                RectTransform rt = pair.Value.GetComponent<RectTransform>();
                Vector3 position = rt.TransformPoint(Vector3.zero);
                foundationPositions.Add(pair.Key, position);
                
                foreach (CardViewModel cardView in pair.Value.GetAllCardViews())
                {
                    cardView.gameObject.SetActive(false);
                }
            }
        }
        
        /// <summary>
        /// Board V2 path. It converts each PlayingCard.Suit to CardSuit and throws on any other
        /// suit, records the world origin of each foundation's card container and hides that pile's
        /// card views. When it gets this far, it replaces whatever the legacy path stored.
        /// </summary>
        private void GetFoundationPositionsBoardV2()
        {
            SolitaireBoardModel userBoard = GameKlondikeBase.Instance.GetUserBoard();
            if (GameKlondikeBase.Instance == null || userBoard == null)
            {
                return;
            }
            
            SolitaireBoardView boardView = GameKlondikeBase.Instance.GetBoardView(userBoard);
            if (boardView == null)
            {
                Logger.Info("Could not find user board view");
                return;
            }

            foundationPositions = new Dictionary<CardSuit, Vector3>();
            
            List<Pile> foundationsList = userBoard.boardController.boardState.GetFoundations();

            foundationPositions = new Dictionary<CardSuit, Vector3>();

            foreach (Pile foundation in foundationsList)
            {
                PlayingCard.Suit playingCardSuit = ((Pile.Foundation) foundation).suit;
                PileView pileView = boardView.GetPileView((Pile.Foundation) foundation);
                RectTransform rt = pileView.containerCards.GetComponent<RectTransform>();
                Vector3 position = rt.TransformPoint(Vector3.zero);
                CardSuit cardSuit;
                switch (playingCardSuit)
                {
                    case PlayingCard.Suit.Club: cardSuit = CardSuit.CLUB; break;
                    case PlayingCard.Suit.Diamond: cardSuit = CardSuit.DIAMOND; break;
                    case PlayingCard.Suit.Heart: cardSuit = CardSuit.HEART; break;
                    case PlayingCard.Suit.Spade: cardSuit = CardSuit.SPADE; break;
                    default: throw new ArgumentOutOfRangeException();
                }
                foundationPositions.Add(cardSuit, position);

                foreach (Card cardView in ((Pile.Foundation) foundation).cards)
                {
                    boardView.GetCardView(cardView).gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Does nothing if cards already exist. Suits are cast straight from the loop index i, and
        /// values are walked from highest index to lowest. foundationPositions must contain every
        /// suit, or the lookup throws.
        /// </summary>
        private void GenerateCards()
        {
            if (cards != null && cards.Count > 0)
            {
                return;
            }

            GetFoundationPositions();

            GetFoundationPositionsBoardV2();

            cards = new List<Card3D>();
            GameObject go;
            Card3D myCard3D;
            Array allSuits = Enum.GetValues(typeof(CardSuit));
            Array allValues = Enum.GetValues(typeof(CardValue));

            for (int i = 0; i < allSuits.Length; i++)
            {
                for (int j = allValues.Length - 1; j >= 0; j--)
                {
                    go = PoolManager.SpawnObject(ResourceLoader.LoadPrefab("4kingsAnimation", "3DCard", null));
                    myCard3D = go.GetComponent<Card3D>();
                    myCard3D.suit = (CardSuit)i;
                    myCard3D.value = (CardValue)j;
                    go.transform.SetParent(null);
                    go.transform.localScale = cardScale * customScalerScale;
                    // Stacks cards along z. With 13 values, j = 12 sits at 0.7 and j = 0 at 9.1.
                    go.transform.position = foundationPositions[myCard3D.suit] + new Vector3(0, 0, (allValues.Length - j) * 0.7f);
                    myCard3D.back.GetComponent<MeshFilter>().mesh = meshes["backcover"];
                    myCard3D.front.GetComponent<MeshFilter>().mesh = GetMeshForCard((CardSuit)i, (CardValue)j);
                    myCard3D.ApplyNumberMesh(meshes[CardDebug.CardValueText[(CardValue)j]]);
                    myCard3D.numberValue.transform.localScale = card3DMeshBuilder.cardNumberRelativeSize;
                    go.name = myCard3D.value + " " + myCard3D.suit;

                    cards.Add(myCard3D);
                }
            }
        }

        /// <summary>
        /// Reparents the card with its world position kept, then tweens it in the container's local
        /// space. The tweens are stored in animationTweens, which Release clears.
        /// </summary>
        private void AnimateCard(Card3D card, CardData cardData, float duration, float delay)
        {
            if (card == null || cardData == null)
            {
                return;
            }

            card.transform.SetParent(scaleContainer, true);
            animationTweens.Add(card.transform.DOLocalMove(cardData.GetPosition(), duration).SetDelay(delay));
            animationTweens.Add(card.transform.DOLocalRotate(cardData.GetRotation(), duration).SetDelay(delay));
            animationTweens.Add(card.transform.DOScale(cardData.GetScale(), duration).SetDelay(delay));
        }

        /// <summary>
        /// Waits for the card tweens, spins the container 360° about Y in 3 s, shrinks it to zero
        /// in 0.3 s and then calls Finished. With a delay of 1.9 s this comes to 5.2 s in total.
        /// </summary>
        private void FinalAnimation(float delay)
        {
            Sequence finishedSequence = DOTween.Sequence();

            finishedSequence.AppendInterval(delay);
            finishedSequence.Append(scaleContainer.DORotate(new Vector3(0, 360, 0), 3, RotateMode.LocalAxisAdd).SetRelative());
            finishedSequence.Append(scaleContainer.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InQuad));
            finishedSequence.AppendCallback(Finished);
            finishedSequence.Play();
        }
    }
}
