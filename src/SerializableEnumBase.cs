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

	/// <summary>
	/// The value's name, kept in a serialized field so a deserialized copy can be matched back to
	/// the static value.
	/// </summary>
	[UnityEngine.SerializeField]
	private string serializedValue;

	public string SerializedValue
	{
		get { return serializedValue; }
	}

	protected SerializableEnumBase(T value, string name) : base(value, name)
	{
		serializedValue = name;
	}
}
