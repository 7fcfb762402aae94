using System.Collections.Generic;  
using UnityEngine;  
using UnityEngine.UI;  
using System;  
using Jalbelio.Base;

/// <summary>
/// This is a moving horizontal pagination that will show you the current page and the rest of pages that you can go to.
/// It handles only a limited number of pages.
/// </summary>
public class HorizontalScrollSnapPagination : LanmeLia
{
    //Global elements of the game
    public Sprite defaultCircle;
    public Sprite selectedCircle;
    public Button back10Pages;
    public Button back1Page;
    public Button forward1Page;
    public Button forward10Pages;
    public List<PagesWrapper> allPages;

    //Current page of the pagination
    private int totalNumberOfPages;
    private int currentPage;
    private bool scrollLerping;

    //List of pages that are going to be shown and the shift between pages
    private List<HorizontalScrollSnapPageNumber> pages;
    private int gapsPageShift = 3;

    //Events
    public delegate void EventHandler(int page);
    public event EventHandler onPageChanged;

    //Pagination color in enbled/disable page
    public Color32 pageEnabledColor = new Color32(85, 81, 90, 255);
    public Color32 pageDisabledColor = new Color32(243, 194, 54, 255);

    /// <summary>
    /// Init the pagination when started
    /// </summary>
    /// <param name="currentPage">On what page to start</param>
    /// <param name="numberOfPages">Total number of pages</param>
    public void InitPages(int currentPage, int numberOfPages)
    {
        // Stored 1-based while callers pass a 0-based page; the event below converts back, so a
        // caller setting page 0 gets page 1 drawn and hears 0.
        this.currentPage = currentPage + 1;
        this.totalNumberOfPages = numberOfPages;
        SetActivePageButtons();
    }

    /// <summary>
    /// Set the pagination settigns depending on the number of pages
    /// </summary>
    public void SetActivePageButtons()
    {
        if (totalNumberOfPages <= 0)
        {
            Debug.LogError("Pagination will work if you have at least 1 page!");
            return;
        }
        
        // Entry k of allPages holds the circle layout for k+1 pages; the last entry doubles as the
        // collapsing layout once pages outnumber entries.
        if (totalNumberOfPages > allPages.Count) //more pages than allowed
        {
            SetMoveOneButtonsActive(true);
            SetMoveTenButtonsActive(true);
            pages = allPages[allPages.Count - 1].list;
        }
        else if (totalNumberOfPages == allPages.Count) //equal to allowed
        {
            SetMoveOneButtonsActive(false);
            SetMoveTenButtonsActive(false);
            pages = allPages[allPages.Count - 1].list;
        }
        else //less pages than allowed
        {
            SetMoveOneButtonsActive(false);
            SetMoveTenButtonsActive(false);
            pages = allPages[totalNumberOfPages - 1].list;
        }

        // Set each page enabled
        for (int i = 0; i < pages.Count; ++i)
        {
            pages[i].gameObject.SetActive(true);
        }
        // fromInit forces a full redraw even though currentPage already equals the target, so
        // circle texts and sprites are set on first show.
        ChangePageTo(currentPage, true, true);
        // Runs on every setup call, so each circle is wired again with this pagination.
        AddButtonActions();
    }

    private void SetMoveOneButtonsActive(bool active)
    {
        back1Page.gameObject.SetActive(active);
        forward1Page.gameObject.SetActive(active);
    }

    private void SetMoveTenButtonsActive(bool active)
    {
        back10Pages.gameObject.SetActive(active);
        forward10Pages.gameObject.SetActive(active);
    }

    /// <summary>
    /// Change the pagination
    /// </summary>
    /// <param name="newPageNumber">Scrollview to this page number</param>
    /// <param name="sendEvent">Should a event be sent to the scrollview</param>
    public void ChangePageTo(int newPageNumber, bool fromInit = false, bool sendEvent = true, bool ignoreScrollLerping = false)
    {
        // While the scroll is still lerping, requests are dropped unless the caller overrides, so
        // the indicator cannot run ahead of the list.
        if (scrollLerping && ignoreScrollLerping == false) return;

        if (fromInit == false && newPageNumber == currentPage)
        {
            return;
        }

        if (newPageNumber < 1 || newPageNumber > totalNumberOfPages)
        {
            return;
        }

        if (onPageChanged != null && sendEvent)
        {
            // Listeners always receive a 0-based page, one less than what the circles show.
            onPageChanged(newPageNumber - 1);
        }
        
        // Here every page has its own circle, so circle i simply shows number i.
        if (totalNumberOfPages <= allPages.Count) //static pagination (there aren't multiple gaps)
        {
            for (int i = 1; i <= pages.Count; ++i)
            {
                //Scroll pagination
                if (i == newPageNumber)
                {
                    SetPageEnabled(pages[i - 1], i.ToString());
                }
                else
                {
                    SetPageDisabled(pages[i - 1], i.ToString());
                }
            }
            currentPage = newPageNumber;
        }
        else
        {
            //dynamic pagination (we have gaps in some cases)
            if (newPageNumber <= pages.Count - 3) //rules for the start of pagination
            {
                for (int i = 0; i < pages.Count; ++i)
                {
                    //Scroll pagination
                    if (i + 1 == newPageNumber)
                    {
                        SetPageEnabled(pages[i], newPageNumber.ToString());
                        currentPage = newPageNumber;
                    }
                    else
                    {
                        string text = (i + 1).ToString();
                        // The ellipsis before the last circle is marked positive so pressing it
                        // jumps forward by gapsPageShift.
                        if (i == pages.Count - 2)
                        {
                            text = "...";
                        }
                        else if (i == pages.Count - 1)
                        {
                            text = totalNumberOfPages.ToString();
                        }

                        // The true flag marks every non-selected circle here as positive; only the
                        // ellipsis relies on it, since numbered circles are handled by their text.
                        SetPageDisabled(pages[i], text, true);
                    }
                }
            }
            else if (newPageNumber <= totalNumberOfPages && newPageNumber > totalNumberOfPages - (pages.Count - 3)) //rules for the end of pagination
            {
                SetPageDisabled(pages[0], "1");
                // This ellipsis is left non-positive, so pressing it jumps back by gapsPageShift.
                SetPageDisabled(pages[1], "...");
                // Fills from the last circle leftwards; i counts down from the final page number.
                for (int i = 0; i < pages.Count - 2; ++i)
                {
                    //Scroll pagination
                    if (totalNumberOfPages - i == newPageNumber)
                    {
                        SetPageEnabled(pages[pages.Count - 1 - i], newPageNumber.ToString());
                        currentPage = newPageNumber;
                    }
                    else
                    {
                        string text = (totalNumberOfPages - i).ToString();
                        //Default
                        SetPageDisabled(pages[pages.Count - 1 - i], text);
                    }
                }
            }
            else //rules for all the rest
            {
                // Middle region: first page, back ellipsis, the selected page with one neighbour
                // each side, forward ellipsis, last page. With 7 circles the neighbours sit at
                // indices 2, 3 and 4.
                SetPageDisabled(pages[0], "1");
                SetPageDisabled(pages[1], "...");

                //left side of selected circle
                SetPageDisabled(pages[pages.Count / 2 - 1], (newPageNumber - 1).ToString());

                //selected circle
                SetPageEnabled(pages[pages.Count / 2], newPageNumber.ToString());

                //right side of selected circle
                SetPageDisabled(pages[pages.Count / 2 + 1], (newPageNumber + 1).ToString());

                //near last circle
                SetPageDisabled(pages[pages.Count - 2], "...", true);
                //last circle
                SetPageDisabled(pages[pages.Count - 1], totalNumberOfPages.ToString());

                currentPage = newPageNumber;
            }
        }
    }

    /// <summary>
    /// Set a page enabled
    /// </summary>
    /// <param name="page">The page object</param>
    public void SetPageEnabled(HorizontalScrollSnapPageNumber page, string text, bool positiveValue = false)
    {
        // The selected circle is drawn larger, 90 against 70 for the others.
        page.pageOject.GetComponent<RectTransform>().sizeDelta = new Vector2(90, 90);
        page.pageImage.sprite = selectedCircle;
        page.pageText.text = text;
        page.pageText.color = pageEnabledColor;
        page.positiveValue = positiveValue;
    }

    /// <summary>
    /// Set a page disabled
    /// </summary>
    /// <param name="page">The page object</param>
    public void SetPageDisabled(HorizontalScrollSnapPageNumber page, string text, bool positiveValue = false)
    {
        page.pageOject.GetComponent<RectTransform>().sizeDelta = new Vector2(70, 70);
        page.pageImage.sprite = defaultCircle;
        page.pageText.text = text;
        page.pageText.color = pageDisabledColor;
        page.positiveValue = positiveValue;
    }

    /// <summary>
    /// Wait for the lerp to end before changing the pagination
    /// </summary>
    /// <param name="status">Is the scroll still lerping</param>
    public void SetScrollLerpingStatus(bool status)
    {
        scrollLerping = status;
    }

    /// <summary>
    /// Add page button action to all pages
    /// </summary>
    public void AddButtonActions()
    {
        if (pages != null && pages.Count > 0)
        {
            foreach (HorizontalScrollSnapPageNumber item in pages)
            {
                item.Init(this);
            }
        }
    }

    /// <summary>
    /// On page pressed go to it
    /// </summary>
    /// <param name="page">The page that was pressed</param>
    public void OnPageButtonPressed(HorizontalScrollSnapPageNumber page)
    {
        int pageValue = 0;

        // Numbered circles parse to their page; an ellipsis fails the parse and falls through to a
        // relative jump.
        if (int.TryParse(page.pageText.text, out pageValue))  //circles with a page number
        {
            ChangePageTo(pageValue);
        }
        else //circles with some text
        {
            if (page.positiveValue)
            {
                // Moves by gapsPageShift (3) in the direction the ellipsis marks, e.g. from page 4
                // to page 7.
                ChangePageTo(currentPage + gapsPageShift);
            }
            else
            {
                ChangePageTo(currentPage - gapsPageShift);
            }
        }
    }

    /// <summary>
    /// Go back ten pages, or to page 1 if there are fewer before
    /// </summary>
    public void Back_10_Pages()
    {
        // Clamps to page 1 instead of stepping past the start, so page 6 goes to 1.
        int back10 = currentPage - 10;
        if (back10 >= 1)
        {
            ChangePageTo(back10);
        }
        else
        {
            ChangePageTo(1);
        }
    }

    /// <summary>
    /// Go to one page before if there is one
    /// </summary>
    public void Back_1_Page()
    {
        // Does nothing on the first page.
        int back1 = currentPage - 1;
        if (back1 >= 1)
        {
            ChangePageTo(back1);
        }
    }

    /// <summary>
    /// Go forward ten pages, or to the last page if there are fewer after
    /// </summary>
    public void Forward_10_Pages()
    {
        // Clamps to the last page, so page 45 of 50 goes to 50.
        int forward10 = currentPage + 10;
        if (forward10 <= totalNumberOfPages)
        {
            ChangePageTo(forward10);
        }
        else
        {
            ChangePageTo(totalNumberOfPages);
        }
    }

    /// <summary>
    /// Go to one page forward if there is one
    /// </summary>
    public void Forward_1_Page()
    {
        // Does nothing on the last page.
        int forward1 = currentPage + 1;
        if (forward1 <= totalNumberOfPages)
        {
            ChangePageTo(forward1);
        }
    }

    /// <summary>
    /// Wrapper so Unity can serialize a list of lists in the Inspector.
    /// </summary>
    [Serializable]
    public class PagesWrapper
    {
        public List<HorizontalScrollSnapPageNumber> list;
    }
}
