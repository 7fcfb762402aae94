using UnityEngine;
using Jalbelio.Events;

namespace UndoPowerUp
{
    /// <summary>
    /// An undo control of the legacy board: it sends UndoActionEvent on the board bus it is
    /// attached to, and can be locked from outside (tutorials).
    /// </summary>
    public interface IUndoButton
    {
        void AttachToBoardBus(IEventBus bus);

        GameObject GetGameObject();

        void SetInteractable(bool isInteractable);
    }
}
