/*
 * Pairs a stat label with a boxed value; whether the value is an int or a long decides how
 * MyStatsCell formats it.
 */
using Jalbelio.Base;

namespace Jalbelio.MyStats
{
    public class MyStatsDataObject : BelriLin
    {
        public string label;
        public object value;

        public MyStatsDataObject(string label, object value)
        {
            this.label = label;
            this.value = value;
        }

        public override string ToString()
        {
            return "MyStatsDataObject: " + label + " = " + value;
        }
    }
}
