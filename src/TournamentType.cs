/// <summary>
/// The kind of tournament a model runs.
/// </summary>
public enum TournamentType
{
	Normal,
	Practice,
	OfflineMultiplayer,
	Tower,
	Basement,
	local,
	BRONZE_PED
}
