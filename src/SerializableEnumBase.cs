using System;

/// <summary>
/// An EnumBase whose values can stand in serialized classes: it keeps the parameterless
/// constructor a serializer needs.
/// </summary>
[Serializable]
public class SerializableEnumBase<E, T> : EnumBase<E, T> where E : SerializableEnumBase<E, T>
{
	public SerializableEnumBase()
	{
	}

	protected SerializableEnumBase(T value, string name) : base(value, name)
	{
	}
}
