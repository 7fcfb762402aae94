/*
 * Lays out a UI tower item from stacked Image layers. It swaps each layer's sprite by skin type
 * and, for tileable items, repeats the visible layers across the parent TowerContainerSlot's rect.
 * Awake builds the skin lookup that HasSkin and ApplySkin read, so it must run before any skin is
 * applied; Start then applies Default. Each skin change recycles old tile clones and rebuilds the
 * grid from the active layers. Recycle lets the owner destroy clones and restore the original
 * layer positions before the object goes back to the pool.
 */
using Jalbelio.Base;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
    public class TowerItem : LanmeLia
    {
        /// <summary>
        /// Keys the skin cache; its first member, Default, is also the starting value of
        /// currentSkin.
        /// </summary>
        public enum SkinType
        {
            Default,
            WinterHoliday
        }
        
        /// <summary>
        /// Pairs a skin type with one sprite per entry of the item's layers array, in the same
        /// order; ApplySkin throws when the two lengths differ.
        /// </summary>
        [Serializable]
        public class Skin
        {
            public SkinType type;
            public Sprite[] layers;
        }

        public string itemId;
        /// <summary>
        /// Makes tiling move and copy this object's first child as a whole instead of the
        /// individual layers.
        /// </summary>
        public bool isUnboxingContainer;
        /// <summary>
        /// When false, ApplyTileable and RecycleTileable return at once, so the item never builds
        /// or removes tile clones.
        /// </summary>
        public bool tileable;
        public Skin[] skins;
        public Image[] layers;

        // cached
        private Dictionary<SkinType, Skin> cachedSkins;

        // tracking states
        private SkinType currentSkin;

        // tile
        private float halfWidth;
        private float halfHeight;
        /// <summary>
        /// Largest width and height among the active layers, which is also the step between tile
        /// cells.
        /// </summary>
        private float maxWidth;
        private float maxHeight;
        /// <summary>
        /// Current grid size; RecycleTileable sets both back to 1, and a change in either one
        /// triggers a rebuild.
        /// </summary>
        private int horizontalTileCount = 1;
        private int verticalTileCount = 1;
        /// <summary>
        /// Every tile cell except the top-left one, which reuses the original layers; null when no
        /// grid is shown.
        /// </summary>
        private List<GameObject> tileableClones;
        /// <summary>
        /// Offset that moves the first cell against the slot's left and top edges.
        /// </summary>
        private Vector2 origin;
        /// <summary>
        /// Anchored positions of the layers, or of the first child, captured before any shift by
        /// origin and restored by RecycleTileable.
        /// </summary>
        private Vector2[] originalAnchoredPosition;
        
        // =========================
        // MARK: Unity lifecycle
        // =========================
        
        private void Awake()
        {
            // Must run before Start, since ApplySkin reads the cache through HasSkin.
            CacheSkins();
        }
        
        private void Start()
        {
            // currentSkin also starts at Default, so this call takes the early-return branch in
            // ApplySkin: it only lays out the tiling and leaves the prefab's sprites as they are.
            ApplySkin(SkinType.Default);
        }

        // =====================================
        // MARK: - Public
        // =====================================

        public void ApplySkin(SkinType skinType)
        {
            // Reapplying the current skin keeps the sprites and only recalculates tiling.
            if (currentSkin == skinType)
            {
                ApplyTileable(true);
                return;
            }
            
            if (layers == null || layers.Length == 0)
            {
                return;
            }
            
            if (HasSkin(skinType, out Skin skin))
            {
                // Each skin must supply exactly one entry per layer, even a null one. For example,
                // three Images need three sprite slots.
                if (skin.layers == null || skin.layers.Length != layers.Length)
                {
                    throw new UnityException(itemId + " Layers do not match with " + skin.type);
                }

                // apply all layers
                for (int i = 0; i < layers.Length; i++)
                {
                    layers[i].sprite = skin.layers[i];
                    // A null sprite hides the layer completely. Being inactive also keeps the
                    // layer out of the tile size measurement and out of the copied cells, since
                    // both check activeSelf.
                    if (layers[i].sprite == null)
                    {
                        layers[i].enabled = false;
                        
                        // Set completely transparent
                        var layerColor = layers[i].color;
                        layerColor.a = 0;
                        layers[i].color = layerColor;
                        
                        layers[i].gameObject.SetActive(false);
                    }
                    else
                    {
                        layers[i].enabled = true;
                        
                        var layerColor = layers[i].color;
                        layerColor.a = 1;
                        layers[i].color = layerColor;
                        
                        layers[i].gameObject.SetActive(true);
                    }
                }
                
                // Clones from the previous skin are recycled and tiling is recalculated, so every
                // cell shows the new skin.
                currentSkin = skinType;
                RecycleTileable();
                ApplyTileable(true);
            }
            else
            {
                // A skin missing from the cache falls back to Default. CacheSkins throws when
                // Default is absent, so the recursive call either finds it or returns early when
                // Default is already current.
                ApplySkin(SkinType.Default);
            }
        }

        /// <summary>
        /// Reads the cache built in Awake; skin comes back null when the type is absent.
        /// </summary>
        public bool HasSkin(SkinType skinType, out Skin skin)
        {
            var exists = cachedSkins.TryGetValue(skinType, out skin);
            return exists;
        }

        // =====================================
        // MARK: - Private
        // =====================================

        private void CacheSkins()
        {
            // Returns early when the cache is already filled, so repeated calls never re-add
            // entries.
            if (cachedSkins != null && cachedSkins.Count > 0)
            {
                return;
            }

            cachedSkins = new Dictionary<SkinType, Skin>();
            for (int i = 0; i < skins.Length; i++)
            {
                // Dictionary.Add throws on a second skin with the same type, so each type may
                // appear only once in skins.
                cachedSkins.Add(skins[i].type, skins[i]);
            }

            Skin skin;
            if (!HasSkin(SkinType.Default, out skin))
            {
                throw new UnityException("Item " + name + " missing default skin!");
            }
        }

        private void ApplyTileable(bool recalculate)
        {
            if (!tileable)
            {
                return;
            }
            
            // Tiling needs a parent that carries a TowerContainerSlot; without one this method
            // does nothing.
            if (transform.parent == null)
            {
                return;
            }

            var slot = transform.parent.GetComponent<TowerContainerSlot>();

            if (slot == null)
            {
                return;
            }

            // Captured only on the first pass, before the original cell is shifted by origin, so
            // every later restore returns to the prefab layout.
            if (originalAnchoredPosition == null)
            {
                if (!isUnboxingContainer)
                {
                    originalAnchoredPosition = new Vector2[layers.Length];
                    for (int i = 0; i < layers.Length; i++)
                    {
                        var layer = layers[i];
                        originalAnchoredPosition[i] = layer.GetComponent<RectTransform>().anchoredPosition;
                    }
                }
                else
                {
                    originalAnchoredPosition = new Vector2[1];
                    originalAnchoredPosition[0] = transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition;
                }
            }

            if (recalculate)
            {
                // slot rect
                var slotRect = transform.parent.GetComponent<RectTransform>().rect;

                // find max width and max height of layers
                for (int i = 0; i < layers.Length; i++)
                {
                    // Only active layers count, so layers hidden by a null sprite don't widen the
                    // cells.
                    if (layers[i].gameObject.activeSelf)
                    {
                        var rect = layers[i].GetComponent<RectTransform>().rect;

                        if (rect.width > maxWidth)
                        {
                            maxWidth = rect.width;
                        }

                        if (rect.height > maxHeight)
                        {
                            maxHeight = rect.height;
                        }
                    }
                }

                // Example: a 300 by 200 slot whose largest layer is 100 by 80 gives halfWidth 50,
                // halfHeight 40 and origin (-100, 60). The counts below become floor(300/100) = 3
                // and floor(200/80) = 2.
                halfWidth = Mathf.RoundToInt(maxWidth / 2);
                halfHeight = Mathf.RoundToInt(maxHeight / 2);

                // move item to left & top
                origin = new Vector2(-slotRect.width / 2 + halfWidth, slotRect.height / 2 - halfHeight);

                // The Max with 1 keeps at least one cell when a layer is larger than the slot.
                int newHTC = Mathf.Max(1, Mathf.FloorToInt(slotRect.width / maxWidth));
                int newVTC = Mathf.Max(1, Mathf.FloorToInt(slotRect.height / maxHeight));

                // When the counts are unchanged, the current grid stays in place.
                if (newHTC != horizontalTileCount || newVTC != verticalTileCount)
                {
                    horizontalTileCount = newHTC;
                    verticalTileCount = newVTC;

                    // A 3 by 2 grid needs 5 clones, because the top-left cell reuses the original
                    // layers; the check below compares the existing clones against that count.
                    if (horizontalTileCount > 1 || verticalTileCount > 1)
                    {
                        // skip recycling and rebuilding existing tiles to avoid blink
                        if (tileableClones != null && tileableClones.Count == (horizontalTileCount * verticalTileCount) - 1)
                        {
                            return;
                        }

                        // RecycleTileable resets both counts to 1, so the new counts are stored
                        // again afterwards.
                        RecycleTileable();
                        horizontalTileCount = newHTC;
                        verticalTileCount = newVTC;

                        tileableClones = new List<GameObject>();
                        for (int x = 0; x < horizontalTileCount; x++)
                        {
                            for (int y = 0; y < verticalTileCount; y++)
                            {
                                // The top-left cell is the original content shifted by origin;
                                // RecycleTileable undoes the shift from the saved positions.
                                if (x == 0 && y == 0)
                                {
                                    // original cell
                                    if (isUnboxingContainer)
                                    {
                                        transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition += origin;
                                    }
                                    else
                                    {
                                        for (int i = 0; i < layers.Length; i++)
                                        {
                                            layers[i].GetComponent<RectTransform>().anchoredPosition += origin;
                                        }
                                    }
                                }
                                else
                                {
                                    // Each other cell gets an empty RectTransform parented to this
                                    // item and placed by its grid index. With a step of 100 by 80,
                                    // cell (2, 1) sits at origin + (200, -80).
                                    var parent = new GameObject();
                                    parent.name = "Tile-" + (x) + "-" + (y);
                                    parent.AddComponent<RectTransform>();
                                    parent.transform.SetParent(transform);
                                    GameObjectHelper.ResetLocalPositionScaleRotation(parent);
                                    GameObjectHelper.CopyRectTransform(gameObject, parent);
                                    // Positive y raises cells and origin sits at the top edge, so
                                    // rows beyond the first are placed downward from the top
                                    // cell.
                                    parent.GetComponent<RectTransform>().anchoredPosition = origin + new Vector2((x) * maxWidth, -(y) * maxHeight);
                                    tileableClones.Add(parent);

                                    if (isUnboxingContainer)
                                    {
                                        var copy = Instantiate(transform.GetChild(0).gameObject);
                                        copy.transform.SetParent(parent.transform);
                                        GameObjectHelper.ResetLocalPositionScaleRotation(copy);
                                    }
                                    else
                                    {
                                        for (int i = 0; i < layers.Length; i++)
                                        {
                                            // Layers hidden by a null sprite are not copied into
                                            // the cell.
                                            if (!layers[i].gameObject.activeSelf)
                                            {
                                                continue;
                                            }

                                            var copy = Instantiate(layers[i].gameObject);
                                            copy.transform.SetParent(parent.transform);
                                            GameObjectHelper.ResetLocalPositionScaleRotation(copy);
                                            GameObjectHelper.CopyRectTransform(layers[i].gameObject, copy.gameObject);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // A 1 by 1 grid needs no clones, so any existing ones are removed and the
                        // layers restored.
                        RecycleTileable();
                    }
                }
                
                
            }
        }

        private void RecycleTileable()
        {
            if (!tileable)
            {
                return;
            }

            // With no grid there is nothing to undo, and the counts are left as they are.
            if (tileableClones == null || tileableClones.Count == 0)
            {
                return;
            }
            
            // With the counts back at 1, the next tiling pass rebuilds whenever the slot fits more
            // than one cell.
            horizontalTileCount = 1;
            verticalTileCount = 1;
            
            for (int i = 0; i < tileableClones.Count; i++)
            {
                var copy = tileableClones[i];
                Destroy(copy);
            }

            tileableClones.Clear();
            tileableClones = null;

            // restore original anchored position
            if (!isUnboxingContainer)
            {
                // Uses the positions captured on the first tiling pass; they exist here because
                // clones are only built after that capture.
                for (int i = 0; i < layers.Length; i++)
                {
                    layers[i].GetComponent<RectTransform>().anchoredPosition = originalAnchoredPosition[i];
                }
            }
            else
            {
                transform.GetChild(0).GetComponent<RectTransform>().anchoredPosition = originalAnchoredPosition[0];
            }
        }

        /// <summary>
        /// TowerItemContainer.RecycleItem calls this before releasing the item to the pool, so a
        /// reused item comes back without clones and with its layers at their captured positions.
        /// </summary>
        public void Recycle()
        {
            RecycleTileable();
        }
    }
}
