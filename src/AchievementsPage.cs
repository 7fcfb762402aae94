/*
 * Shows one page of achievement cells. The page waits for three provided services: the tower
 * manager office, the item storage and the achievement manager. When the manager first arrives, a
 * loader is shown, the fill is delayed, and then one cell is initialised per frame. Clear and
 * Release reset the loaded flag and release cell item objects one per frame. Becoming visible
 * queues the page's achievements as seen and announces the page number. The isDataLoaded flag
 * keeps a filled page from being filled again until it is released.
 */
using Jalbelio.Achievements;
using Jalbelio.Tower;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Analytics;
using Jalbelio.CollectibleItems;
using DG.Tweening;

public class AchievementsPage : HorizontalScrollSnapPage
{
  public GameObject achievementsContainer;
  public GameObject loader;
  public Text testPageText;
  public GameObject[] slots;

  private TowerCollectionKeeper boxesCollection;
  private TowerColorPalette blueprintPalette;
  private TowerManagerOffice towerManagerOffice;
  private TowerItemStorage itemStorage;

  public List<AchievementCell> achievementCells = new List<AchievementCell>();

  private List<Achievement> achievements = new List<Achievement>();

  private bool isDataLoaded = false;

  private AchievementManager achievementManager;

  public override void Clear(int newPageNumber)
  {
    // A page that was never filled ignores Clear, so its page number stays unchanged.
    if (!isDataLoaded) return;
    pageNumber = newPageNumber;
    Release();
  }

  public override void Init(int newPageNumber)
  {
    // Both lookups use slots.Length as the count, so the palette and box collection match the
    // number of slots.
    if (towerManagerOffice == null)
    {
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<TowerManagerOffice>>(this, delegate (StickyChannel.ProviderRequestAsync<TowerManagerOffice> ev)
      {
        towerManagerOffice = ev.instance;
        blueprintPalette = towerManagerOffice.GetRandomColorPaletteBasedOnWeight(slots.Length, TowerType.Default);
        boxesCollection = towerManagerOffice.GetRandomBoxesCollectionBasedOnWeight(slots.Length);
      });
    }

    if (itemStorage == null)
    {
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<CollectibleItemStorage<TowerCollectibleItem>>>(this, delegate (StickyChannel.ProviderRequestAsync<CollectibleItemStorage<TowerCollectibleItem>> e)
      {
        itemStorage = (TowerItemStorage)e.instance;
      });
    }

    // On the first arrival of the manager, waitForLoading is true, so the loader shows for 1.2 s
    // before filling. Later Init calls fill with a delay of 0 and the loader hidden.
    if (achievementManager == null)
    {
      EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<AchievementManager>>(this, (e) =>
      {
        achievementManager = e.instance;
        SetTheData(newPageNumber, true);
      });
    }
    else
    {
      SetTheData(newPageNumber);
    }
  }

  private void SetTheData(int newPageNumber, bool waitForLoading = false)
  {
    // Once filled, a page stays as it is until Release clears the flag.
    if (isDataLoaded) return;
    SetLoading(waitForLoading);
    float delay = waitForLoading ? 1.2f : 0;
    Sequence seq = DOTween.Sequence();
    seq.AppendInterval(delay);
    seq.AppendCallback(() =>
    {
      pageNumber = newPageNumber;
      StartCoroutine(FillPageWithData());
    });
    seq.Play();
  }

  public override void FillWithDataIfNotLoaded(int newPageNumber)
  {
    // Unlike SetTheData, this path shows no loader and adds no delay. It does nothing while the
    // manager is still missing.
    if (isDataLoaded == false && achievementManager != null)
    {
      pageNumber = newPageNumber;
      StartCoroutine(FillPageWithData());
    }
  }

  private void SetLoading(bool enabled)
  {
    loader.SetActive(enabled);
    achievementsContainer.SetActive(!enabled);
  }

  private IEnumerator FillPageWithData()
  {
    achievements = achievementManager.GetAchievementsForPage(pageNumber);
    // Every cell is hidden unless the page has exactly one achievement per cell. The loop below
    // then shows only the used cells. For example, with 6 cells and 4 achievements, cells 0–3 are
    // shown and cells 4–5 stay hidden. The page must not have more achievements than cells.
    foreach (AchievementCell cachedCell in achievementCells)
    {
      cachedCell.gameObject.SetActive(achievements.Count == achievementCells.Count);
    }
    for (int i = 0; i < achievements.Count; i++)
    {
      achievementCells[i].gameObject.SetActive(true);
      achievementCells[i].InitCell(achievements[i], itemStorage, blueprintPalette, boxesCollection);
      // Initialising one cell per frame spreads the setup cost across frames.
      yield return new WaitForEndOfFrame();
    }
    // The flag is set and the loader hidden only after every cell has been initialised.
    isDataLoaded = true;
    SetLoading(false);
  }

  private void OnBecameVisible()
  {
    if (this.achievementManager == null)
      return;
    // This only queues the ids. Their statuses change when the manager's SaveChanges runs.
    achievementManager.MarkAchievementsAsSeenFromPage(pageNumber);
    EventBus.Instance.Publish<AchievementChannel.AchievementPageBecameVisible>(new AchievementChannel.AchievementPageBecameVisible(this.pageNumber));
  }

  public override void Release()
  {
    achievements.Clear();
    isDataLoaded = false;
    // The list and flag are reset at once, but cell item objects are released one per frame.
    StartCoroutine(ReleaseItemObjects());
  }

  private IEnumerator ReleaseItemObjects()
  {
    foreach (AchievementCell cell in achievementCells)
    {
      cell.ReleaseItemObject();
      yield return new WaitForEndOfFrame();
    }
  }
}
