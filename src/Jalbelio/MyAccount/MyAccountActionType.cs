namespace Jalbelio.MyAccount
{
    /// <summary>
    /// What the player does on the account screen: switch to the Facebook account or back, and
    /// the confirmations of both.
    /// </summary>
    public enum MyAccountActionType
    {
        Login,
        Logout,
        LoginConfirm,
        LogoutConfirm
    }

    /// <summary>
    /// How an account action was input.
    /// </summary>
    public enum MyAccountInputType
    {
        Open,
        SilentLogin,
        OldAccount,
        NewAccount,
        Confirm,
        Cancel,
        Close
    }
}
