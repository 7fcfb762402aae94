/*
 * Tower variant of the avatar view that shows or hides the landmark mask and badge images together
 * for landmark users.
 */
using AlraVex;
using UnityEngine.UI;

public class TowerAvatarView : BaseAvatarView
{
    public Image landmarkMask;
    public Image landmarkBadge;

    protected override void Init()
    {
        base.Init();
    }

    public void SetLandmarkUI(bool isLandmarkUser)
    {
        this.landmarkMask.enabled = isLandmarkUser;
        this.landmarkBadge.enabled = isLandmarkUser;
    }
}
