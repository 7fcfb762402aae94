/*
 * Represents a screen as a game event whose identity is its runtime type name: Equals, == and
 * GetHashCode all compare the cached ToString result. Two instances of the same subclass are
 * therefore equal whatever their fields hold.
 */
using static Jalbelio.Navigation.Manager;
using Jalbelio.Events;
using System;

public class MHScreen : GameEvent
{

	public ScreenType screenType;
	public object args;
	public bool IsMetaScreen;
	public bool markedForClosing;

	//constructor
	public MHScreen(bool metaScreen)
	{
		IsMetaScreen = metaScreen;
		screenType = ScreenType.Screen;
	}

	//constructor
	public MHScreen(bool metaScreen, ScreenType _screenType)
	{
		IsMetaScreen = metaScreen;
		screenType = _screenType;
	}

	/// <summary>
	/// Stays null until the first ToString call fills it.
	/// </summary>
	private string name;
	public override string ToString()
	{
		if (name == null)
		{
			name = GetType().Name;
		}

		return name;
	}

	public override bool Equals(Object obj)
	{
		if (obj == null) return false;
		MHScreen p = obj as MHScreen;
		if ((System.Object)p == null) return false;
		// Only type names are compared, so screenType, args and the flags are ignored.
		return ToString() == p.ToString();
	}

	public static implicit operator string(MHScreen value)
	{
		return value.ToString();
	}

	public static bool operator ==(MHScreen lft, MHScreen rgt)
	{
		// This also makes two null operands equal.
		if (System.Object.ReferenceEquals(lft, rgt))
		{
			return true;
		}

		// If one is null, but not both, return false.
		if (((object)lft == null) || ((object)rgt == null))
		{
			return false;
		}

		return lft.ToString().Equals(rgt.ToString());
	}

	public static bool operator !=(MHScreen lft, MHScreen rgt)
	{
		return !(lft == rgt);
	}

	public override int GetHashCode()
	{
		return ToString().GetHashCode();
	}
}
