/*
 * Lists which zone text a click was made on: none for a background click, first_text for
 * zone.text, second_text for the other text. AttachClicks picks the value, and GetEnum maps a name
 * back after lowercasing it, returning null without a match.
 */
using System;
using System.Collections.Generic;

namespace CrossPromo
{
    public sealed class ZoneTextPressed : EnumBase<ZoneTextPressed, int>
    {
        public static readonly ZoneTextPressed NONE = new ZoneTextPressed(1, "none");
        public static readonly ZoneTextPressed FIRST_TEXT = new ZoneTextPressed(2, "first_text");
        public static readonly ZoneTextPressed SECOND_TEXT = new ZoneTextPressed(3, "second_text");
        
        public static new IEnumerable<ZoneTextPressed> All { get { return EnumBase<ZoneTextPressed, int>.All; } }
        public ZoneTextPressed() { }
        private ZoneTextPressed(int Value, String Name) : base(Value, Name) { }
        public static explicit operator ZoneTextPressed(string str) { return Parse(str); }
        public static ZoneTextPressed GetEnum(string str)
        {
            foreach (ZoneTextPressed type in All)
            {
                if (type == (ZoneTextPressed) str.ToLower())
                    return type;
            }

            return null;
        }
    }
}
