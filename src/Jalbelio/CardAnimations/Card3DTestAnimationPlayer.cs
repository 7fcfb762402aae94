/*
 * Builds a full 52-card deck of 3D cards and plays a staggered deal animation into a container.
 * Start runs as a coroutine: it shows the mockup and stops early when no animation data is
 * assigned. Otherwise it builds meshes and cards, waits one second, tweens each card to the pose
 * animationData gives for its suit and value, and then spins the container forever. GenerateMeshes
 * fills the meshes dictionary once, and it must contain every key LoadCards looks up.
 * StartAnimation indexes the cards list that LoadCards builds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;
using AlraVex;

namespace Jalbelio.CardAnimations
{
    public class Card3DTestAnimationPlayer : MonoBehaviour
    {
        public Card3DAnimationObject animationData;
        public GameObject cardPrefab;
        public Transform container;
        public GameObject gameMockup;
        private List<Card3D> cards;

        public Card3DMeshBuilder card3DMeshBuilder = null;

        private float animationDuration = 1.0f;
        private float animationInterval = 0.1f;

        /// <summary>
        /// Keyed by the card3DMeshBuilder.meshData keys; emptied and rebuilt on each GenerateMeshes
        /// call.
        /// </summary>
        private Dictionary<string, Mesh> meshes = new Dictionary<string, Mesh>();


        IEnumerator Start()
        {
            gameMockup.SetActive(true);
            if (animationData == null || animationData.cards == null)
            {
                yield break;
            }

            yield return StartCoroutine(LoadCards());
            yield return new WaitForSeconds(1.0f);
            yield return StartCoroutine(StartAnimation());
        }

        IEnumerator LoadCards()
        {
            GenerateMeshes();
            // Yields one frame between mesh generation and card creation.
            yield return true;
            cards = new List<Card3D>();
            // Suits 0 to 3 and values 0 to 12 are cast to the enums, giving 52 cards in suit-major
            // order; index 14 is suit 1, value 1.
            for (int suit = 0; suit < 4; suit++)
            {
                for (int value = 0; value < 13; value++)
                {
                    var card = Instantiate(cardPrefab);
                    card.transform.SetParent(transform);
                    card.transform.localPosition = Vector3.zero;
                    Card3D cardScript = card.GetComponent<Card3D>();
                    cardScript.suit = (CardSuit)suit;
                    cardScript.value = (CardValue)value;
                    cardScript.back.GetComponent<MeshFilter>().mesh = meshes["backcover"];
                    cardScript.front.GetComponent<MeshFilter>().mesh =
                        GetMeshForCard((CardSuit)suit, (CardValue)value);
                    cardScript.ApplyNumberMesh(meshes[CardDebug.CardValueText[(CardValue)value]]);
                    cardScript.numberValue.transform.localScale = card3DMeshBuilder.cardNumberRelativeSize;
                    card.name = cardScript.value.ToString() + " " + cardScript.suit.ToString();
                    cards.Add(cardScript);
                }
            }

            yield return null;
        }

        private void GenerateMeshes()
        {
            meshes.Clear();

            foreach (var data in card3DMeshBuilder.meshData)
            {
                meshes.Add(data.Key, card3DMeshBuilder.GenerateQuadMesh(data.Key, new Vector2(data.Value.x, data.Value.y),
                    data.Value.z, data.Value.w));
            }
        }

        private Mesh GetMeshForCard(CardSuit suit, CardValue value)
        {
            return meshes[card3DMeshBuilder.GetMeshNameForCard(suit, value)];
        }

        IEnumerator StartAnimation()
        {
            // Indexes cards by the loop counter, so animationData.cards must not hold more entries
            // than the 52 cards built. Each card starts its one-second tweens 0.1 s after the
            // previous card, so card 10 starts at 1.0 s.
            for (int i = 0; i < animationData.cards.Length; i++)
            {
                CardData cardData = animationData.GetCardData(cards[i].suit, cards[i].value);
                // Assigning transform.parent keeps the world pose, so the local tweens then move
                // the card within container space.
                cards[i].transform.parent = container;
                cards[i].transform.DOLocalMove(cardData.GetPosition(), animationDuration);
                cards[i].transform.DOLocalRotate(cardData.GetRotation(), animationDuration);
                cards[i].transform.DOScale(cardData.GetScale(), animationDuration);
                yield return new WaitForSeconds(animationInterval);
            }

            // Waits out the last card's tween. Then it rotates the container 360 degrees every 5 s
            // with linear easing, looping forever with each turn added onto the last.
            yield return new WaitForSeconds(animationDuration);
            container.DOLocalRotate(new Vector3(0, 360, 0), 5, RotateMode.LocalAxisAdd).SetEase(Ease.Linear)
                .SetRelative(true).SetLoops(-1, LoopType.Incremental);

        }
    }
}
