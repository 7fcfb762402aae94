/*
 * A debug screen for the tower. It sets static debug flags on TowerManagerOfficeHOF,
 * TowerManagerOfficeHOFAndEvents and TowerManagerOffice from UI controls, and it decides which
 * tower container is active. It then tells every active floor to rebuild its layout, collection or
 * colours. Start attaches the listeners and schedules the first build. Every bulk operation runs
 * over GetAllDebugFloors, which joins the fixed tower1 and tower2 arrays with totFloors, the
 * floors of whichever container is active. DoSideWaysAnimation slides the background pieces and
 * floors of that container together, then moves the leftmost item to the end of the row so the row
 * can keep scrolling.
 */
using DG.Tweening;
using Jalbelio.Events;
using static Jalbelio.Events.StickyChannel;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.Tower
{
    public class TowerDebugTowerBig : MonoBehaviour
    {
        public TowerFloorVM[] tower1;

        public TowerFloorVM[] tower2;

        public Text isHofText;
        public Button isHofSwitchButton;
        public Dropdown typeDropdown;
        public Toggle replaceAnimationToggle;
        
        public TowerDebugCollectionSelector debugCollectionSelector;

        public GameObject defaultTowerContainer;
        public GameObject trickOrTreatTowerContainer;
        public GameObject trickOrTreatTowerContainer_editor;
        public Slider darknessSlider;
        public Image darknessOverlay;

        /// <summary>
        /// Width in local units of one background piece or floor. It is both the threshold for
        /// recycling a piece and the step used to move a recycled item to the end of the row.
        /// </summary>
        float pieceWidth = 1920;
        /// <summary>
        /// Background pieces of the active container in hierarchy order. Index 0 is treated as the
        /// leftmost piece. The list is replaced on each container switch.
        /// </summary>
        List<TowerBackgroundPieceVM> totBgPieces = new List<TowerBackgroundPieceVM>();

        List<TowerFloorVM> totFloors = new List<TowerFloorVM>();

        /// <summary>
        /// One guard shared by the background and floor sequences. Whichever sequence finishes
        /// first clears it.
        /// </summary>
        bool bgAnimationRunning = false;

        void Start()
        {
            // Both override flags are switched on once here and are never cleared in this class.
            TowerManagerOfficeHOF.overrideHOF = true;
            TowerManagerOfficeHOFAndEvents.overrideTowerType = true;
            UpdateIsHofText();

            // Flips the HOF debug flag, refreshes the label and re-randomises the collections of
            // the active floors.
            isHofSwitchButton.onClick.AddListener(() =>
            {
                TowerManagerOfficeHOF.isDebugHOF = !TowerManagerOfficeHOF.isDebugHOF;
                UpdateIsHofText();
                CollectionAll();
            });

            // Indices 0 to 3 each leave at most one of the three event flags true. Any other index
            // changes no flags, but it still runs LayoutsAll and CollectionAll below.
            typeDropdown.onValueChanged.AddListener((newSelection) =>
            {
                switch (newSelection)
                {
                    case 0: //Default
                        {
                            TowerManagerOfficeHOFAndEvents.isDebugBasement = false;
                            TowerManagerOfficeHOFAndEvents.isDebugXpromo = false;
                            TowerManagerOfficeHOFAndEvents.isDebugTrickOrTreat = false;
                            debugCollectionSelector.ForceOnlyDefault();
                            SetTowerManagerOfficeTowerType();
                            SwitchTowerDefault();
                        }
                        break;
                    case 1: //Basement
                        {
                            TowerManagerOfficeHOFAndEvents.isDebugBasement = true;
                            TowerManagerOfficeHOFAndEvents.isDebugXpromo = false;
                            TowerManagerOfficeHOFAndEvents.isDebugTrickOrTreat = false;
                            debugCollectionSelector.ForceOnlyBasement();
                            SetTowerManagerOfficeTowerType();
                            SwitchTowerDefault();
                        }
                        break;
                    case 2: //Xpromo
                        {
                            TowerManagerOfficeHOFAndEvents.isDebugBasement = false;
                            TowerManagerOfficeHOFAndEvents.isDebugXpromo = true;
                            TowerManagerOfficeHOFAndEvents.isDebugTrickOrTreat = false;
                            debugCollectionSelector.ForceOnlyXpromo();
                            SetTowerManagerOfficeTowerType();
                            SwitchTowerDefault();
                        }
                        break;
                    case 3: //Trick o' Treat
                        {
                            TowerManagerOfficeHOFAndEvents.isDebugBasement = false;
                            TowerManagerOfficeHOFAndEvents.isDebugXpromo = false;
                            TowerManagerOfficeHOFAndEvents.isDebugTrickOrTreat = true;
                            debugCollectionSelector.ForceOnlyTrickOrTreat();
                            SetTowerManagerOfficeTowerType();
                            SwitchTowerTrickOrTreat();
                        }
                        break;
                }
                // The container switch recycled every floor layout, so layouts are rebuilt here
                // over tower1, tower2 and the newly active container's floors before collections
                // are randomised.
                LayoutsAll();
                CollectionAll();
            });

            // The toggle's initial value is set before the listener is attached, so this
            // assignment does not write back to the static flag.
            replaceAnimationToggle.isOn = TowerManagerOffice.isDebugReplaceAnimationEnabled;
            replaceAnimationToggle.onValueChanged.AddListener((newValue) =>
            {
                TowerManagerOffice.isDebugReplaceAnimationEnabled = newValue;
            });

            if (darknessSlider != null)
            {
                darknessSlider.onValueChanged.AddListener((powerPercentage) =>
                {
                    if (darknessOverlay != null)
                    {
                        // Example: slider 30 gives alpha 70 of 255, about 27% opacity. Slider 100
                        // gives alpha 0 (transparent). Values above 100 clamp to 0. The overlay is
                        // re-activated on each change.
                        float alpha = Mathf.Max(0, 100 - powerPercentage); //TowerPower max = 100, min = 0, but visual 50 = lights down, 0 = lights off.
                        darknessOverlay.color = new Color32(19, 7, 1, (byte)alpha);
                        darknessOverlay.gameObject.SetActive(true);
                    }
                });
            }

            //Build at start
            Sequence seq = DOTween.Sequence();
            // DebugStartBuilder runs once, 3.5 seconds after Start, through a DOTween sequence.
            seq.AppendInterval(3.5f);
            seq.AppendCallback(DebugStartBuilder);
            seq.Play();
        }

        /// <summary>
        /// Returns a new list on every call, in the order tower1, tower2, then the active
        /// container's floors.
        /// </summary>
        List<TowerFloorVM> GetAllDebugFloors()
        {
            List<TowerFloorVM> result = new List<TowerFloorVM>();
            result.AddRange(tower1);
            result.AddRange(tower2);
            result.AddRange(totFloors);
            return result;
        }

        /// <summary>
        /// Repeats the dropdown's Default case and then builds each active floor. It does not
        /// change the dropdown's displayed value.
        /// </summary>
        void DebugStartBuilder()
        {
            //Set Debug Towers to be default
            TowerManagerOfficeHOFAndEvents.isDebugBasement = false;
            TowerManagerOfficeHOFAndEvents.isDebugXpromo = false;
            TowerManagerOfficeHOFAndEvents.isDebugTrickOrTreat = false;
            debugCollectionSelector.ForceOnlyDefault();
            SetTowerManagerOfficeTowerType();
            SwitchTowerDefault();

            //Build
            foreach (TowerFloorVM floor in GetAllDebugFloors())
			{
				// Skips floors under inactive containers or disabled objects.
				if (floor.gameObject.activeInHierarchy)
                {
                    floor.DebugStartBuilder();
                }
			}
        }

        public void LayoutsAll()
        {
            foreach (TowerFloorVM floor in GetAllDebugFloors())
            {
                Layout(floor);
            }
        }

        /// <summary>
        /// A floor that has a blueprint layout gets a random layout. A floor without one is built
        /// from scratch. Inactive floors are left untouched.
        /// </summary>
        void Layout(TowerFloorVM floor)
        {
            if (floor.gameObject.activeInHierarchy)
            {
                if (floor.blueprintLayout != null)
                {
                    floor.DebugTotallyRandomLayout();
                }
                else
                {
                    floor.DebugStartBuilder();
                }
            }
        }

        public void CollectionAll()
        {
            foreach (TowerFloorVM floor in GetAllDebugFloors())
            {
                if (floor.gameObject.activeInHierarchy)
                {
                    floor.DebugTotallyRandomCollection();
                }
            }
        }

        public void ColorsAll()
        {
            foreach (TowerFloorVM floor in GetAllDebugFloors())
            {
                if (floor.gameObject.activeInHierarchy)
                {
                    floor.DebugTotallyRandomColors();
                }
            }
        }

        /// <summary>
        /// Screenshots go into a folder per config version: under the persistent data path on
        /// mobile, otherwise under the data path. CreateDirectory does nothing if the folder
        /// exists. Unity writes the capture at the end of the frame, and Time.time in the name
        /// means two captures in the same frame share a file name.
        /// </summary>
        public static void ScreenIt()
        {
            string path = string.Empty;
            if (Application.isMobilePlatform)
                path = StoragePath.persistentDataPath + "/tower_screens/" + ConfigManager.ConfigVersion.GetFullVersion() + "/";
            else
                path = StoragePath.dataPath + "/tower_screens/" + ConfigManager.ConfigVersion.GetFullVersion() + "/";
            Directory.CreateDirectory(path);

            string name = "tower_debug_" + Time.time + ".png";
            ScreenCapture.CaptureScreenshot(path + name);
            Debug.Log("Saved in " + path + "/" + name);
        }

        void UpdateIsHofText()
        {
            isHofText.text = TowerManagerOfficeHOF.isDebugHOF ? "HOF" : "Default";
        }

        /// <summary>
        /// Recycle runs before the lists are replaced, so it still reaches the floors of the
        /// container that was active before. Only the trick-or-treat containers are null-checked
        /// here.
        /// </summary>
        void SwitchTowerDefault()
        {
            Recycle();
            defaultTowerContainer.SetActive(true);
            if (trickOrTreatTowerContainer != null)
            {
                trickOrTreatTowerContainer.SetActive(false);
            }
            if (trickOrTreatTowerContainer_editor != null)
            {
                trickOrTreatTowerContainer_editor.SetActive(false);
            }
            // GetComponentsInChildren skips inactive objects by default. The container is
            // activated first, so only its own active children are collected.
            totBgPieces = new List<TowerBackgroundPieceVM>(defaultTowerContainer.GetComponentsInChildren<TowerBackgroundPieceVM>());
            totFloors = new List<TowerFloorVM>(defaultTowerContainer.GetComponentsInChildren<TowerFloorVM>());
        }

        void SwitchTowerTrickOrTreat()
        {
            Recycle(); //Need to recycle from the default view as well
            // Both trick-or-treat containers must be assigned. Otherwise the code logs an error
            // and falls back to the default tower, which recycles a second time.
            if (trickOrTreatTowerContainer == null || trickOrTreatTowerContainer_editor == null)
            {
                Logger.Error("trickOrTreatTowerContainer not set, ignoring Trick or treat tower!");
                SwitchTowerDefault();
                return;
            }

            defaultTowerContainer.SetActive(false);
            // The editor shows its own variant container. In each branch the lists are filled only
            // after the chosen container has been activated.
            if (Application.isEditor)
            {
                trickOrTreatTowerContainer.SetActive(false);
                trickOrTreatTowerContainer_editor.SetActive(true);
                totBgPieces = new List<TowerBackgroundPieceVM>(trickOrTreatTowerContainer_editor.GetComponentsInChildren<TowerBackgroundPieceVM>());
                totFloors = new List<TowerFloorVM>(trickOrTreatTowerContainer_editor.GetComponentsInChildren<TowerFloorVM>());
            }
            else
            {
                trickOrTreatTowerContainer.SetActive(true);
                trickOrTreatTowerContainer_editor.SetActive(false);
                totBgPieces = new List<TowerBackgroundPieceVM>(trickOrTreatTowerContainer.GetComponentsInChildren<TowerBackgroundPieceVM>());
                totFloors = new List<TowerFloorVM>(trickOrTreatTowerContainer.GetComponentsInChildren<TowerFloorVM>());
            }
        }

        /// <summary>
        /// Only registers a listener. The tower type is recomputed on the supplied instance when a
        /// ProviderRequestAsync for TowerManagerOffice arrives, not at the moment of this call.
        /// </summary>
        void SetTowerManagerOfficeTowerType()
        {
            //Set the correct tower type to TowerManagerOffice, it takes into account most currently Active events, forced types and a few optional settings. 
            EventBus.Instance.AddListener<ProviderRequestAsync<TowerManagerOffice>>(this, (e) =>
            {
                e.instance.currentTowerType = e.instance.GetTowerType();
            });
        }

        /// <summary>
        /// Recycles every floor from GetAllDebugFloors, active or not.
        /// </summary>
        void Recycle()
        {
            foreach (TowerFloorVM floor in GetAllDebugFloors())
            {
                floor.RecycleLayout();
            }
        }

        public void DoSideWaysAnimation()
        {
            // Ignores a new request while a slide is still running.
            if (bgAnimationRunning)
            {
                return;
            }
            bgAnimationRunning = true;

            DoBGSideWaysAnimation();
            DoFloorsSidewaysAnimation();
        }

        void DoBGSideWaysAnimation()
        {
            if (totBgPieces == null || totBgPieces.Count == 0)
            {
                return;
            }

            // Every matching tween is inserted at time 0, so they run in parallel and the sequence
            // lasts as long as the longest tween. With no matches, the callback runs at once.
            Sequence seq = DOTween.Sequence();
            foreach (TowerBackgroundPieceVM piece in totBgPieces)
            {
                foreach (DOTweenAnimation anim in piece.gameObject.GetComponentsInChildren<DOTweenAnimation>())
                {
                    // Only animations with this exact id that are active and enabled take part.
                    if (anim.id == "MOVE_FLOOR_SIDEWAYS" && anim.isActiveAndEnabled)
                    {
                        if (anim.tween != null)
                        {
                            // The old tween is killed before a fresh one is created, so two tweens
                            // never drive the same transform.
                            anim.tween.Kill();
                        }
                        anim.CreateTween();
                        seq.Insert(0, anim.tween);
                    }
                }
            }
            seq.AppendCallback(() =>
            {
                bgAnimationRunning = false;
                CheckBGRecycle();
            });
            seq.SetAutoKill(true);
            seq.Play();
        }

        /// <summary>
        /// Checks only the first piece, so at most one piece moves per slide. Example: pieces at x
        /// = -1920, 0, 1920. The first is at or below -1920, so it moves to the end and shifts by 3
        /// × 1920 = 5760 to x = 3840, just right of the last piece.
        /// </summary>
        void CheckBGRecycle()
        {
            if (totBgPieces == null || totBgPieces.Count == 0)
            {
                return;
            }

            TowerBackgroundPieceVM pieceToRecycle = null;
            if (totBgPieces[0].transform.localPosition.x <= -pieceWidth)
            {
                pieceToRecycle = totBgPieces[0];
                totBgPieces.RemoveAt(0);
                totBgPieces.Add(pieceToRecycle);
                pieceToRecycle.transform.localPosition += new Vector3(totBgPieces.Count * pieceWidth, 0);
            }
        }

        void DoFloorsSidewaysAnimation()
        {
            if (totFloors == null || totFloors.Count == 0)
            {
                return;
            }

            // Requires at least two floors. The second floor gets a fresh random collection before
            // the slide.
            totFloors[1].DebugTotallyRandomCollection();
            Sequence seq = DOTween.Sequence();
            foreach (TowerFloorVM floor in totFloors)
            {
                foreach (DOTweenAnimation anim in floor.gameObject.GetComponentsInChildren<DOTweenAnimation>())
                {
                    if (anim.id == "MOVE_FLOOR_SIDEWAYS" && anim.isActiveAndEnabled)
                    {
                        if (anim.tween != null)
                        {
                            anim.tween.Kill();
                        }
                        anim.CreateTween();
                        seq.Insert(0, anim.tween);
                    }
                }
            }
            seq.AppendCallback(() =>
            {
                bgAnimationRunning = false;
                RecycleFloors();
            });
            seq.SetAutoKill(true);
            seq.Play();
        }

        /// <summary>
        /// Unlike CheckBGRecycle, this moves a floor without checking its position. Example with
        /// floors A, B, C: the order becomes B, C, A. B loses its previousFloor link, A shifts by 3
        /// × 1920, and A's previousFloor becomes C (index Count - 2).
        /// </summary>
        void RecycleFloors()
        {
            TowerFloorVM pieceToRecycle = totFloors[0];
            totFloors.RemoveAt(0);
            totFloors.Add(pieceToRecycle);

            TowerFloorVM first = totFloors[0];
            first.previousFloor = null;
            pieceToRecycle.transform.localPosition += new Vector3(totFloors.Count * pieceWidth, 0);
            pieceToRecycle.previousFloor = totFloors[totFloors.Count - 2];
        }
    }
}
