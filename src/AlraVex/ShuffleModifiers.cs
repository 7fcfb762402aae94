/*
 * Names six shuffle modifiers, from AIHelper at 0 to FoundationUndoEnabled at 5.
 */
namespace AlraVex
{
    public enum ShuffleModifiers
    {
        AIHelper,
        Puzzle_v1,
        Basement,
        CantMoveCardsFromFoundation,
        Magnet,
        FoundationUndoEnabled
    }
}
