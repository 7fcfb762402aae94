/*
 * A single comparison leaf in a Condition tree. It reads the current value of a named parameter
 * from ValidatorData and compares it with a configured string using one of eight operators. Both
 * sides are converted to int, and then to Version, wherever possible, before
 * XPromoUtils.ComparaParam decides the result.
 */
using System;
using System.Collections.Generic;

namespace CrossPromo
{
    public class ConditionParam : IConditionValidator
    {
        /// <summary>
        /// Operator names are symbols, and GetEnum does no case change, so callers must supply
        /// strings such as "=", "&lt;&gt;", "&gt;=", "c" or "nc" exactly.
        /// </summary>
        public sealed class Operation : EnumBase<Operation, int>
        {
            public static readonly Operation eq = new Operation(1, "=");
            public static readonly Operation neq = new Operation(2, "<>");
            public static readonly Operation gt = new Operation(3, ">");
            public static readonly Operation lt = new Operation(4, "<");
            public static readonly Operation gte = new Operation(5, ">=");
            public static readonly Operation lte = new Operation(6, "<=");
            public static readonly Operation contains = new Operation(7, "c");
            public static readonly Operation not_contains = new Operation(8, "nc");
            Operation(int Value, String Name) : base(Value, Name) { }

            public static IEnumerable<Operation> All { get { return EnumBase<Operation, int>.All; } }
            public static explicit operator Operation(string str) { return Parse(str); }


            public static Operation GetEnum(string str)
            {
                foreach (Operation l in All)
                {
                    if (l == (Operation) str)
                    {
                        return l;
                    }
                }
                return null;
            }
        }

        public RalraLio.Param name;
        public Operation op;
        public string value;

        public ConditionParam()
        {}

        public bool IsValid()
        {
            // A missing name or a missing runtime value makes the condition fail instead of throw.
            if (name == null){
                return false;
            }
            object paramValue = ValidatorData.GetInstance().Get(name);
            if(paramValue == null){
                return false;
            }
            // This local copy shadows the field, so the conversions below never change the
            // configured string.
            object value = this.value;
            int result;
            // Example: a value of "10" and a runtime value of 7 both become ints, so ComparaParam
            // compares 7 with 10 as numbers rather than as text.
            if(int.TryParse (value.ToString (), out result)){
                value = result;
            }
            
            if(int.TryParse (paramValue.ToString (), out result)){
                paramValue = result;
            }

            // Version parsing runs on the text of the already converted values. A string such as
            // "1.2" that failed the int parse can still become a Version if XPromoUtils accepts
            // it.
            Version version;
            if(XPromoUtils.TryParseVersion (value.ToString (), out version)){
                value = version;
            }
            if(XPromoUtils.TryParseVersion (paramValue.ToString (), out version)){
                paramValue = version;
            }
            return XPromoUtils.ComparaParam (paramValue, op, value);
        }

        /// <summary>
        /// This text appears in Condition's AND failure log; a null name or operation prints as
        /// "null".
        /// </summary>
        public override string ToString()
        {
            return string.Format("[ConditionParam] param_name:\"{0}\" op:\"{1}\" value:\"{2}\"", 
                name != null ? name.ToString() : "null", 
                op != null ? op.ToString() : "null",
                value);
        }
    }
}
