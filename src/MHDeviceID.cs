using System;
using UnityEngine;

/// <summary>
/// This device's id: a GUID made at the first start and kept in PlayerPrefs.
/// </summary>
public static class MHDeviceID
{
	private const string deviceIdKey = "mh_device_id";

	public static string deviceUniqueIdentifier
	{
		get
		{
			string id = PlayerPrefs.GetString(deviceIdKey, string.Empty);
			if (string.IsNullOrEmpty(id))
			{
				id = Guid.NewGuid().ToString();
				PlayerPrefs.SetString(deviceIdKey, id);
			}
			return id;
		}
	}
}
