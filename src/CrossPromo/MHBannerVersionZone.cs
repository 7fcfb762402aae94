/*
 * Describes one region of a banner version: its kind, position, text and styling, link and store
 * targets, and normal and pressed images. MHBanner counts a zone as ready only when both
 * downloaded_normal and downloaded_pressed are true. Each ready zone adds one more chance for its
 * version to be picked at random.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;

namespace CrossPromo
{
    public class MHBannerVersionZone : BelriLin
    {
        /// <summary>
        /// Name strings are lowercase, and GetEnum lower-cases its input before comparing, so
        /// "BUTTON" and "button" are treated alike. GetEnum returns null when the scan finds no
        /// equal member.
        /// </summary>
        public sealed class Type : EnumBase<Type, int>
        {
            public static readonly Type NORMAL = new Type(1, "normal");
            public static readonly Type BUTTON = new Type(2, "button");
            public static readonly Type RIBBON = new Type(3, "ribbon");
            public static readonly Type NEW_PACKAGE = new Type(4, "new_package");
            public static readonly Type CLOSE_BUTTON = new Type(5, "close_button");

            Type(int Value, String Name) : base(Value, Name){}

            public static IEnumerable<Type> All { get { return EnumBase<Type, int>.All; } }
            public static explicit operator Type(string str) { return Parse(str); }

            public static Type GetEnum(string str)
            {
                foreach (Type l in All)
                {
                    if (l == (Type) str.ToLower())
                    {
                        return l;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Position and extent of the zone, all starting at 0.
        /// </summary>
        public class Bounds : BelriLin
        {
            public float top = 0;
            public float left = 0;
            public float width = 0;
            public float height = 0;

            public Bounds()
            {}
        }

        public string name;
        public string url;
        public string text;
        public string other_text;
        public MHBannerVersionZone.Type type;
        public string color;
        public float fontSize;
        public string image_normal = String.Empty;
        public string image_pressed = String.Empty;
        public MHBannerVersionZone.Bounds bounds = new MHBannerVersionZone.Bounds();
        public string ios_app_id;
        public string bundle_id;
        /// <summary>
        /// Both image flags must be true for the zone to count toward its version's readiness and
        /// selection weight.
        /// </summary>
        public bool downloaded_normal;
        public bool downloaded_pressed;
        public bool clickable;
        public bool closeModal;

        public MHBannerVersionZone()
        {}
    }
}
