/*
 * One page of the recycled stats scroller, filled from MyStatsManager. Init either waits for the
 * manager through the sticky provider event and then loads after 0.8 seconds with the loader
 * showing, or loads at once. FillPageWithData fetches the page's stats and fills one cell per
 * entry, a frame apart, before hiding the loader. isDataLoaded blocks reloading until Clear or
 * Release resets it.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using Jalbelio.Events;
using Jalbelio.MyStats;
using UnityEngine;

public class MyStatsPage : HorizontalScrollSnapPage
{
    public GameObject achievementsContainer;
    public GameObject loader;

    public GameObject[] slots;

    private bool isDataLoaded = false;
    private MyStatsManager myStatsManager = null;
    
    public List<MyStatsCell> myStatsCells = new List<MyStatsCell>();

    private List<MyStatsDataObject> myStatsData = new List<MyStatsDataObject>();

    public override void Clear(int newPageNumber)
    {
        // Clearing a page whose data never finished loading changes nothing, not even pageNumber.
        if (!isDataLoaded)
        {
            return;
        }

        pageNumber = newPageNumber;
        Release();
    }

    public override void Init(int newPageNumber)
    {
        if (myStatsManager == null)
        {
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<MyStatsManager>>
                (this, (e) =>
                {
                    myStatsManager = e.instance;
                    SetTheData(newPageNumber, true);
                });
            return;
        }
        
        SetTheData(newPageNumber);
    }

    private void SetTheData(int newPageNumber, bool waitForLoading = false)
    {
        if (isDataLoaded)
        {
            return;
        }
        
        SetLoading(waitForLoading);

        // The 0.8 second delay applies only to the first load that waited for the manager.
        float showingDelay = waitForLoading ? 0.8f : 0f;

        var sequence = DOTween.Sequence();
        sequence.AppendInterval(showingDelay);
        sequence.AppendCallback(() =>
        {
            pageNumber = newPageNumber;
            StartCoroutine(FillPageWithData());
        });

        sequence.Play();
    }

    private IEnumerator FillPageWithData()
    {
        myStatsData = myStatsManager.GetStatsForPage(pageNumber);

        // A null result leaves the loader showing and isDataLoaded false, so a later
        // FillWithDataIfNotLoaded can try again.
        if (myStatsData == null)
        {
            SetLoading(true);
            yield break;
        }

        foreach (var cell in myStatsCells)
        {
            // With matching counts every cell stays active; otherwise all are hidden first. For
            // example, 5 cells and 3 entries hides all five, then the loop reactivates cells 0 to
            // 2.
            cell.gameObject.SetActive(myStatsData.Count == myStatsCells.Count);
        }

        for (int i = 0; i < myStatsData.Count; i++)
        {
            myStatsCells[i].gameObject.SetActive(true);
            myStatsCells[i].InitCell(myStatsData[i]);
            // Waiting for end of frame spreads cell initialisation across frames.
            yield return new WaitForEndOfFrame();
        }

        isDataLoaded = true;
        SetLoading(false);
    }

    private void SetLoading(bool enabled)
    {
        loader.SetActive(enabled);
        achievementsContainer.SetActive(!enabled);
    }

    public override void FillWithDataIfNotLoaded(int newPageNumber)
    {
        if (!isDataLoaded)
        {
            pageNumber = newPageNumber;
            StartCoroutine(FillPageWithData());
        }
    }

    public override void Release()
    {
        myStatsData.Clear();
        // Cell objects keep their current state; only the data list and the loaded flag reset.
        isDataLoaded = false;
    }
}
