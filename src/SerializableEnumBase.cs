using System;

/// <summary>
/// An EnumBase whose values can stand in serialized classes: a serialized copy keeps the name in
/// SerializedValue, by which the owner finds the value again.
/// </summary>
[Serializable]
public class SerializableEnumBase<E, T> : EnumBase<E, T> where E : SerializableEnumBase<E, T>
{
	public string SerializedValue;

	public SerializableEnumBase()
	{
	}

	protected SerializableEnumBase(T value, string name) : base(value, name)
	{
		SerializedValue = name;
	}
}
