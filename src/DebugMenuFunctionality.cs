/*
 * Runs a debug-build-only overlay. In Awake it subscribes to many event-bus messages, and each
 * handler either writes a value into infoFields or edits the DebugMenuTree of registered
 * functions, then sets the dirty flag. LateUpdate rebuilds the info text and the pooled button
 * list once per frame while dirty, after Start has run Init to locate the panels. Buttons call
 * executeDebugFunction, which invokes a leaf action or descends into a submenu, and back buttons
 * call GoBack; both mark the menu dirty so the next frame shows the new level.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Jalbelio.Analytics;
using Jalbelio.CIL;
using Jalbelio.DebugMenu;
using Jalbelio.Events;
using AlraVex;


public class DebugMenuFunctionality : MonoBehaviour
{
    /// <summary>
    /// Resolved by Init from fixed child indices of this object's hierarchy, so they are null until
    /// Start has run.
    /// </summary>
    Transform contentPanel;
    Transform debugFunctionsPanel;
    Transform infoPanel;

    Text infoPanelText;

    /// <summary>
    /// Only set when this object has at least seven children; while it is null, CurrentModal events
    /// change nothing.
    /// </summary>
    Text currentModalText;

    /// <summary>
    /// Assigned when the UserManager provider event arrives; the CIL document and sync handlers
    /// below read the player level through it.
    /// </summary>
    UserManager userManager;

    /// <summary>
    /// Holds the registered debug functions and the submenu currently shown; the Add, Remove and
    /// Clear handlers edit it and refreshDebugFunctions renders its current level.
    /// </summary>
    DebugMenuTree _debugFunctions = new DebugMenuTree();

    public GameObject InfoPanelLine;

    public GameObject DebugButton;

    public GameObject DebugButtonWithParam;

    /// <summary>
    /// Starts true so the first LateUpdate after Start builds both panels; every handler that
    /// changes shown data sets it, so several updates in one frame cost a single rebuild.
    /// </summary>
    private bool dirty = true;

    /// <summary>
    /// Keys are seeded with null so each one shows, for example as 'ShuffleID = ', before its value
    /// arrives; keys that are not listed, such as LoginTimes, are added later by
    /// updateInfoPanelFields. The DebugChannel entries use event type names because their handlers
    /// key on ev.GetType().Name.
    /// </summary>
    public Dictionary<string, string> infoFields = new Dictionary<string, string> {
        { "ShuffleID", null },
        { "ShuffleIDScenario", null },
        { "ShuffleIDType", null },
        { "DeviceLevel", null },
        { "LevelModifier", null },
        { "Paying(local)", null },
        { "Paying(CIL local)", null },
        { "Paying(CIL global)", null },
        { "" + typeof(Jalbelio.Events.DebugChannel.MagicBalance).Name, null },
        { "" + typeof(Jalbelio.Events.DebugChannel.DailyCooldown).Name, null },
        { "" + typeof(Jalbelio.Events.DebugChannel.Lifetime).Name, null },
        { "" + typeof(Jalbelio.Events.DebugChannel.NumPlayedGames).Name, null },
        { "" + typeof(Jalbelio.Events.DebugChannel.FTUEStep).Name, null },
        { "" + typeof(Jalbelio.Events.DebugChannel.TournamentWins).Name, null },
        { "" + typeof(Jalbelio.Events.DebugChannel.TournamentsPlayed).Name, null },
    };

    void Awake()
    {
        // Outside debug builds the object is deactivated and Awake returns before warming pools or
        // registering any listener, so none of the handlers below ever run.
        if (!Debug.isDebugBuild)
        {
            gameObject.SetActive(false);
            return;
        }

        // Warms the two pools that refreshDebugFunctions spawns from: 40 plain buttons and 20 with
        // a parameter field.
        PoolManager.WarmPool(DebugButton, 40);
        PoolManager.WarmPool(DebugButtonWithParam, 20);

        var bus = EventBus.Instance;
        IEventBus playerBus = null;

        // Once a UserManager is provided, this handler keeps it, subscribes to the player's own
        // bus for 'level' and 'level_modifier' property changes, and seeds DeviceLevel,
        // LevelModifier, the local paying status and the login times with their current values.
        EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<UserManager>>(this, (ev) =>
        {
            userManager = ev.instance;

            playerBus = userManager.userPlayer.myBus;
            playerBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<int>>(this, (evUpdate) =>
            {
                if (evUpdate.name == "level")
                {
                    updateInfoPanelFields("DeviceLevel", userManager.userPlayer.GetLevel().ToString());
                }

            });
            updateInfoPanelFields("DeviceLevel", userManager.userPlayer.GetLevel().ToString());

            playerBus.AddListener<Jalbelio.Events.PrivateChannel.PropertyUpdate<int>>(this, (evUpdate) =>
            {
                if (evUpdate.name == "level_modifier")
                {
                    updateInfoPanelFields("LevelModifier", evUpdate.newValue.ToString());
                }

            });
            // LevelModifier starts at 0 here; later values come only from the level_modifier
            // property update registered above.
            updateInfoPanelFields("LevelModifier", "0");

            updateInfoPanelFields("Paying(local)", userManager.GetLocalDataPayingStatus().ToString());

            updateInfoPanelFields("LoginTimes", userManager.loginTimesManager.LastLoginTimesString);
            EventBus.Instance.AddListener<PlayerPropertiesChannel.LoginTimesUpdated>(this, (e) =>
            {
                updateInfoPanelFields("LoginTimes", e.loginTimes);
            });

        });

        // The argument true gives the CIL local paying status and false the global one; both are
        // filled once a CILManager is provided.
        EventBus.Instance.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<CILManager>>(this, (ev) =>
        {
            updateInfoPanelFields("Paying(CIL local)", ev.instance.GetPayingStatus(true).ToString());
            updateInfoPanelFields("Paying(CIL global)", ev.instance.GetPayingStatus(false).ToString());
        });

        // DebugMenuRefresher publishes this from OnEnable, so setting dirty makes the next
        // LateUpdate redraw the panels after the menu is shown again.
        bus.AddListener<Jalbelio.Events.DebugChannel.EnabledMenu>(this, (ev) =>
        {
            dirty = true;
        });

        // Answers with the action list of the tree's current level, not the whole tree, through
        // the callback carried in the event.
        bus.AddListener<Jalbelio.Events.DebugChannel.GetAllFunctions>(this, (ev) =>
        {
            ev.callback(_debugFunctions.GetActionList());
        });

        bus.AddListener<Jalbelio.Events.DebugChannel.ShuffleModelData>(this, (ev) =>
        {
            updateInfoPanelFields("ShuffleID", ev.value.GetValue().ToString());
            updateInfoPanelFields("ShuffleIDScenario", ev.value.GetScenario());
            updateInfoPanelFields("ShuffleIDType", ev.value.GetShuffleType().ToString());
        });

        bus.AddListener<PlayerPropertiesChannel.PayingStatusPropertyUpdate>(this, (ev) =>
        {
            updateInfoPanelFields("Paying(local)", ev.newValue.ToString());
        });

        // The seven counter events share one pattern: the event type's name is the info key, which
        // matches the entries seeded in infoFields.
        bus.AddListener<Jalbelio.Events.DebugChannel.MagicBalance>(this, (ev) =>
        {
            updateInfoPanelFields(ev.GetType().Name, ev.value.ToString());
        });

        bus.AddListener<Jalbelio.Events.DebugChannel.DailyCooldown>(this, (ev) =>
        {
            updateInfoPanelFields(ev.GetType().Name, ev.value.ToString());
        });

        bus.AddListener<Jalbelio.Events.DebugChannel.Lifetime>(this, (ev) =>
        {
            updateInfoPanelFields(ev.GetType().Name, ev.value.ToString());
        });

        bus.AddListener<Jalbelio.Events.DebugChannel.NumPlayedGames>(this, (ev) =>
        {
            updateInfoPanelFields(ev.GetType().Name, ev.value.ToString());
        });

        bus.AddListener<Jalbelio.Events.DebugChannel.FTUEStep>(this, (ev) =>
        {
            updateInfoPanelFields(ev.GetType().Name, ev.value.ToString());
        });

        bus.AddListener<Jalbelio.Events.DebugChannel.TournamentWins>(this, (ev) =>
        {
            updateInfoPanelFields(ev.GetType().Name, ev.value.ToString());
        });

        bus.AddListener<Jalbelio.Events.DebugChannel.TournamentsPlayed>(this, (ev) =>
        {
            updateInfoPanelFields(ev.GetType().Name, ev.value.ToString());
        });

        // TowerSeed is not seeded in infoFields, so its key is added the first time this event
        // arrives.
        bus.AddListener<Jalbelio.Events.DebugChannel.TowerSeed>(this, (ev) =>
        {
            updateInfoPanelFields(ev.GetType().Name, ev.towerSeed.ToString());
        });

        // Builds 'total(base±round±dynamic)' and shows it under DeviceLevel in place of the plain
        // level; for example, total 12, base 10, roundModifier -1 and dynamicModifier 3 give
        // '12(10-1+3)', and a negative modifier keeps its own minus sign.
        bus.AddListener<Jalbelio.Events.DebugChannel.AILevel>(this, (ev) =>
        {
            var str = ev.total + "(" + ev.baseValue;
            str += (ev.roundModifier < 0) ? ev.roundModifier.ToString() : "+" + ev.roundModifier;
            str += (ev.dynamicModifier < 0) ? ev.dynamicModifier.ToString() : "+" + ev.dynamicModifier + ")";
            updateInfoPanelFields("DeviceLevel", str);
        });

        // A non-null toggle flips the label's visibility and a non-empty modalName replaces its
        // text; the two checks are independent, so one event can do both.
        bus.AddListener<Jalbelio.Events.DebugChannel.CurrentModal>(this, (ev) =>
        {
            if (currentModalText != null)
            {
                if (ev.toggle != null)
                {
                    currentModalText.gameObject.SetActive(!currentModalText.gameObject.activeSelf);
                }

                if (!string.IsNullOrEmpty(ev.modalName))
                {
                    currentModalText.text = ev.modalName;
                }
            }
        });

        // These four handlers edit the tree and set dirty so the button list is rebuilt; names are
        // '/'-separated menu paths that DebugMenuTree splits into levels.
        bus.AddListener<Jalbelio.Events.DebugChannel.AddDebugFunction>(this, (ev) =>
       {
           _debugFunctions.Add(ev.name, ev.function);
           dirty = true;
       });
        bus.AddListener<Jalbelio.Events.DebugChannel.AddDebugFunctionWithParam>(this, (ev) =>
       {
           _debugFunctions.Add(ev.name, ev.functionWithParam, ev.defaultParamvalue);
           dirty = true;
       });
        bus.AddListener<Jalbelio.Events.DebugChannel.RemoveDebugFunction>(this, (ev) =>
       {
           _debugFunctions.Remove(ev.name);
           dirty = true;
       });
        bus.AddListener<Jalbelio.Events.DebugChannel.ClearAllDebugFunctions>(this, (ev) =>
       {
           _debugFunctions.Clear();
           dirty = true;
       });

        // Shows every cross-promotion parameter in one brace-wrapped line, keyed by the event type
        // name.
        bus.AddListener<Jalbelio.Events.DebugChannel.CrossPromoParams>(this, (e) =>
        {
            var str = "{hasFb = " + e.hasFacebook + " magicQty = " + e.magicQty + " diamondsQty = " + e.diamondsQty + " pStatus = " + e.payingStatus + " aiLvl = " + e.aiLevel + " deviceType = " + e.deviceType + " lifetime = " + e.lifetime + "}";
            updateInfoPanelFields(e.GetType().Name, str);
        });

        // After a CIL document update or a sync finishes, both paying statuses and the player
        // level are read again so the panel shows values from the new data.
        bus.AddListener<Jalbelio.CIL.CilEventChannel.DocumentUpdate>(this, (e) =>
        {
            updateInfoPanelFields("Paying(CIL local)", e.cilManager.GetPayingStatus(true).ToString());
            updateInfoPanelFields("Paying(CIL global)", e.cilManager.GetPayingStatus(false).ToString());
            updateInfoPanelFields("DeviceLevel", userManager.userPlayer.GetLevel().ToString());
        });

        bus.AddListener<Jalbelio.CIL.CilEventChannel.SyncFinished>(this, (e) =>
        {
            updateInfoPanelFields("Paying(CIL local)", e.cilManager.GetPayingStatus(true).ToString());
            updateInfoPanelFields("Paying(CIL global)", e.cilManager.GetPayingStatus(false).ToString());
            updateInfoPanelFields("DeviceLevel", userManager.userPlayer.GetLevel().ToString());
        });

        // After an identity switch, a further provider listener is registered that re-reads the
        // CIL paying statuses and the level from the CILManager it is given.
        bus.AddListener<CilEventChannel.IdentitySwitchFinished>(this, (e) =>
        {
            bus.AddListener<Jalbelio.Events.StickyChannel.ProviderRequestAsync<CILManager>>(this, (ev) =>
            {
                updateInfoPanelFields("Paying(CIL local)", ev.instance.GetPayingStatus(true).ToString());
                updateInfoPanelFields("Paying(CIL global)", ev.instance.GetPayingStatus(false).ToString());
                updateInfoPanelFields("DeviceLevel", userManager.userPlayer.GetLevel().ToString());
            });
        });

        // The key carries its own ' : ', so this line reads 'Next notif :  = ' followed by the
        // time.
        bus.AddListener<Jalbelio.Notifications.NotificationsChannel.NotificationCreated>(this, (e) =>
        {
            updateInfoPanelFields("Next notif : ", e.notificationTime);
        });
    }

    /// <summary>
    /// Init walks the UI hierarchy, so it runs in Start, after the Awake listeners are already
    /// registered.
    /// </summary>
    void Start()
    {
        if (!Debug.isDebugBuild)
            return;

        Init();
    }

    void LateUpdate()
    {
        if (!Debug.isDebugBuild)
            return;

        // dirty is cleared only after a rebuild, so updates made while the object is inactive stay
        // pending until it is active again.
        if (gameObject.activeSelf)
        {
            if (dirty)
            {
                refreshInfoPanel();
                refreshDebugFunctions();

                dirty = false;
            }
        }
    }

    void Init()
    {
        // Assumes a fixed hierarchy: the first child of this object's third child is the content
        // panel, whose child 0 is the info panel (with its text in its first child) and whose
        // child 1 holds the buttons.
        contentPanel = gameObject.transform.GetChild(2).GetChild(0);
        debugFunctionsPanel = contentPanel.GetChild(1);
        infoPanel = contentPanel.GetChild(0);
        infoPanelText = infoPanel.GetChild(0).GetComponent<Text>();

        // The modal label is optional and is looked up only when child index 6 exists.
        if (transform.childCount >= 7)
        {
            currentModalText = transform.GetChild(6).GetComponent<Text>();
        }
    }

    void updateInfoPanelFields(string key, string value)
    {
        // The indexer both overwrites seeded keys and adds new ones, so any key string can be used
        // here.
        infoFields[key] = value;
        dirty = true;
    }

    void refreshInfoPanel()
    {
        if (!gameObject.activeSelf)
            return;

        // Covers a refresh that runs before Start has called Init.
        if (infoPanelText == null)
        {
            Init();
        }

        // The text is rebuilt from scratch on each refresh, one 'key = value' line per field in
        // dictionary enumeration order; a null value prints as nothing after the equals sign.
        infoPanelText.text = string.Empty;
        foreach (var keyValue in infoFields)
        {
            infoPanelText.text += keyValue.Key + " = " + keyValue.Value + "\n";
        }
    }

    void refreshDebugFunctions()
    {
        if (!gameObject.activeSelf || debugFunctionsPanel == null)
            return;

        // Children are copied to a list first, so releasing them cannot disturb the iteration over
        // debugFunctionsPanel.
        List<GameObject> childsToDelete = new List<GameObject>();
        foreach (Transform child in debugFunctionsPanel)
        {
            childsToDelete.Add(child.gameObject);
        }

        foreach (GameObject button in childsToDelete)
        {
            PoolManager.ReleaseObject(button.gameObject);
            button.name = "DebugButton recycled";
            // Pooled buttons keep their onClick listeners, so they are cleared here to stop an old
            // action firing from a reused button (released buttons are inactive, hence true).
            button.GetComponentInChildren<Button>(true).onClick.RemoveAllListeners();
        }

        // Below the root, a back button opens the list, and a second one is added after the
        // entries further down.
        if (!_debugFunctions.IsAtRoot())
        {
            GameObject backButton = PoolManager.SpawnObject(DebugButton);
            backButton.name = "Top Back Button";
            // The label Text sits on the spawned button's last child, and the entry buttons below
            // use the same layout.
            backButton.transform.GetChild(backButton.transform.childCount - 1).GetComponent<Text>().text = "← Back";
            backButton.transform.SetParent(debugFunctionsPanel);
            backButton.transform.localScale = new Vector3(1, 1, 1);
            backButton.GetComponentInChildren<Button>().onClick.AddListener(GoBack);
        }

        // Each child of the current node becomes one button; nodes with a parameter get the
        // input-field prefab, pre-filled with their default value.
        List<DebugMenuTreeNode> _debugFunctionsNodes = _debugFunctions.GetActionNodes();
        if (_debugFunctionsNodes != null)
        {
            foreach (DebugMenuTreeNode node in _debugFunctionsNodes)
            {
                var tempNode = node;
                var key = node.name;
                GameObject buttonObject;
                Button button;
                if (tempNode.HasParameter())
                {
                    buttonObject = PoolManager.SpawnObject(DebugButtonWithParam);
                    button = buttonObject.GetComponentInChildren<Button>();
                    InputField inputComponent = buttonObject.GetComponentInChildren<InputField>();
                    inputComponent.text = tempNode.GetDefaultParameter();
                    // The input field is read when the button is clicked, so text typed after the
                    // rebuild is what reaches the action.
                    button.onClick.AddListener(() => { 
                        executeDebugFunction(tempNode, inputComponent.text); 
                    });
                }
                else
                {
                    buttonObject = PoolManager.SpawnObject(DebugButton);
                    button = buttonObject.GetComponentInChildren<Button>();
                    button.onClick.AddListener(() => { executeDebugFunction(tempNode); });
                }

                buttonObject.name = " Button";
                button.transform.GetChild(button.transform.childCount - 1).GetComponent<Text>().text = key;
                buttonObject.transform.SetParent(debugFunctionsPanel);
                // SetParent keeps world scale by default, so the local scale is reset to 1 to undo
                // any scaling taken on from the parent.
                buttonObject.transform.localScale = new Vector3(1, 1, 1);                
            }

            if (!_debugFunctions.IsAtRoot())
            {
                GameObject backButton = PoolManager.SpawnObject(DebugButton);
                backButton.name = "Bottom Back Button";
                backButton.transform.GetChild(backButton.transform.childCount - 1).GetComponent<Text>().text = "← Back";
                backButton.transform.SetParent(debugFunctionsPanel);
                backButton.transform.localScale = new Vector3(1, 1, 1);
                backButton.GetComponentInChildren<Button>().onClick.AddListener(GoBack);
            }
        }
    }

    void executeDebugFunction(DebugMenuTreeNode node, string param = null)
    {
        // A node with an action is a leaf and is invoked with the typed parameter, or null for
        // plain buttons; a node without one is a submenu, so the tree descends into it and the
        // next LateUpdate lists its children.
        if (node.HasAction())
        {
            node.InvokeAtion(param);
        }
        else
        {
            _debugFunctions.Select(node.name);
            dirty = true;
        }
    }

    /// <summary>
    /// Moves the tree one level up, which it ignores at the root; dirty makes the next LateUpdate
    /// redraw the list.
    /// </summary>
    void GoBack()
    {
        _debugFunctions.GoBack();
        dirty = true;
    }
}
