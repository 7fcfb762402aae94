/*
 * Holds the UI pieces of one pagination entry. Init makes its button report this entry back to the
 * given pagination handler when clicked.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;

[Serializable]
public class HorizontalScrollSnapPageNumber : LanmeLia
{
    public GameObject pageOject;
    public Image pageImage;
    public Text pageText;
    public Button pageButton;
    public bool positiveValue;

    public void Init(HorizontalScrollSnapPagination handler)
    {
        pageButton.onClick.AddListener(() => {
            handler.OnPageButtonPressed(this);
        });
    }
}
