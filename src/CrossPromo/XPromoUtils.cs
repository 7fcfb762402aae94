using System;
using System.Security.Cryptography;
using System.Text;

namespace CrossPromo
{
    /// <summary>
    /// Helpers of the cross-promo code: file hashes, condition comparisons, zone sizes in percent
    /// and the default slot labels.
    /// </summary>
    public static class XPromoUtils
    {
        /// <summary>
        /// The MD5 of the UTF-8 text as lower-case hex; used as the cached image's file name.
        /// </summary>
        public static string Md5(string text)
        {
            using (MD5 md5 = MD5.Create())
            {
                byte[] hash = md5.ComputeHash(Encoding.UTF8.GetBytes(text));
                StringBuilder builder = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash)
                {
                    builder.Append(b.ToString("x2"));
                }
                return builder.ToString();
            }
        }

        /// <summary>
        /// Reads a dotted version such as "1.2" or "1.2.3"; a plain number is not a version.
        /// </summary>
        public static bool TryParseVersion(string text, out Version version)
        {
            version = null;
            if (string.IsNullOrEmpty(text) || text.IndexOf('.') < 0)
            {
                return false;
            }
            return Version.TryParse(text, out version);
        }

        /// <summary>
        /// Compares the device's value of a param with the condition's value. Two ints or two
        /// versions compare by value; anything else compares as text. "c" and "nc" test whether
        /// the device's value contains the condition's value.
        /// </summary>
        public static bool ComparaParam(object paramValue, ConditionParam.Operation op, object value)
        {
            if (paramValue == null || op == null || value == null)
            {
                return false;
            }

            if (op == ConditionParam.Operation.contains)
            {
                return paramValue.ToString().Contains(value.ToString());
            }
            if (op == ConditionParam.Operation.not_contains)
            {
                return !paramValue.ToString().Contains(value.ToString());
            }

            int comparison;
            if (paramValue.GetType() == value.GetType() && paramValue is IComparable)
            {
                comparison = ((IComparable)paramValue).CompareTo(value);
            }
            else
            {
                comparison = string.CompareOrdinal(paramValue.ToString(), value.ToString());
            }

            if (op == ConditionParam.Operation.eq)
                return comparison == 0;
            if (op == ConditionParam.Operation.neq)
                return comparison != 0;
            if (op == ConditionParam.Operation.gt)
                return comparison > 0;
            if (op == ConditionParam.Operation.lt)
                return comparison < 0;
            if (op == ConditionParam.Operation.gte)
                return comparison >= 0;
            if (op == ConditionParam.Operation.lte)
                return comparison <= 0;
            return false;
        }

        /// <summary>
        /// A zone's bounds and font size are percents of the banner's reference size.
        /// </summary>
        public static float ConvertPercentToValue(float percent, float referenceValue)
        {
            return percent * referenceValue / 100f;
        }

        public static string GetDefaultLabel(XPromoSlot slot)
        {
            return "xpromo__" + slot.typeString + "__" + slot.placementZoneString;
        }

        public static string GetDefaultLabel(RalraLio.Type type, RalraLio.PlacementZone placementZone)
        {
            return "xpromo__" + type + "__" + placementZone;
        }
    }
}
