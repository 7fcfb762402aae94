/*
 * Keeps the runtime list of achievements and updates it from condition events. The list is built
 * from stored achievements merged with the skin asset collection, then indexed by condition in a
 * cache. Changes are saved two ways: the full list goes to AchievementStorage through a throttled,
 * delayed save, and the short ids of unlocked achievements are published as CIL custom data.
 * Unlocked ids read back from a CIL document promote locked achievements. Pages are built from a
 * view holding, per condition, the unlocked achievements plus one next target. Ids queued as seen
 * by pages are applied by SaveChanges. The constructor filters the collection, loads storage and
 * only then attaches listeners.
 */
using System.Collections.Generic;
using System.Linq;
using SimpleJSON;
using UnityEngine;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.Framework.FTUE;
using Jalbelio.SplitTests;
using System;
using Jalbelio.TelvoZo;
using Jalbelio.CIL;
namespace Jalbelio.Achievements
{
  public class AchievementManager : BelriLin
  {
    /// <summary>
    /// Used as the divisor in GetNumberOfPages, so the module value must be positive.
    /// </summary>
    private int achievementsPerPage;

    /// <summary>
    /// Makes AttachListeners register its handlers only once, even though each split-test update
    /// calls it again.
    /// </summary>
    private bool isRunning;

    private AchievementMHModule module;

    /// <summary>
    /// Filled by MarkAchievementsAsSeenFromPage and emptied by SaveChanges.
    /// </summary>
    private List<string> listOfSeeenAchievements;

    private List<Achievement> achievementsList;

    /// <summary>
    /// Maps each condition to its achievements in list order. It shares Achievement instances with
    /// achievementsList, so progress made through the cache shows in the list.
    /// </summary>
    private Dictionary<AchievementCondition, List<Achievement>> achievementsCache;

    private AchievementCollection achievementCollection;

    private const string cilAchivementsDataKey = "achievements_data";

    private const string cilUnlockedAchievementsKey = "unlocked_ids";

    private ThrottleCallback saveOnStorageEvent;

    public AchievementManager(AchievementMHModule achievementModule)
    {
      this.module = achievementModule;
      this.achievementsList = new List<Achievement>();
      this.achievementsPerPage = this.module.achievements_per_page.AsInt;
      this.listOfSeeenAchievements = new List<string>();

      // The wrapped action schedules SaveAchievementsOnStorage 0.15 s later through DOTween. Other
      // code calls Trigger instead of saving directly.
      this.saveOnStorageEvent = new ThrottleCallback(delegate
      {
        Sequence seq = DOTween.Sequence();
        seq.AppendInterval(0.15f);
        seq.AppendCallback(delegate
        {
          SaveAchievementsOnStorage();
        });
        seq.Play();
      }, "SaveAchievementsOnStorage");

      achievementCollection = Jalbelio.TelvoZo.ResourceLoader.GetSkinAsset<AchievementCollection>(new FeatureSkinElementSlugs("AchievementCollection", "AchievementCollection"));
      // Invalid entries are removed first, so they are never cloned into the runtime list.
      RemoveAchievementsWithNoIdFromCollection();
      LoadAchievementsFromStorage();

      // Tries again after split-test data updates, so a module enabled later still starts
      // listening.
      EventBus.Instance.AddListener<SplitTestChannel.SplitTestDataUpdate>(this, delegate
      {
        AttachListeners();
      });

      AttachListeners();
    }

    public void AttachListeners()
    {
      // While the module is disabled, nothing is attached and the manager is never published to
      // pages or modals.
      if (!this.module.enabled.AsBool)
        return;
      if (isRunning)
        return;
      isRunning = true;
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<IFtueStorage>>(this, delegate (StickyChannel.ProviderRequestAsync<IFtueStorage> ev)
      {
        IFtueStorage ftueStorage = ev.instance;
        // The "achievements" FTUE step moves from 0 to 1 when the FTUE storage arrives, and from 1
        // to 2 at the first game stop that has a result.
        if (ftueStorage.GetStepFor("achievements") == 0)
        {
          ftueStorage.SetStepFor(1, "achievements");
        }
        EventBus.Instance.AddListener<GameChannel.BeforeStopGame>(this, delegate (GameChannel.BeforeStopGame e)
        {
          if (e.gameResult != null && ftueStorage != null && ftueStorage.GetStepFor("achievements") == 1)
          {
            ftueStorage.SetStepFor(2, "achievements");
          }
        });
      });

      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CILManager>>(this, delegate (StickyChannel.ProviderRequestAsync<CILManager> e)
      {
        // Merges the unlocked ids from the current document, writes the merged set back to CIL,
        // and saves local storage.
        MergeStorageAndCilData(e.instance.currentDocument);
        SaveUnlockedAchievementsInCIL();
        saveOnStorageEvent.Trigger();
      });
      EventBus.Instance.AddListener<CilEventChannel.ResetDeviceFlags>(this, delegate (CilEventChannel.ResetDeviceFlags ev)
      {
        // An identity switch rebuilds the local list from the asset before the new document's
        // unlocks are merged in.
        if (ev.isFromIdentitySwitch)
        {
          ClearAchievements();
        }
        MergeStorageAndCilData(ev.newCilDocument);
      });
      EventBus.Instance.AddListener<AchievementChannel.AchievementConditionChanged>(this, AtAchievementConditionChanged);
      // The manager is published last, so anyone receiving it finds its handlers already in place.
      EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<AchievementManager>(this));
    }

    private void BuildCache()
    {
      // The cache is built only when null or empty. ClearAchievements empties it so the next load
      // rebuilds it.
      if (achievementsCache != null && achievementsCache.Count > 0)
        return;
      achievementsCache = new Dictionary<AchievementCondition, List<Achievement>>();
      foreach (Achievement achievement in achievementsList)
      {
        if (achievementsCache.ContainsKey(achievement.condition))
        {
          achievementsCache[achievement.condition].Add(achievement);
        }
        else
        {
          // This local list shadows the field of the same name. It holds only this condition's
          // achievements.
          List<Achievement> achievementsList = new List<Achievement> {
            achievement
          };
          achievementsCache.Add(achievement.condition, achievementsList);
        }
      }
    }

    private void LoadAchievementsFromStorage()
    {
      achievementsList = AchievementStorage.Instance.GetAchievementsFromStorage();
      // With nothing stored, every asset entry is cloned, so progress never writes into the asset
      // itself.
      if (achievementsList == null || achievementsList.Count == 0)
      {
        achievementsList = new List<Achievement>();
        foreach (Achievement achievement in achievementCollection.Achievements)
        {
          achievementsList.Add(achievement.Clone());
        }
      }
      else
      {
        // Stored entries keep their status and progress. Asset entries missing from storage are
        // appended as clones. If any reward field differs, all three reward fields are copied from
        // the asset. Stored entries whose id is not in the asset are kept.
        foreach (Achievement achievement in achievementCollection.Achievements)
        {
          if (!achievementsList.Exists((Achievement a) => a.id == achievement.id))
          {
            achievementsList.Add(achievement.Clone());
            continue;
          }
          Achievement achievementFromStorage = achievementsList.Find((Achievement a) => a.id == achievement.id);
          if (achievementFromStorage.itemRewardId != achievement.itemRewardId || achievementFromStorage.rewardCurrencyName != achievement.rewardCurrencyName || achievementFromStorage.rewardCurrencyQuantity != achievement.rewardCurrencyQuantity)
          {
            achievementFromStorage.itemRewardId = achievement.itemRewardId;
            achievementFromStorage.rewardCurrencyName = achievement.rewardCurrencyName;
            achievementFromStorage.rewardCurrencyQuantity = achievement.rewardCurrencyQuantity;
            this.Log($"Achievement {achievementFromStorage.id} has been changed in the asset file. Updating to new values!");
          }
        }
      }
      this.BuildCache();
    }

    private void MergeStorageAndCilData(CILDocument cilDocument)
    {
      // A null or unsuccessful document changes nothing and raises no event.
      if (cilDocument == null || cilDocument.success == false)
        return;

      List<string> unlockedAchievementIds = GetIdsOfUnlockedAchievementsFromCILDocument(cilDocument);
      bool hasDataBeenUpdated = false;
      foreach (Achievement achievement in achievementsList)
      {
        foreach (string unlockedAchievementId in unlockedAchievementIds)
        {
          // Only Locked and LockedNotSeen become Unlocked. Entries already Unlocked or New are
          // left as they are.
          if (unlockedAchievementId == achievement.id && (achievement.status == AchievementStatus.Locked || achievement.status == AchievementStatus.LockedNotSeen))
          {
            achievement.status = AchievementStatus.Unlocked;
            hasDataBeenUpdated = true;
            break;
          }
        }
      }
      // Published after every successful document, even when no status changed. A save is
      // triggered only when one did.
      EventBus.Instance.Publish(new AchievementChannel.AchievementsFinishedLoading(achievementsList));
      if (hasDataBeenUpdated)
      {
        saveOnStorageEvent.Trigger();
      }
    }

    private void AtAchievementConditionChanged(AchievementChannel.AchievementConditionChanged e)
    {
      // The condition must be in the cache; otherwise nothing is updated.
      if (achievementsList == null || achievementsList.Count == 0) return;
      List<Achievement> newUnlockedAchievements = new List<Achievement>();
      bool hasAchievementBeenUpdated = false;
      if (achievementsCache.ContainsKey(e.condition))
      {
        bool alreadyHasCheckedForLowestProgressAchievement = false;
        foreach (Achievement achievement in achievementsCache[e.condition])
        {
          if (achievement.status == AchievementStatus.Locked || achievement.status == AchievementStatus.LockedNotSeen)
          {
            // For a true boolean value, only the first locked achievement in the cached order gets
            // progress, then the loop stops. For numeric values, every locked achievement of the
            // condition gets DoProgress(newValue), and any that unlock are collected.
            if (e.boolValue)
            {
              if (achievement.DoProgress(e.boolValue))
              {
                hasAchievementBeenUpdated = true;
                newUnlockedAchievements.Add(achievement);
              }
              break;
            }
            else
            {
              if (achievement.DoProgress(e.newValue))
              {
                hasAchievementBeenUpdated = true;
                newUnlockedAchievements.Add(achievement);
              }
              if (!alreadyHasCheckedForLowestProgressAchievement)
                alreadyHasCheckedForLowestProgressAchievement = true;
            }
          }
        }
      }
      // Saving and both events happen only when at least one achievement unlocked in this call.
      if (hasAchievementBeenUpdated)
      {
        saveOnStorageEvent.Trigger();
        SaveUnlockedAchievementsInCIL();
        if (newUnlockedAchievements != null && newUnlockedAchievements.Count > 0)
        {
          EventBus.Instance.Publish(new AchievementChannel.AchievementsUnlocked(newUnlockedAchievements, e.fromStartUp));
        }
        EventBus.Instance.Publish(new Jalbelio.Achievements.AchievementChannel.UnlockedAchievementsChanged(achievementsList, GetNumberOfUnlockedAchievements(), e.fromStartUp));
      }
    }

    private void SaveUnlockedAchievementsInCIL()
    {
      JSONClass jsonData = new JSONClass();
      // The version comes from the module, so it is the same on every save.
      jsonData.Add("version", new JSONData(module.achievements_version.AsInt));

      List<string> unlockedAchievements = new List<string>();
      foreach (Achievement achievement in this.achievementsList)
      {
        // Both Unlocked and New count. Short ids are joined with commas: short ids X and Y give
        // "X,Y", and no unlocks gives an empty string.
        if (achievement.status == AchievementStatus.Unlocked || achievement.status == AchievementStatus.New)
          unlockedAchievements.Add(achievement.shortId);
      }
      jsonData.Add(cilUnlockedAchievementsKey, string.Join(",", unlockedAchievements.ToArray()));
      if (jsonData.Count > 0)
        EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(cilAchivementsDataKey, jsonData));
    }

    private void SaveAchievementsOnStorage()
    {
      AchievementStorage.Instance.SaveAchievementsOnStorage(achievementsList);
    }

    private List<string> GetIdsOfUnlockedAchievementsFromCILDocument(CILDocument cilDocument)
    {
      List<string> cilAchievementList = new List<string>();
      if (cilDocument != null)
      {
        // Reads the same two keys that SaveUnlockedAchievementsInCIL writes.
        string cilAchievementString = (string)cilDocument.projectCustomDataFields[cilAchivementsDataKey][cilUnlockedAchievementsKey];
        if (!string.IsNullOrEmpty(cilAchievementString))
        {
          // Empty pieces are dropped, so "X,,Y" gives X and Y. The short ids are then expanded to
          // long ids, and unknown ones are skipped.
          cilAchievementList = cilAchievementString.Split(',').ToList<string>();
          cilAchievementList.RemoveAll((string ach) => ach == string.Empty);
        }
      }
      cilAchievementList = GetAchievementIdLong(cilAchievementList);
      return cilAchievementList;
    }

    private int GetNumberOfUnlockedAchievements()
    {
      int numOffUnlockedAchievements = 0;
      foreach (Achievement ach in achievementsList)
      {
        if (ach.status == AchievementStatus.Unlocked || ach.status == AchievementStatus.New)
          numOffUnlockedAchievements++;
      }
      return numOffUnlockedAchievements;
    }

    private void RemoveAchievementsWithNoIdFromCollection()
    {
      // Works on a copy, so removing entries never changes the collection being looped over.
      List<Achievement> newAchievementList = new List<Achievement>(achievementCollection.Achievements);
      if (achievementCollection != null)
      {
        foreach (Achievement achievementData in achievementCollection.Achievements)
        {
          if (!achievementData.IsValidAchievement())
          {
            newAchievementList.Remove(achievementData);
          }
        }
      }
      achievementCollection.Achievements = newAchievementList;
    }

    private void ClearAchievements()
    {
      // Clears only when storage holds saved achievements.
      List<Achievement> savedAchievements = AchievementStorage.Instance.GetAchievementsFromStorage();
      if (savedAchievements != null && savedAchievements.Count > 0)
      {
        this.Log("Clearing achievements");
        achievementsList = new List<Achievement>();
        achievementsCache.Clear();
        AchievementStorage.Instance.ClearAchievementsOnStorage();
        // With storage now empty, loading rebuilds the list from fresh asset clones and rebuilds
        // the cache. The fresh list is then saved at once, without the throttle.
        LoadAchievementsFromStorage();
        SaveAchievementsOnStorage();
      }
    }

    private void SortAchievements()
    {
      achievementsList.Sort((Achievement a, Achievement b) => a.index.CompareTo(b.index));
    }

    public void SaveChanges()
    {
      bool hasDataChanged = false;
      // Matches queued ids to achievements by id. LockedNotSeen becomes Locked and New becomes
      // Unlocked. The queue is cleared even when nothing changed.
      foreach (string seeenAchievement in listOfSeeenAchievements)
      {
        foreach (Achievement achievement in achievementsList)
        {
          if (seeenAchievement == achievement.id)
          {
            if (achievement.status == AchievementStatus.LockedNotSeen)
            {
              hasDataChanged = true;
              achievement.status = AchievementStatus.Locked;
            }
            else if (achievement.status == AchievementStatus.New)
            {
              hasDataChanged = true;
              achievement.status = AchievementStatus.Unlocked;
            }
          }
        }
      }
      if (hasDataChanged)
      {
        saveOnStorageEvent.Trigger();
      }
      listOfSeeenAchievements.Clear();
    }

    public void MarkAchievementsAsSeenFromPage(int pageNumber, bool useFullList = false)
    {
      // Uses the same page slicing as the page display. Ids already queued are not added twice.
      var achievementsFromPage = GetAchievementsForPage(pageNumber, useFullList);
      foreach (Achievement achievementData in achievementsFromPage)
      {
        if (!listOfSeeenAchievements.Contains(achievementData.id))
          listOfSeeenAchievements.Add(achievementData.id);
      }
    }

    public List<Achievement> GetAchievementsForPage(int pageNumber, bool useFullList = false)
    {
      List<Achievement> nextAchievements = new List<Achievement>();
      if (useFullList)
      {
        nextAchievements = achievementsList;
      }
      else
      {
        nextAchievements = GetNextAchievements();
      }
      // With 10 achievements and 4 per page, page 0 takes items 0–3 and page 2 takes 10−8=2 items
      // from index 8. A page number at or past GetNumberOfPages gives a negative count, and
      // GetRange throws.
      int numberOfachievementToRetrive = pageNumber > 0 ? nextAchievements.Count - (pageNumber * achievementsPerPage) : nextAchievements.Count;
      int pageSize = numberOfachievementToRetrive < achievementsPerPage ? numberOfachievementToRetrive : achievementsPerPage;
      List<Achievement> returnedAchievement = nextAchievements.GetRange(pageNumber * achievementsPerPage, pageSize);
      return returnedAchievement;
    }

    public int GetNumberOfPages(bool useFullList = false)
    {
      List<Achievement> nextAchievements = new List<Achievement>();
      if (useFullList)
      {
        nextAchievements = achievementsList;
      }
      else
      {
        nextAchievements = GetNextAchievements();
      }
      // This rounds up: 10 achievements at 4 per page gives 2 full pages plus a partial one, so 3
      // pages.
      return nextAchievements.Count % achievementsPerPage > 0 ? nextAchievements.Count / achievementsPerPage + 1 : nextAchievements.Count / achievementsPerPage;
    }

    /// <summary>
    /// For each condition in AchievementCondition.All order, this adds that condition's unlocked
    /// achievements, sorted, then one other achievement as the next target. For Ascending the
    /// target is the lowest requiredAmount, for Descending the highest, and for None the last in
    /// list order. A condition with only unlocked entries adds no target.
    /// </summary>
    private List<Achievement> GetNextAchievements()
    {
      List<Achievement> nextAchievements = new List<Achievement>();
      foreach (AchievementCondition conditionEnum in AchievementCondition.All)
      {
        Achievement achievementData = null;
        foreach (Achievement unlockedAchievement in GetUnlockedAchievementsForCondition(conditionEnum))
        {
          nextAchievements.Add(unlockedAchievement);
        }
        foreach (Achievement achievement in achievementsList)
        {
          if (achievement.condition == conditionEnum && !nextAchievements.Contains(achievement))
          {
            if (achievementData == null)
            {
              achievementData = achievement;
              continue;
            }
            if (achievementData != null)
            {
              switch (achievementData.condition.ordering)
              {
                case AchievementConditionOrdering.Ascending:
                  if (achievementData.requiredAmount > achievement.requiredAmount)
                  {
                    achievementData = achievement;
                  }
                  break;
                case AchievementConditionOrdering.Descending:
                  if (achievementData.requiredAmount < achievement.requiredAmount)
                  {
                    achievementData = achievement;
                  }
                  break;
                case AchievementConditionOrdering.None:
                  achievementData = achievement;
                  break;
                default:
                  // Any ordering other than the three handled throws.
                  throw new UnityException("Unknown achievemtn contition order!");
              }
            }
          }
        }
        if (achievementData != null)
          nextAchievements.Add(achievementData);
      }
      return nextAchievements;
    }

    private List<Achievement> GetUnlockedAchievementsForCondition(AchievementCondition requiredConditon)
    {
      List<Achievement> matchingAchievementList = new List<Achievement>();
      foreach (Achievement achievement in achievementsList)
      {
        if (achievement.condition == requiredConditon)
        {
          if (achievement.status == AchievementStatus.Unlocked || achievement.status == AchievementStatus.New)
          {
            if (!matchingAchievementList.Contains(achievement))
              matchingAchievementList.Add(achievement);
          }
        }
      }
      // Ascending sorts by requiredAmount from low to high, and Descending from high to low. None
      // keeps list order.
      if (requiredConditon.ordering == AchievementConditionOrdering.Ascending)
        matchingAchievementList.Sort((Achievement a, Achievement b) => a.requiredAmount.CompareTo(b.requiredAmount));
      else if (requiredConditon.ordering == AchievementConditionOrdering.Descending)
        matchingAchievementList.Sort((Achievement a, Achievement b) => -a.requiredAmount.CompareTo(b.requiredAmount));
      return matchingAchievementList;
    }

    /// <summary>
    /// Looks at every status and returns the hardest target: the highest requiredAmount for
    /// Ascending, the lowest for Descending, and the first in list order for None. Returns null
    /// when the condition has no achievements.
    /// </summary>
    public Achievement GetLastAchievement(AchievementCondition requiredConditon)
    {
      List<Achievement> matchingAchievementList = new List<Achievement>();
      foreach (Achievement achievement in achievementsList)
      {
        if (achievement.condition == requiredConditon)
          matchingAchievementList.Add(achievement);
      }
      Achievement returnedAchievement = null;
      if (matchingAchievementList.Count == 0)
        return returnedAchievement;
      switch (requiredConditon.ordering)
      {
        case AchievementConditionOrdering.None:
          returnedAchievement = matchingAchievementList[0];
          break;
        case AchievementConditionOrdering.Ascending:
          matchingAchievementList.Sort((Achievement a, Achievement b) => -a.requiredAmount.CompareTo(b.requiredAmount));
          returnedAchievement = matchingAchievementList[0];
          break;
        case AchievementConditionOrdering.Descending:
          matchingAchievementList.Sort((Achievement a, Achievement b) => a.requiredAmount.CompareTo(b.requiredAmount));
          returnedAchievement = matchingAchievementList[0];
          break;
      }
      return returnedAchievement;
    }

    public List<Achievement> GetAchievements()
    {
      return achievementsList;
    }

    /// <summary>
    /// Returns the first achievement, in list order, whose reward is this item id, or null if none
    /// matches.
    /// </summary>
    public Achievement GetAchievementForItemId(string itemId)
    {
      Achievement returnedAchievement = null;
      foreach (Achievement achievement in achievementsList)
      {
        if (achievement.itemRewardId == itemId)
        {
          returnedAchievement = achievement;
          break;
        }
      }
      return returnedAchievement;
    }

    /// <summary>
    /// Candidates reward one of the given items, are not GaveUp, and are not yet Unlocked or New.
    /// The candidate with the highest GetRatio wins, and on a tie the earlier one stays. Returns
    /// null when there are no candidates.
    /// </summary>
    public Achievement GetMostRelevantAchievementForSlot(List<string> itemIds)
    {
      Achievement returnedAchievement = null;
      List<Achievement> achievementsForSlot = new List<Achievement>();
      foreach (Achievement achievement in achievementsList)
      {
        foreach (string itemId in itemIds)
        {
          if (achievement.itemRewardId == itemId && achievement.condition != AchievementCondition.GaveUp && achievement.status != AchievementStatus.Unlocked && achievement.status != AchievementStatus.New)
          {
            achievementsForSlot.Add(achievement);
            break;
          }
        }
      }
      foreach (Achievement achievementForSlot in achievementsForSlot)
      {
        if (returnedAchievement == null || (returnedAchievement.GetRatio() < achievementForSlot.GetRatio()))
        {
          returnedAchievement = achievementForSlot;
        }
      }

      return returnedAchievement;
    }

    public List<string> GetAchievementIdLong(List<string> achievementIds)
    {
      List<string> retList = new List<string>(achievementIds.Count);
      foreach (string id in achievementIds)
      {
        // Ids that match no condition are logged and left out, so the result can be shorter than
        // the input.
        try
        {
          retList.Add(GetAchievementIdLong(id));
        }
        catch (UnityException)
        {
          this.Log($"Skipping unknown achievement id {id}");
        }
      }
      return retList;
    }

    public string GetAchievementIdLong(string achievementId)
    {
      // Splits at the last underscore. For "Name_3", a prefix equal to a condition's Name is
      // returned unchanged, and one equal to a ShortName is rebuilt as that Name plus "_3". An id
      // with no underscore makes Substring throw an ArgumentOutOfRangeException, not a
      // UnityException.
      int splitIndex = achievementId.LastIndexOf('_');
      string conditionName = achievementId.Substring(0, splitIndex);
      string index = achievementId.Substring(splitIndex + 1, achievementId.Length - splitIndex - 1);

      foreach (AchievementCondition condition in AchievementCondition.All)
      {
        if (condition.Name == conditionName)
          return achievementId;
        if (condition.ShortName == conditionName)
          return condition.Name + "_" + index;
      }
      // The list overload catches this and skips the id.
      throw new UnityException("Could not find matching achievement id for " + achievementId + " " + conditionName + " " + index);
    }
  }
}
