using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

using Jalbelio.Events;

/// <summary>
/// Player name view sets the name of the player
/// </summary>
public class PlayerNameView : LanmeLia, IPoolRelease
{
	/// <summary>
	/// May be left empty in the inspector; SetPlayerName checks it for null.
	/// </summary>
	[SerializeField]
	private Text playerName;

	private AlraVex.Player playerModel;

	//================================================================
	// Public API
	//================================================================

	public void AttachModel(AlraVex.Player player)
	{
		this.playerModel = player;

		// The current name is shown at once because the listener below only reacts to later
		// changes.
		SetPlayerName(player.GetFirstName());

		// Attaching a second model without releasing first leaves this view listening on the
		// previous player's bus.
		AttachListeners();
	}

	//================================================================
	// Listeners
	//================================================================

	/// <summary>
	/// Attaches the listeners to the player model
	/// </summary>
	private void AttachListeners()
	{
		if (playerModel != null)
		{
			// All string updates arrive here; the handler filters by the "name" event.
			playerModel.myBus.AddListener<PrivateChannel.PropertyUpdate<string>>(this, AtPlayerPropertyStringChanged);
		}
	}

	/// <summary>
	/// Removes the listeners on the player model
	/// </summary>
	private void DetachListeners()
	{
		if (playerModel != null)
		{
			// Removes every listener this view added on that bus.
			playerModel.myBus.RemoveAllListeners(this);
		}
	}

	void OnDestroy()
	{
		DetachListeners();
	}

	//================================================================
	// Events
	//================================================================

	/// <summary>
	/// At player property changed
	/// </summary>
	/// <param name="e">E.</param>
	private void AtPlayerPropertyStringChanged(PrivateChannel.PropertyUpdate<string> e)
	{
		if (e.name == "name")
		{
			SetPlayerName(e.newValue);
		}
	}

	//================================================================
	// Utils
	//================================================================

	/// <summary>
	/// Sets the name of the player
	/// </summary>
	/// <param name="name">Name.</param>
	void SetPlayerName(string name)
	{
		if (playerName != null)
		{
			playerName.text = name;
		}
	}

	#region IPoolRelease implementation

	/// <summary>
	/// Called when the view goes back to the pool: it stops listening and clears the model so a
	/// reused view shows no old name.
	/// </summary>
	public void ReleaseObject()
	{
		DetachListeners();
		playerModel = null;
		// SetPlayerName checks playerName for null.
		SetPlayerName(string.Empty);
	}

	#endregion
}
