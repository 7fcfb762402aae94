/*
 * A card that carries a light type and a numeric value and is identified by its id. Only the id
 * and the base data are written to myData; type, value and the initialized flag are not. A
 * restored card therefore stays uninitialized until InitCard supplies them. Once ConsumeCard runs,
 * IsValid turns false. The static helpers turn type names and value strings back into data, and
 * they either throw or return false on unknown input.
 */
using System;
using Jalbelio.Base;
using Jalbelio.Tower.Basement;

namespace Jalbelio.BoardV2
{

    [Serializable]
    public class LightCard : Card
    {
        [NonSerialized]
        public LightType lightType;
        [NonSerialized]
        public int value;
        [NonSerialized]
        public bool initialized = false;

        [NonSerialized]
        public int id;

        static public readonly System.Array LightTypes = System.Enum.GetValues(typeof(LightType));

        public enum LightType { Battery, Lamp, Charger, Generator }

        // set to true if the card was used by the player... can't be used two times
        bool consumed = false;
        /// <summary>
        /// New cards start face down and uninitialized with value -1; InitCard sets the type and
        /// value later.
        /// </summary>
        public LightCard(SolitaireBoardModel board, int id) : base(board)
        {
            face = Face.Down;
            value = -1;
            this.id = id;
            cardType = Type.LightCard;
        }

        public void InitCard(LightType lightType, int value)
        {
            this.lightType = lightType;
            this.value = value;
            this.initialized = true;
        }

        /// <summary>
        /// Every field is copied, including consumed, so a clone of a used card is invalid as well.
        /// </summary>
        public override Card Clone()
        {
            LightCard c = new LightCard(myBoard, id);
            c.face = face;
            c.interactable = interactable;
            c.id = id;
            c.lightType = lightType;
            c.value = value;
            c.initialized = initialized;
            c.consumed = consumed;
            return c;
        }

        /// <summary>
        /// Two light cards match by id alone, with type and value ignored; a non-light card never
        /// matches.
        /// </summary>
        public override bool Matches(Card c)
        {
            if (c == null || c.AsLightCard == null)
                return false;

            return id == c.AsLightCard.id;
        }

        public override bool IsValid
        {
            get
            {
                return !consumed;
            }
        }

        /// <summary>
        /// Call this method if the card was used.
        /// It will let the Basement Power get the info
        /// </summary>
        public void ConsumeCard()
        {
            // The tutorial manager is told before the power manager. The card is marked consumed
            // only after both calls return.
            BasementTutorialManager.Instance.BeforeConsumeCard(this);
            BasementPowerManager.Instance.ConsumeLightCard(this);
            consumed = true;
        }

        public override string ToString()
        {
            return " LightCard: " + lightType.ToString() + " val: " + value.ToString() + " id: " + id.ToString() +
            (initialized ? " initialized " : " NOT initialized ") + (consumed ? " consumed" : " NOT consumed");
        }

        protected override void CustomRelease()
        {
        }

        protected override void PrepareForSerialization()
        {
            base.PrepareForSerialization();

            myData.Add("type", "light_card");
            myData.Add("id", id.ToString());
        }

        protected override void PrepareAfterSerialization()
        {
            base.PrepareAfterSerialization();
            // A missing or non-numeric id stops loading with an exception.
            if (!int.TryParse(myData["id"], out id))
                throw new UnityEngine.UnityException("Could not parse id " + myData["id"] + "!");


        }


        /// <summary>
        /// Names are compared case-sensitively with the enum names. When nothing matches, the out
        /// value is Battery and the result is false.
        /// </summary>
        public static bool TryParseLightType(string stringToParse, out LightType lightType)
        {
            foreach (LightType lt in LightTypes)
            {
                if (lt.ToString() == stringToParse)
                {
                    lightType = lt;
                    return true;
                }
            }
            lightType = LightType.Battery;
            return false;
        }

        public static LightType ParseLightType(string lightType)
        {
            foreach (LightType lt in LightTypes)
            {
                if (lt.ToString() == lightType)
                {
                    return lt;
                }
            }
            throw new UnityEngine.UnityException("Could not parse LightType " + lightType + "!");
        }

        /// <summary>
        /// Parses a decimal integer, so "3" gives 3; anything int.TryParse rejects throws.
        /// </summary>
        public static int ParseLightValue(string value)
        {
            int res;
            if (int.TryParse(value, out res))
            {
                return res;
            }
            throw new UnityEngine.UnityException("Could not parse value " + value + "!");
        }

    }
}
