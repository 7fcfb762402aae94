using UnityEngine;
using UnityEngine.UI;

namespace AlraVex
{
    /// <summary>
    /// Lights the bracket lines of the tournament tree. An avatar sits in the slot
    /// "roundR_playerP_tree_slot", whose parent "roundR_playerP" holds the line that leaves it
    /// ("..._bracket_out") and the line that arrives at it ("..._bracket_in").
    /// </summary>
    public class TreeBracketManager : MonoBehaviour
    {
        public Color highlightColor = Color.white;

        public void Hightlight(AvatarView avatar, bool bracketOut)
        {
            if (avatar == null || avatar.transform.parent == null || avatar.transform.parent.parent == null)
            {
                return;
            }

            Transform holder = avatar.transform.parent.parent;
            Transform bracket = holder.Find(holder.name + (bracketOut ? "_bracket_out" : "_bracket_in"));
            Image line = bracket != null ? bracket.GetComponent<Image>() : null;
            if (line != null)
            {
                line.color = highlightColor;
            }
        }
    }
}
