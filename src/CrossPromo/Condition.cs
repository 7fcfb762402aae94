/*
 * Evaluates a tree of targeting rules. An OPERATOR node combines nested conditions and a PARAM
 * node combines ConditionParam leaves, both using the node's single AND/OR operation. Banners call
 * IsValid before they show, so every failure here results in false: exceptions, null items, an
 * empty list or an unset operation.
 */
using System;
using System.Collections.Generic;

namespace CrossPromo
{
    public class Condition : IConditionValidator
    {
        /// <summary>
        /// Two-member enum. GetEnum upper-cases its input, so "and" and "And" resolve to AND, and
        /// it returns null if the scan finds no equal member.
        /// </summary>
        public sealed class Operation : EnumBase<Operation, int>
        {
            public static readonly Operation AND = new Operation(1, "AND");
            public static readonly Operation OR = new Operation(2, "OR");
            Operation(int Value, String Name) : base(Value, Name) { }

            public static IEnumerable<Operation> All { get { return EnumBase<Operation, int>.All; } }
            public static explicit operator Operation(string str) { return Parse(str); }


            public static Operation GetEnum(string str)
            {
                foreach (Operation l in All)
                {
                    if (l == (Operation) str.ToUpper())
                    {
                        return l;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// When left unset this is OPERATOR, the enum's first member.
        /// </summary>
        public Type type;
        public Operation op;
        public List<IConditionValidator> conditionParams = new List<IConditionValidator>();
        public List<IConditionValidator> conditions = new List<IConditionValidator>();

        public Condition()
        {}

        // evaluates if condition is valid
        public bool IsValid()
        {
            if (type == Condition.Type.OPERATOR)
            {
                return IsValid(conditions);
            }
            else if (type == Condition.Type.PARAM)
            {
                return IsValid(conditionParams);
            }
            return false;
        }

        // evaluates a list of conditions
        private bool IsValid(List<IConditionValidator> itemList)
        {
            try
            {
                // Counts the items that passed under AND; reaching the list's count means every
                // item passed. Example: AND over [true, true] returns true at the second item,
                // while AND over [true, false] logs and returns false at the second.
                int trueCounter = 0;
                foreach (IConditionValidator item in itemList)
                {
                    // A null entry fails the whole list, even under OR, when it comes before any
                    // true item.
                    if (item == null){
                        return false;
                    }
                    bool result = item.IsValid();
                    if (op == Condition.Operation.OR)
                    {
                        if (result)
                        {
                            return true;
                        }
                    }
                    else if (op == Condition.Operation.AND)
                    {
                        if (!result)
                        {
                            Logger.Info("Condition failed at " + item.ToString());
                            return false;
                        }
                        trueCounter++;
                        if (trueCounter == itemList.Count)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception e){
                UnityEngine.Debug.LogError("MHXP Error: " + e.Message);
            }
            // Reached for an empty list, an OR list with no true item, a null or unrecognized
            // operation, or a caught exception.
            return false;
        }

        public enum Type
        {
            OPERATOR,
            PARAM
        }
    }
}
