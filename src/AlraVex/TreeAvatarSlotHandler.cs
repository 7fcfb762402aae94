using UnityEngine;

namespace AlraVex
{
    /// <summary>
    /// Marks an avatar slot of the tournament tree ("roundR_playerP_tree_slot"); the tree screen
    /// checks every slot for it while it builds the brackets.
    /// </summary>
    public class TreeAvatarSlotHandler : MonoBehaviour
    {
    }
}
