/*
 * Holds one shuffle: an integer id, a shuffle type and an optional scenario, plus static helpers
 * that parse type names and classify types as crowd-sourced.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;

public class ShuffleModel : BelriLin {
	private int value;
	private ShuffleType type;
	// defines the scenario that was used to generate the shuffle if any (if a model was used for testing)
	private string scenario;

	public enum ShuffleType {
		FourK,
		EasyNo4K,
		HardNo4K,
		Solvable_Easy,
        Solvable_Medium,
        Solvable_Hard,
        Solvable_Very_Hard
	}

	/// <summary>
	/// With no arguments the model is id 1 of type FourK; is4K false gives EasyNo4K.
	/// </summary>
	public ShuffleModel (int value = 1, bool is4K = true) {
		this.value = value;
		this.type = is4K ? ShuffleType.FourK : ShuffleType.EasyNo4K;
	}

	public ShuffleModel (int value, ShuffleType type) {
		this.value = value;
		this.type = type;
	}

	/// <summary>
	/// The type stays at its default enum value, FourK, the first member.
	/// </summary>
	public ShuffleModel (int value, string scenario) {
		this.value = value;
		this.scenario = scenario;
	}

	public ShuffleModel (int value, ShuffleType type, string scenario) {
		this.value = value;
		this.type = type;
		this.scenario = scenario;
	}

	/// <summary>
	/// Matching is exact and case-sensitive against the enum names: "HardNo4K" parses, while
	/// "hardno4k" throws a UnityException.
	/// </summary>
	public static ShuffleType GetShuffleTypeFromString (string shuffleType) {
		if (shuffleType == ShuffleType.FourK.ToString()) {
			return ShuffleType.FourK;
		}

		if (shuffleType == ShuffleType.EasyNo4K.ToString()) {
			return ShuffleType.EasyNo4K;
		}

		if (shuffleType == ShuffleType.HardNo4K.ToString()) {
			return ShuffleType.HardNo4K;
		}

		if (shuffleType == ShuffleType.Solvable_Easy.ToString()) {
			return ShuffleType.Solvable_Easy;
		}

		if (shuffleType == ShuffleType.Solvable_Medium.ToString()) {
			return ShuffleType.Solvable_Medium;
		}

		if (shuffleType == ShuffleType.Solvable_Hard.ToString()) {
			return ShuffleType.Solvable_Hard;
		}

		if (shuffleType == ShuffleType.Solvable_Very_Hard.ToString())
		{
			return ShuffleType.Solvable_Very_Hard;
		}

		throw new UnityException ("Shuffle type unknown: " + shuffleType);
	}

	public int GetValue () {
		return value;
	}

	public ShuffleType GetShuffleType () {
		return type;
	}

	public string GetScenario()
	{
		return scenario;
	}

	public bool Is4K () {
		return type == ShuffleType.FourK;
	}

	/// <summary>
	/// Only the first non-empty scenario is kept; later calls are ignored once one is set.
	/// </summary>
	public void UpdateScenario(string newScenario)
	{
		if (string.IsNullOrEmpty(scenario))
		{
			scenario = newScenario;
		} 
	}

	#region IModel implementation
	public override string ToString () {
		// A FourK model with id 42 prints "[ShuffleModel] FourK 42 " with a trailing space.
		return string.Format ("[ShuffleModel] {0} {1} ", type.ToString (), value.ToString ());
	}
	#endregion

	#region Useful static accessors
	/// <summary>
	/// The Solvable types count as crowd-sourced, the three base types do not, and any other value,
	/// such as an out-of-range cast, throws.
	/// </summary>
	public static bool IsCrowdSourced(ShuffleType shuffleType)
	{
		switch (shuffleType)
		{
			case ShuffleType.FourK:
			case ShuffleType.EasyNo4K:
			case ShuffleType.HardNo4K:
				return false;
			case ShuffleType.Solvable_Easy:
			case ShuffleType.Solvable_Medium:
			case ShuffleType.Solvable_Hard:
            case ShuffleType.Solvable_Very_Hard:
                return true;
			default:
				throw new UnityException (shuffleType + " not implemented in IsCrowdSourced!");
		}
	}
	#endregion
}
