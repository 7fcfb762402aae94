/// <summary>
/// The languages the game has texts for; each name is the name of its table in
/// Resources/Languages.
/// </summary>
public enum LanguageCode
{
	EN,
	FR,
	DE,
	IT,
	ES,
	KO,
	JA,
	ZH_TW
}
