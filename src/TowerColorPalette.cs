/*
 * A named, weighted set of six tower colours. GetByPalette maps a ColorPallete value to one of
 * them for brushes to apply, IsValidForTowerType tells which tower types may use it, and the
 * IWeight methods expose its weight and split-test name.
 */
using UnityEngine;
using Jalbelio.Tower;

[System.Serializable]
public class TowerColorPalette : ConfigBase, IWeight
{

	[SerializeField]
	protected string slug = "unnamed_palette";
	[SerializeField]
	protected int weight = 100;
	[SerializeField]
	protected Color stair = Color.white;
	[SerializeField]
	protected Color backLight = Color.white;
	[SerializeField]
	protected Color backDark = Color.white;
	[SerializeField]
	protected Color backBottom = Color.white;
	[SerializeField]
	protected Color c1 = Color.white;
	[SerializeField]
	protected Color c2 = Color.white;




	public TowerType[] validTowerTypes = new TowerType[]{TowerType.Default, TowerType.Basement, TowerType.TrickOrTreat};
	/// <summary>
	/// Every setter except Weight calls the inherited RejectChange before assigning; Slug also
	/// trims, so " shop " is stored as "shop".
	/// </summary>
	public string Slug { get { return slug; } set { RejectChange(); slug = value.Trim();} }
	public int Weight { get { return weight; } set { weight = value; } }
	public Color Stair { get { return stair; } set { RejectChange(); stair = value;} }
	public Color BackLight { get { return backLight; } set { RejectChange(); backLight = value;} }
	public Color BackDark { get { return backDark; } set { RejectChange(); backDark = value;} }
	public Color BackBottom { get { return backBottom; } set { RejectChange(); backBottom = value;} }
	public Color C1 { get { return c1; } set { RejectChange(); c1 = value;} }
	public Color C2 { get { return c2; } set { RejectChange(); c2 = value;} }

	public Color GetByPalette(ColorPallete type)
	{
		Color rez = Color.white;
		switch (type)
		{
		case ColorPallete.Stair:
			rez = Stair;
			break;
		case ColorPallete.BackBottom:
			rez = BackBottom;
			break;
		case ColorPallete.BackDark:
			rez = BackDark;
			break;
		case ColorPallete.BackLight:
			rez = BackLight;
			break;
		case ColorPallete.C1:
			rez = C1;
			break;
		case ColorPallete.C2:
			rez = C2;
			break;
		// Unhandled values log an error and return white.
		default:
			Debug.LogError("Color "+type+" not implemented in TowerColorPallette");
			break;
		}
		return rez;
	}

	public int GetWeight(){
		return Weight;
	}
	public void SetWeight(int newValue){
		Weight = newValue;
	}

	/// <summary>
	/// With the default slug this gives "tower_unnamed_palette".
	/// </summary>
	public string GetSplitTestResourceNameWeight(){
		return "tower_"+Slug.ToLower().Trim();
	}

	public bool IsValidForTowerType(TowerType towerType){
		// Linear scan; with the default array, Default, Basement and TrickOrTreat all pass.
		for (int i = 0; i < validTowerTypes.Length; i++) {
			if (validTowerTypes [i] == towerType) {
				return true;
			}
		}
		return false;
	}
}
