/*
 * Returns a Facebook button to PoolManager after making it interactable again, removing its click
 * listeners and restoring the name captured in Awake. Exceptions are logged, not rethrown.
 */
using System;
using Jalbelio.Base;
using UnityEngine;
using UnityEngine.UI;

public class FacebookButtonRecycler : LanmeLia, IPoolRelease
{
    private Button button;
    private string originalName;

    private void Awake()
    {
        if (string.IsNullOrEmpty(originalName))
        {
            originalName = gameObject.name;
        }
    }

    public void ReleaseObject()
    {
        try
        {
            // Unity's overloaded equality makes this compare equal to null once the component is
            // destroyed.
            if(this == null) {
                return;
            }

            if(button == null) {
                button = GetComponent<Button>();
            }

            if (button == null)
            {
                return;
            }
            button.interactable = true;
            button.onClick.RemoveAllListeners();
            gameObject.name = originalName;
            PoolManager.ReleaseObject(gameObject);
        }
        catch (Exception ex)
        {
            Debug.LogException(ex);
        }
    }
}
