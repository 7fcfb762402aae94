/*
 * Declares a module whose slug is this class's type name. Subclasses that don't override Slug
 * share the same slug.
 */
using UnityEngine;
using Jalbelio.Framework.Modules;

public class BaseTournamentManagerMHModule : MHModule
{
	public override string Slug
	{
		get
		{
			return typeof(BaseTournamentManagerMHModule).ToString();
		}
	}
}
