/*
 * Holds one lazily created shared instance whose noReshuffleButton flag starts true.
 */
using Jalbelio.Base;
using UnityEngine;

public class MenuBarTowerStyle : BelriLin
{
    /// <summary>
    /// Private, so code outside the class reaches the object only through Instance.
    /// </summary>
    private MenuBarTowerStyle() { 
        noReshuffleButton = true;
    }
    public bool noReshuffleButton;

    private static MenuBarTowerStyle instance=null;
    public static MenuBarTowerStyle Instance
    {
        get
        {
            if (instance == null)
            {
                instance = new MenuBarTowerStyle();
            }
            return instance;
        }
    }
}
