/*
 * Wires the continue and quit buttons to the sibling NewGameMenuModal, calling Finish without
 * reset for continue and with reset for quit.
 */
using UnityEngine;
using UnityEngine.UI;
using Jalbelio.Base;
using Jalbelio.Events;
using static AlraVex.DrabeLia;
using Jalbelio.Tower;
using static Jalbelio.Tower.MenuBarChannel;

public class NewGameMenuViewModel : LanmeLia
{
    public Button continueButton;
    public Button quitButton;
    NewGameMenuModal myModal;
    // Start is called before the first frame update
    void Start()
    {
        base.Start();
        // The modal must sit on the same GameObject, or Continue and Quit will dereference null.
        myModal = GetComponent<NewGameMenuModal>();

        continueButton.onClick.AddListener(Continue);
        quitButton.onClick.AddListener(Quit);
    }

    public void Continue()
    {
        // Disabling both buttons first keeps a second click from calling Finish again.
        ToggleButtons(false);
        myModal.Finish(false);
        EventBus.Instance.Publish(new CloseNewGameContextMenu());
    }

    public void Quit()
    {
        ToggleButtons(false);
        myModal.Finish(true);
    }

    private void ToggleButtons(bool enabled)
    {
        continueButton.interactable = enabled;
        quitButton.interactable = enabled;
    }
}
