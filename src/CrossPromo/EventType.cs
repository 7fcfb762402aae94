/*
 * Defines the cross-promotion event kinds (click, view, close, fail, install) as a typed
 * enumeration with integer values and lowercase names. GetEnum lowercases the input, converts it
 * through Parse and returns the matching member, or null when none matches.
 */
using System;
using System.Collections.Generic;

namespace CrossPromo
{
    public sealed class EventType : EnumBase<EventType, int>
    {
        public static readonly EventType CLICK = new EventType(1, "click");
        public static readonly EventType VIEW = new EventType(2, "view");
        public static readonly EventType CLOSE = new EventType(3, "close");
        public static readonly EventType FAIL = new EventType(4, "fail");
        public static readonly EventType INSTALL = new EventType(5, "install");
        
        public static new IEnumerable<EventType> All { get { return EnumBase<EventType, int>.All; } }
        public EventType() { }
        private EventType(int Value, String Name) : base(Value, Name) { }
        public static explicit operator EventType(string str) { return Parse(str); }
        public static EventType GetEnum(string str)
        {
            foreach (EventType eventType in All)
            {
                // Lowercasing first lets "Click" and "CLICK" match the lowercase names.
                if (eventType == (EventType) str.ToLower())
                    return eventType;
            }

            return null;
        }
    }
}
