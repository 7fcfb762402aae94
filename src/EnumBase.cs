using System.Collections.Generic;
using System.Linq;

/**
 * Example use:
 * 
 * public class Color : EnumBase<Color, int> {
 *   public static readonly Color RED = new Color(0, "Red");
 *   public static readonly Color GREEN = new Color(1, "Green");
 *   public static readonly Color BLUE = new Color(2, "Blue");
 * }
 *
**/
public class EnumBase<E, T> where E : EnumBase<E, T> {
    public T Value { get; private set; }
    public string Name { get; private set; }

    public EnumBase() {
    }

    /// <summary>
    /// Registers the instance by Name. Dictionary.Add throws if two values of the same E share a
    /// name.
    /// </summary>
    protected EnumBase(T EnumValue, string Name) {
        Value = EnumValue;
        this.Name = Name;
        mapping.Add(Name, this);
    }

    /// <summary>
    /// Static per closed generic type, so each E keeps its own name table.
    /// </summary>
    static readonly Dictionary<string, EnumBase<E, T>> mapping;

    static EnumBase() {
        mapping = new Dictionary<string, EnumBase<E, T>>();
        // The values register themselves as E's static fields are made: a lookup before any of
        // them was touched must find them too.
        System.Runtime.CompilerServices.RuntimeHelpers.RunClassConstructor(typeof(E).TypeHandle);
    }

    public override string ToString() {
        return Name;
    }

    /// <summary>
    /// Lookup is case-sensitive; an unknown name returns null.
    /// </summary>
    protected static E Parse(string name) {
        EnumBase<E, T> value;
        if (mapping.TryGetValue(name, out value))
            return (E)value;
        return null;
    }

    protected static IEnumerable<E> All {
        get { return mapping.Values.Cast<E>(); }
    }
}
