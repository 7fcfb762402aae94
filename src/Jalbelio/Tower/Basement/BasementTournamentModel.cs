/*
 * Chooses and stores the puzzle shuffle for each round of the basement tower, and advances the
 * round and multiplier after results. All of this state lives in the BasementPlayerStorage
 * instance. Init restores a stored shuffle when one is pending; otherwise it picks a new one
 * seeded from the tower seed plus the round, and stores its id, scenario and type.
 * UpdateValuesForUser clears the stored id after every result, so the next Init picks again.
 * Difficulty follows per-round category tables, and a reshuffle drops one difficulty step from the
 * previous shuffle.
 */
using UnityEngine;
using System.Collections.Generic;
using Jalbelio.Events;
using Jalbelio.Analytics;
using AlraVex;
using Jalbelio.Base;
using MHLogger = global::Logger;

namespace Jalbelio.Tower.Basement
{
    public class BasementTournamentModel : TowerTournamentModel
    {
        protected BasementPlayerStorage basementStorage;

        public BasementTournamentModel() : base()
        {
            basementStorage = BasementPlayerStorage.Instance;
        }

        public override void Init(ShuffleManager shuffleManager, bool isReshuffle)
        {
            //restore from last session if there is any
            if (basementStorage.shuffleId >= 0)
            {
                // A stored id of 0 or more marks a pending shuffle, and -1 means none. With no
                // stored type, the constructor without a type is used.
                if(string.IsNullOrEmpty(basementStorage.shuffleType))
                    shuffleModel = new ShuffleModel(basementStorage.shuffleId, basementStorage.shuffleScenario);
                else
                    shuffleModel = new ShuffleModel(basementStorage.shuffleId, ShuffleModel.GetShuffleTypeFromString(basementStorage.shuffleType), basementStorage.shuffleScenario);

                return;
            }

            int tournamentSeed = GetTowerSeed();
            int roundNumber = GetRoundNumber();
            // With tower seed 100 in round 5 the seed is 105. The same tower seed and round always
            // give the same seed.
            int seed = tournamentSeed + roundNumber;

            shuffleModel = GetShuffleModelForCase(shuffleManager, roundNumber, seed, isReshuffle);
            basementStorage.shuffleId = shuffleModel.GetValue();
            basementStorage.shuffleScenario = shuffleModel.GetScenario();
            basementStorage.shuffleType = shuffleModel.GetShuffleType().ToString();
        }

        private ShuffleModel GetShuffleModelForCase(ShuffleManager shuffleManager, int roundNumber, int seed, bool isReshuffle)
        {
            ShuffleModel shuffleModel = null;
            List<ShuffleModel.ShuffleType> shuffleTypes;
            // Rounds 1 to 10 use the starting table until the best round reaches 13. Rounds 11 to
            // 20 use it until the best round reaches 21. Every other round uses the repeating
            // default table. For example, round 12 with a best round of 15 uses the starting
            // table, which gives Hard or Very Hard.
            if (roundNumber >= 1 && roundNumber <= 10)
            {
                if (basementStorage.bestRound >= 13) //round 13
                {
                    shuffleTypes = GetDefaultPuzzleCategories(roundNumber);
                }
                else
                {
                    shuffleTypes = GetStartingPuzzleCategories(roundNumber);
                }
            }
            else if (roundNumber >= 11 && roundNumber <= 20)
            {
                if (basementStorage.bestRound >= 21)
                {
                    shuffleTypes = GetDefaultPuzzleCategories(roundNumber);
                }
                else
                {
                    shuffleTypes = GetStartingPuzzleCategories(roundNumber);
                }
            }
            else
            {
                shuffleTypes = GetDefaultPuzzleCategories(roundNumber);
            }

            shuffleModel = shuffleManager.GetRandomShuffleIdOfTypes(shuffleTypes, seed);
            
            // The stored type of the previous shuffle takes priority over the new pick's type, and
            // it maps one step easier. Easy and any other type map to Easy, and the pick above is
            // replaced. For example, with stored Hard, seed 105, round 5 and 2 reshuffles used,
            // the result is a Medium shuffle with seed 105 + 5 + 2 = 112.
            if (isReshuffle)
            {
                ShuffleModel.ShuffleType thisShuffleType;

                ShuffleModel.ShuffleType shuffleType = (basementStorage != null && !string.IsNullOrEmpty(basementStorage.shuffleType))
                                    ? ShuffleModel.GetShuffleTypeFromString(basementStorage.shuffleType)
                                    : shuffleModel.GetShuffleType();

                switch (shuffleType)
                {
                    case ShuffleModel.ShuffleType.Solvable_Very_Hard:
                        thisShuffleType = ShuffleModel.ShuffleType.Solvable_Hard;
                        break;
                    case ShuffleModel.ShuffleType.Solvable_Hard:
                        thisShuffleType = ShuffleModel.ShuffleType.Solvable_Medium;
                        break;
                    case ShuffleModel.ShuffleType.Solvable_Medium:
                        thisShuffleType = ShuffleModel.ShuffleType.Solvable_Easy;
                        break;
                    default:
                        thisShuffleType = ShuffleModel.ShuffleType.Solvable_Easy;
                        break;
                }

                int reshuffleSeed = seed + roundNumber + GetReshufflesUsed();
                shuffleModel = shuffleManager.GetRandomShuffleIdOfType(thisShuffleType, reshuffleSeed);
            }

            return shuffleModel;
        }

        /// <summary>
        /// Explicit entries cover rounds 1 to 20. Any other round, including 0 and negatives, gets
        /// all four categories.
        /// </summary>
        public List<ShuffleModel.ShuffleType> GetStartingPuzzleCategories(int roundNumber)
        {
            List<ShuffleModel.ShuffleType> shuffleTypes = new List<ShuffleModel.ShuffleType>();

            switch (roundNumber)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                case 6:
                case 9:
                case 11:
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Easy);
                    break;

                case 7:
                case 8:
                case 10:
                case 13:
                case 14:
                case 16:
                case 18:
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Medium);
                    break;

                case 12:
                case 15:
                case 17:
                case 19:
                case 20:
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Hard);
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Very_Hard);
                    break;

                default:
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Easy);
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Medium);
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Hard);
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Very_Hard);
                    break;
            }

            return shuffleTypes;
        }

        public List<ShuffleModel.ShuffleType> GetDefaultPuzzleCategories(int roundNumber)
        {
            List<ShuffleModel.ShuffleType> shuffleTypes = new List<ShuffleModel.ShuffleType>();
            // The pattern repeats on the last digit: round 14 gives 4, so Hard or Very Hard, and
            // round 26 gives 6, so Easy. Round 0 and multiples of 10 give 0. A negative round
            // gives a negative remainder, which matches no case and returns an empty list.
            int roundMod = roundNumber == 0 ? 0 : roundNumber % 10;
            switch (roundMod)
            {
                case 1:
                case 6:
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Easy);
                    break;

                case 2:
                case 3:
                case 5:
                case 7:
                case 9:
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Medium);
                    break;

                case 0:
                case 4:
                case 8:
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Hard);
                    shuffleTypes.Add(ShuffleModel.ShuffleType.Solvable_Very_Hard);
                    break;
            }

            return shuffleTypes;
        }

        public override TournamentType GetTournamentType()
        {
            return TournamentType.Basement;
        }

        public override int GetRoundNumber()
        {
            return basementStorage.round;
        }

        public override int GetRoundStarted()
        {
            return basementStorage.roundStarted;
        }

        public override void SetRoundStarted(int round)
        {
            basementStorage.roundStarted = round;
        }

        protected override void UpdateValuesForUser(EndGameResultTower lastResult)
        {
            this.lastResult = lastResult;

            // PreReshuffle leaves the round and multiplier unchanged. A finished tower with its
            // finale played goes to Restart. Otherwise the round and multiplier each rise by one,
            // and the old and new multiplier are published, for example 3 and 4.
            if (lastResult.GetResult() == ResultType.PreReshuffle)
            {
                //don't update values
            }
            else if (IsFinishedWithFinalePlayed())
            {
                Restart();
            }
            else
            {
                int multi = basementStorage.multiplier;
                basementStorage.round++;
                basementStorage.multiplier++;
                MHLogger.Info("Updating basement tower , new round = " + basementStorage.round + " multiplier = " + basementStorage.multiplier);

                EventBus.Instance.Publish(new TowerChannel.MultiplierUpdated(multi, basementStorage.multiplier, false));
            }

            // Runs on every branch, so the next Init always picks a new shuffle.
            basementStorage.shuffleId = -1;
        }

        /// <summary>
        /// Only raises upgradeToken. The round, multiplier and seed are not changed here.
        /// </summary>
        public override void Restart()
        {
            basementStorage.upgradeToken = true;
        }

        public override void RestartForHOF()
        {
        }

        public override int GetTowerSeed()
        {
            return basementStorage.towerSeed;
        }
    }
}
