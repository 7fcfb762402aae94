namespace Jalbelio.MHInput
{
    /// <summary>
    /// How a remote or keyboard button was used: let go after a short press, or held past the
    /// long-click time.
    /// </summary>
    public enum ButtonState
    {
        OnRelease,
        OnLongClick
    }
}
