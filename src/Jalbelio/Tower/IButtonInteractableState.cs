namespace Jalbelio.Tower
{
	/// <summary>
	/// A button part told when its Button becomes interactable or not.
	/// </summary>
	public interface IButtonInteractableState
	{
		void InteractableStateChanged(bool enabled);
	}
}
