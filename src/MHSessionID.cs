using System;
using UnityEngine;

/// <summary>
/// The user's id on this install: made at the first start and kept in PlayerPrefs, so the
/// per-user keys and the server requests carry the same id on every start.
/// </summary>
public class MHSessionID
{
	private const string idKey = "mh_session_id";
	private const string createdKey = "mh_session_created";

	public static string Get()
	{
		string id = PlayerPrefs.GetString(idKey, string.Empty);
		if (string.IsNullOrEmpty(id))
		{
			id = Guid.NewGuid().ToString("N");
			PlayerPrefs.SetString(idKey, id);
			PlayerPrefs.SetInt(createdKey, DateTimeUtil.GetUnixTimestamp());
		}
		return id;
	}

	/// <summary>
	/// Whole days since the id was made.
	/// </summary>
	public static int GetUserLifetime()
	{
		Get();
		return DateTimeUtil.ConvertSecondsToDays(DateTimeUtil.GetUnixTimestamp() - PlayerPrefs.GetInt(createdKey, DateTimeUtil.GetUnixTimestamp()));
	}
}
