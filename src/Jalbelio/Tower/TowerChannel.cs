/*
 * Declares the tower's event types for the EventBus. Each nested class derives from TowerChannel,
 * so every event carries channelName and listeners subscribe by the nested type. Events that carry
 * data expose it as public fields, set by a constructor where there is one; the empty classes are
 * plain signals.
 */
using Jalbelio.Events;

namespace Jalbelio.Tower
{
    public class TowerChannel : GameEvent       // if you have more game objects on one scene, next should be your tower id, or unique identifier (not name, tags)
    {
        public string channelName = "TowerChannel";

        public class StartElevatorUp : TowerChannel
        {
            public bool isDebug;           // don't register this run on any meta graph, can be infinite debug/cheat run
        }

        public class ElevatorUpFinished : TowerChannel
        {
            public bool isDebug;
        }

        public class TowerCourtainEndGameAnimationFinished : TowerChannel
        {
            /// <summary>
            /// The game result and the isHOFReset flag are handed on to listeners unchanged.
            /// </summary>
            public IEndGameResult gameResult;
            public bool isHOFReset;

            public TowerCourtainEndGameAnimationFinished(IEndGameResult gameResult, bool isHOFReset)
            {
                this.gameResult = gameResult;
                this.isHOFReset = isHOFReset;
            }
        }

        public class FurnitureTapped : TowerChannel
        {
        }

        public class BackgroundTapped : TowerChannel
        {
        }

        public class StartUnboxingAnimation : TowerChannel
        {
        }

        /// <summary>
        /// Backgrounds react to this: at the top screen position it scrolls the default background,
        /// and it starts the basement's downward scroll.
        /// </summary>
        public class BuildLastFloor : TowerChannel
        {
            public bool isDebug;         
        }

        public class TowerFloorUpAnimationStart : TowerChannel
        {
        }

        public class TowerFloorUpAnimationFinished : TowerChannel
        {
        }

        public class FloorNumberChangedAfterHOFReset : TowerChannel
        {
            /// <summary>
            /// The floor number before and after the reset.
            /// </summary>
            public int oldFloorNumber;
            public int newFloorNumber;

            public FloorNumberChangedAfterHOFReset(int oldFloorNumber, int newFloorNumber)
            {
                this.oldFloorNumber = oldFloorNumber;
                this.newFloorNumber = newFloorNumber;
            }
        }

        public class MultiplierUpdated : TowerChannel
        {
            public bool forceUpdateAnimation;
            public int oldMultiplier;
            public int newMultiplier;

            /// <summary>
            /// The first argument becomes oldMultiplier and the second newMultiplier;
            /// forceUpdateAnimation defaults to false.
            /// </summary>
            public MultiplierUpdated(int oldFloorNumber, int newFloorNumber, bool forceUpdateAnimation = false)
            {
                this.oldMultiplier = oldFloorNumber;
                this.newMultiplier = newFloorNumber;
                this.forceUpdateAnimation = forceUpdateAnimation;
            }
        }

        public class TowerSpecialItemShown : TowerChannel
        {
            public SpecialTowerItemType specialItemType;
            public int towerSeed;
            public int floorNumber;

            /// <summary>
            /// Records which special item was shown, together with the tower seed and the floor it
            /// appeared on.
            /// </summary>
            public TowerSpecialItemShown(SpecialTowerItemType specialItemType, int towerSeed, int floorNumber)
            {
                this.specialItemType = specialItemType;
                this.towerSeed = towerSeed;
                this.floorNumber = floorNumber;
            }
        }

        public class TowerSpecialItemShownFiltered : TowerChannel
        {
            public SpecialTowerItemType specialItemType;

            /// <summary>
            /// Carries only the item type.
            /// </summary>
            public TowerSpecialItemShownFiltered(SpecialTowerItemType specialItemType)
            {
                this.specialItemType = specialItemType;
            }
        }

        /// <summary>
        /// Plain signals with no data.
        /// </summary>
        public class StartTournamentEndTransition : TowerChannel { }

        public class TournamentStartTransitionComplete : TowerChannel { }
    }
}
