/*
 * Fills in a light card's face: a localized type name, a value text and images chosen by light
 * type. InitAtStart links the face to its LightCardView, scales and hides it and starts attaching
 * the generator maker. UpdateCardFace then reads the view's card, skips it if uninitialized, and
 * sets the text and images. The object chosen for animation is kept, so ResetCardFace can hide it
 * and GetLightObjectToAnimate can hand out a copy.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Tower.Basement;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.BoardV2
{
    [Serializable]
    public class LightCardViewAttributes : LanmeLia
    {
        public Text lightTypeName;
        public Text simpleLightValue;
        public Image cardFaceRegular;
        public Image cardFaceSpecial;

        [Serializable]
        public class LightCardViewBaseTypes
        {
            public LightCard.LightType lightType;
            public Image image;
        }

        /// <summary>
        /// Counts the LightType names, four here, to size the image table. Entries are looked up by
        /// (int)lightType, so they must follow the enum order Battery, Lamp, Charger, Generator.
        /// </summary>
        static readonly int numLightBaseTypes = Enum.GetNames(typeof(LightCard.LightType)).Length;
        public LightCardViewBaseTypes[] lightCardImagesForRegular = new LightCardViewBaseTypes[numLightBaseTypes];

        Vector3 defaultCardScale = new Vector3(0.24f, 0.24f, 0.24f);

        /// <summary>
        /// This symbol is appended after the value in the battery, lamp and charger texts.
        /// </summary>
        private const char powerSymbol = '⅔';

        private GameObject lightObjectToAnimate;
        private LightCardView cardView;
        private BasementInventoryGeneratorMaker generatorMaker = null;
        public void InitAtStart(LightCardView cardView)
        {
            this.cardView = cardView;

            transform.localScale = defaultCardScale;
            gameObject.SetActive(false);

            AttachGenerator();
        }

        public void UpdateCardFace()
        {
            SetText();
            SetImages();
        }

        public void ResetCardFace()
        {
            lightTypeName.text = string.Empty;
            simpleLightValue.text = string.Empty;

            if (lightObjectToAnimate != null)
            {
                lightObjectToAnimate.SetActive(false);
            }
        }

        private Image GetImageFor(LightCard.LightType lightType)
        {
            return lightCardImagesForRegular[(int)lightType].image;
        }

        /// <summary>
        /// Builds the value line for each type. A battery or charger with value 5 shows "+5"
        /// followed by the symbol. A lamp with value 3 shows "3", the symbol and the localized MAX.
        /// A generator with value 2 shows "2/", then max_generator_parts from the BasementMHModule
        /// and the localized parts word.
        /// </summary>
        private void SetText()
        {
            Card card = cardView.myCard;

            if (card == null || !card.AsLightCard.initialized)
                return;

            switch (card.AsLightCard.lightType)
            {
                case LightCard.LightType.Battery:
                    lightTypeName.text = Language.Get("BATTERY");
                    simpleLightValue.text = "+" + card.AsLightCard.value + powerSymbol;
                    break;
                case LightCard.LightType.Lamp:
                    lightTypeName.text = Language.Get("LAMP");
                    simpleLightValue.text = card.AsLightCard.value.ToString() + powerSymbol + " " + Language.Get("MAX");
                    break;
                case LightCard.LightType.Charger:
                    lightTypeName.text = Language.Get("CHARGER");
                    simpleLightValue.text = "+" + card.AsLightCard.value + powerSymbol;
                    break;
                case LightCard.LightType.Generator:
                    lightTypeName.text = BasementLocalizations.GetGeneratorName();
                    simpleLightValue.text = card.AsLightCard.value
                    + "/"
                    + GetMHModule<BasementMHModule>().max_generator_parts.AsInt
                    + " "
                    + Language.Get("BASEMENT_PARTS");
                    break;

                default:
                    Debug.LogError("LightCard.LightType unknown: " + card.AsLightCard.lightType);
                    break;
            }
        }

        /// <summary>
        /// Batteries use the regular face and the other types use the special face. Generators get
        /// a newly made generator object for their part count, while the other types reuse their
        /// image from lightCardImagesForRegular.
        /// </summary>
        private void SetImages()
        {
            Card card = cardView.myCard;

            // somehow this card is not initialized, lightcard info will be shown only when found in the wall!
            if (!card.AsLightCard.initialized)
                return;

            switch (card.AsLightCard.lightType)
            {
                case LightCard.LightType.Battery:
                    SetCardFace(false);
                    lightObjectToAnimate = GetImageFor(LightCard.LightType.Battery).gameObject;
                    break;
                case LightCard.LightType.Lamp:
                    SetCardFace(true);
                    lightObjectToAnimate = GetImageFor(LightCard.LightType.Lamp).gameObject;
                    break;
                case LightCard.LightType.Charger:
                    SetCardFace(true);
                    lightObjectToAnimate = GetImageFor(LightCard.LightType.Charger).gameObject;
                    break;
                case LightCard.LightType.Generator:
                    SetCardFace(true);
                    lightObjectToAnimate = GetGenerator(card.AsLightCard.value);
                    break;
                default:
                    Debug.LogError("LightCard.LightType unknown: " + card.AsLightCard.lightType);
                    break;
            }

            if (lightObjectToAnimate != null)
            {
                lightObjectToAnimate.SetActive(true);
            }
        }

        private void SetCardFace(bool specialCard)
        {
            cardFaceRegular.gameObject.SetActive(!specialCard);
            cardFaceSpecial.gameObject.SetActive(specialCard);
        }


        /// <summary>
        /// The maker arrives through a callback, so generatorMaker stays null until the prefab
        /// helper calls back.
        /// </summary>
        private void AttachGenerator()
        {
            // we attach the generator maker only when we need it (optimization)
            if (generatorMaker == null)
            {
                BasementPrefabHelper.AttachGeneratorPrefab
                (
                    "basement_generator_maker",
                    (BasementInventoryGeneratorMaker gm) =>
                    {
                        generatorMaker = gm;
                    },
                    gameObject,
                    false
                );
            }
        }


        /// <summary>
        /// The card's value is passed to MakeGenerator as the generator part number.
        /// </summary>
        private GameObject GetGenerator(int generatorPartNumber)
        {
            if (generatorMaker == null)
            {
                AttachGenerator();
            }

            GameObject go = generatorMaker.MakeGenerator(generatorPartNumber, true, false);
            return go;
        }


        /// <summary>
        /// Returns a new copy of the animated object at its world position and rotation, under the
        /// same parent and with unit local scale; the caller owns the copy. It logs an error and
        /// returns null when the view has no initialized light card.
        /// </summary>
        public GameObject GetLightObjectToAnimate()
        {
            if (cardView == null
            || cardView.myCard == null
            || cardView.myCard.AsLightCard == null
            || cardView.myCard.AsLightCard.initialized == false)
            {
                Debug.LogError("Card object not initalized in card view!");
                return null;
            }


            var go = Instantiate(lightObjectToAnimate, lightObjectToAnimate.transform.position, lightObjectToAnimate.transform.rotation);
            go.transform.SetParent(lightObjectToAnimate.transform.parent);
            go.transform.localScale = Vector3.one;

            return go;
        }
    }
}
