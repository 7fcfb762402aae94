using System;

namespace Jalbelio.Modals
{
    /// <summary>
    /// Settings a modal content hands to the modal base (ModalViewModel.Init); none are read.
    /// </summary>
    [Serializable]
    public class ModalOptions
    {
    }
}
