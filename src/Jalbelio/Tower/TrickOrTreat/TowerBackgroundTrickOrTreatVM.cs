/*
 * Gives the trick-or-treat tower a sideways parallax background in place of vertical scrolling.
 * Init attaches one piece per slot and records the first instance's width. ParseLayers then moves
 * each piece's SkyAndStars, Trees, Moon and Clouds children into one shared container per layer,
 * keeping piece order. On StartElevatorUp every layer child slides left by its layer's share of a
 * piece width. CheckLayerRecycle then wraps a layer's leading child to the far end once it has
 * moved a full width. The same event plays the SPOOKY animations of the first extra object that
 * matches the basement round.
 */
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.Tower.Basement;
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Jalbelio.Tower.TrickOrTreat
{
    public class TowerBackgroundTrickOrTreatVM : TowerBackgroundVM
    {
        /// <summary>
        /// Length of each parallax slide, passed to DOTween as the tween duration.
        /// </summary>
        public float animationDuration = 4;

        // layers
        private enum LayerName
        {
            SkyAndStars,
            Trees,
            Moon,
            Clouds
        }

        // how much each layer moves compared to a floor width
        Dictionary<LayerName, float> parallaxPercentages = new Dictionary<LayerName, float>() {
            {LayerName.SkyAndStars, 0.03f },
            {LayerName.Trees, 0.3f },
            {LayerName.Moon, 0.05f },
            {LayerName.Clouds, 0.5f }
        };

        /// <summary>
        /// Width of the first attached instance's RectTransform rect; it stays 0 until an instance
        /// is attached and is the distance a layer child must travel before it wraps.
        /// </summary>
        float pieceWidth;
        /// <summary>
        /// Per layer, the extracted children in their current left-to-right order; index 0 is the
        /// one checked for wrapping.
        /// </summary>
        Dictionary<LayerName, List<Transform>> customLayers = new Dictionary<LayerName, List<Transform>>();

        // extra objects that can appear on specific floors
        [Serializable]
        public class ExtraAnimatedObject
        {
            public GameObject go;
            /// <summary>
            /// Divisor applied to the basement round; the modulo throws if it is 0.
            /// </summary>
            public int appearsOnFloorDivisibleBy;
        }
        public ExtraAnimatedObject[] extraAnimatedObjects;

        protected override TowerType validTowerType { get { return TowerType.TrickOrTreat; } }

        /// <summary>
        /// Unlike the base Init, no round is read and the pieces are not built or pre-scrolled; a
        /// repeated call returns before ParseLayers can run again.
        /// </summary>
        public override void Init()
        {
            if (pieces != null && pieces.Count > 0)
                return;            // build them only once

            // Attach prefabs to it
            pieces = new List<TowerBackgroundPieceVM>(slotPositions.Length);
            for (int i = 0; i < slotPositions.Length; ++i)
                EventBus.Instance.Publish<SlotChannel.AttachPrefab>(new SlotChannel.AttachPrefab("TowerCommonSkin", "BackgroundPieceTrickOrTreat", "back_piece_trick_or_treat", delegate (GameObject instance)
                {
                    TowerBackgroundPieceVM p = instance.GetComponent<TowerBackgroundPieceVM>();
                    if (p == null)
                        Debug.LogError("BackgroundPieceTrickOrTreat prefab does not have TowerBackgroundPieceVM !");
                    else
                        pieces.Add(p);

                    GameObjectHelper.ResetLocalPositionScaleRotation(instance);
                    // Only the first instance sets the width, and every piece is treated as that
                    // wide.
                    if (pieceWidth == 0)
                        pieceWidth = instance.GetComponent<RectTransform>().rect.width;
                }, slotPositions[i].gameObject, false));

            if (pieces.Count == 0)
            {
                Debug.LogError("No pieces were generated, abort");
                return;
            }

            ParseLayers();
        }

        /// <summary>
        /// Replaces the base listeners, so the vertical elevator and last-floor handlers are never
        /// registered for this tower.
        /// </summary>
        protected override void AddListeners()
        {
            EventBus.Instance.AddListener(this, delegate (TowerChannel.StartElevatorUp ev) {
                StartLayerAnimation();
                DoExtrasAnimation();
            });
        }

        void ParseLayers()
        {
            // Layers are handled in enum order, which sets the containers' sibling order and so
            // their draw order. Each piece needs a direct child named after every layer; otherwise
            // Find returns null and SetParent throws.
            foreach (LayerName layerName in Enum.GetValues(typeof(LayerName)))
            {
                Transform layerContainer = CreateLayerContainer(layerName);

                foreach (TowerBackgroundPieceVM backgroundPiece in pieces)
                {
                    Transform layerChild = backgroundPiece.transform.Find(layerName.ToString());

                    // worldPositionStays keeps each child where it was on screen, so its local x
                    // in the container reflects its piece's slot.
                    layerChild.SetParent(layerContainer, true);

                    if (!customLayers.ContainsKey(layerName))
                        customLayers.Add(layerName, new List<Transform>());

                    customLayers[layerName].Add(layerChild);
                }
            }

        }

        Transform CreateLayerContainer(LayerName layerName)
        {
            GameObject go = new GameObject(layerName.ToString(), typeof(RectTransform));
            go.transform.SetParent(transform);
            // After SetParent the new container is the last child. Index childCount - 2 puts it
            // just before the previously last child, so that child stays on top and each later
            // layer is drawn above the earlier ones.
            go.transform.SetSiblingIndex(transform.childCount - 2);
            GameObjectHelper.ResetLocalPositionScaleRotation(go);

            return go.transform;
        }

        void StartLayerAnimation()
        {
            Sequence sequence = DOTween.Sequence();
            foreach (KeyValuePair<LayerName, List<Transform>> layer in customLayers)
            {
                float factor = parallaxPercentages[layer.Key];
                if (factor == 0)
                    continue;         // no animation

                // Example: with pieceWidth 1000, Trees moves by -300 and Clouds by -500 over
                // animationDuration, so the nearer layers move faster; a factor of 0 skips the
                // layer.
                float amplitude = -factor * pieceWidth;
                foreach (Transform bg in layer.Value)
                    sequence.Insert(0, AnimateLayerChild(bg, amplitude, animationDuration));
            }

            sequence.AppendCallback(delegate () { CheckLayerRecycle(); });
            sequence.Play();

        }

        Tween AnimateLayerChild(Transform target, float distance, float duration)
        {
            // SetRelative makes the distance an offset from the current local x, so repeated runs
            // keep moving left; snapping rounds to whole units and Linear keeps the speed
            // constant.
            return target.DOLocalMoveX(distance, duration, true)
                                .SetRelative()
                                .SetEase(Ease.Linear);
        }

        void CheckLayerRecycle()
        {
            foreach (KeyValuePair<LayerName, List<Transform>> layer in customLayers)
            {
                // At most one child per layer wraps per call. Example with 3 pieces of width 1000:
                // a leading child at x -1000 moves by 3000 to 2000 and goes to the end of the
                // list.
                if (layer.Value[0].transform.localPosition.x <= -pieceWidth)
                {
                    Transform tFirstItem = layer.Value[0];
                    layer.Value.RemoveAt(0);
                    layer.Value.Add(tFirstItem);
                    tFirstItem.transform.localPosition += new Vector3(pieces.Count * pieceWidth, 0);
                }
            }
        }

        bool ShouldDoExtraAnimation()
        {
            return true;
        }

        void DoExtrasAnimation()
        {
            if (extraAnimatedObjects == null || extraAnimatedObjects.Length == 0)
                return;

            foreach (ExtraAnimatedObject eao in extraAnimatedObjects)
            {
                // Only the first matching object plays; e.g. with divisors 5 then 3, round 15
                // starts only the first one.
                if (BasementPlayerStorage.Instance.round % eao.appearsOnFloorDivisibleBy == 0)
                {
                    eao.go.StartAllAnimationsInChildren("SPOOKY");
                    break;
                }
            }
        }



    }
}
