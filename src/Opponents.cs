/*
 * Row type for the Opponents SQLite table, keyed by an auto-incremented Id, with avatar and bundle
 * flags stored as 0 or 1 ints.
 */
using UnityEngine;
using SQLite4Unity3d;
using Jalbelio.Base;
using System.Text.RegularExpressions;

public class Opponents : BelriLin
{
	string name;
	
	public Opponents() {}
	
	[PrimaryKey, AutoIncrement]
	public int Id { get; set; }
	public string Name {
		get {
			return name;
		}
		set {
			// Every assignment runs Regex.Unescape, so escape sequences such as \t in the text
			// become real characters.
			name = Regex.Unescape(value);
		}
	}
	public string FacebookId { get; set; }
	public int Country { get; set; }
	public int HasAvatar { get; set; }
	public int UseCount { get; set; }
	public int Bundle { get; set; }
	public int Gender { get; set; }
	
	public override string ToString()
	{
		return string.Format("[Opponents: Id={0}, Name={1}, FacebookId={2}, Country={3}, HasAvatar={4}, UseCount={5}, Bundle={6}, Gender={7}]",
		                     Id, Name, FacebookId, Country, HasAvatar, UseCount, Bundle, Gender);
	}
}
