/*
 * Handles the slot channel's attach and detach events: it finds a target slot, clears what the
 * slot held, parents the new content, resets its transform and announces the result through
 * AfterAttach. Slots are found either by label under a parent or the "MHNavManager" object, or by
 * child name under a per-layer holder, where missing ones are created. Content is accepted only
 * when the slot and the insertable share at least one label; otherwise the new object is cleared
 * and an exception thrown. Start registers the handlers before publishing Ready.
 */
using System.Collections.Generic;
using System.Linq;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using Jalbelio.UI;
using UnityEngine;

public class SlotManager : LanmeLia
{
    /// <summary>
    /// Found by name on the first lookup that needs it and reused afterwards; it is the default
    /// root for label searches and layer canvases.
    /// </summary>
    GameObject MHNavManagerGO;

    /// <summary>
    /// Maps a layer's ToString text to its resolved holder object; an entry is added on the first
    /// lookup of each layer and returned directly later.
    /// </summary>
    Dictionary<string, GameObject> layerObjects = new Dictionary<string, GameObject>();
    // Use this for initialization
    void Start()
    {
        base.Start();

        eventBus.AddListener<SlotChannel.AttachPrefab>(this, onAttachPrefab);
        eventBus.AddListener<SlotChannel.DetachPrefab>(this, onDetachPrefab);
        eventBus.AddListener<SlotChannel.AttachGameObject>(this, onAttachGameObject);
        eventBus.AddListener<SlotChannel.ForceAttachGameObject>(this, onForceAttachGameObject);
        eventBus.AddListener<SlotChannel.AttachModal>(this, atAttachModal);
        eventBus.AddListener<SlotChannel.DetachModal>(this, atDetachModal);
        // Ready goes out only after the six handlers above are registered.
        eventBus.Publish(new SlotChannel.Ready());
        EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<SlotManager>(this));
    }
    void onDetachPrefab(SlotChannel.DetachPrefab prefabEvent)
    {
        GameObject toSlot = FindSlotByName(prefabEvent.slotName, prefabEvent.parent);
        GameObjectHelper.ClearChildren(toSlot.transform);
    }
    void onAttachGameObject(SlotChannel.AttachGameObject attachEvent)
    {
        // This handler moves an existing object into the slot instead of instantiating one.
        GameObject attachedObject = attachEvent.insertable.gameObject;

        if (attachedObject == null)
        {
            throw new UnityException("Missing GameObject");
        }

        GameObject toSlot = FindSlotByName(attachEvent.slotName);
        if (toSlot == null)
        {
            throw new UnityException("Missing slot GO " + attachEvent.slotName);
        }

        Slot slotInToSlot = toSlot.GetComponent<Slot>();

        // Fits is true when any slot label equals any insertable label; slot labels
        // {"TopView","Main"} and insertable labels {"TopView"} fit, {"Left"} does not.
        if (slotInToSlot != null && slotInToSlot.Fits(attachEvent.insertable))
        {
            // Clearing first leaves the new content as the slot's only child.
            GameObjectHelper.ClearChildren(toSlot.transform);
            attachedObject.transform.SetParent(toSlot.transform);
            GameObjectHelper.ResetLocalPositionScaleRotation(attachedObject);
            attachedObject.name = attachEvent.insertable.name;
            // Publishes the slots inside the attached object so watchers can fill them, then fires
            // the receiving slot's AtAttached.
            AfterAttach(attachedObject, attachEvent.slotName);
        }
        else
        {
            // On a mismatch the passed object is cleared before the exception is thrown.
            GameObjectHelper.Clear(attachedObject);
            if (slotInToSlot == null || attachEvent.insertable == null)
            {
                throw new UnityException("No Slot Component on " + toSlot.name);
            }

            throw new UnityException("Slot with labels: " + slotInToSlot + " does not fit " + attachEvent.insertable);
        }
    }
    

    protected void onForceAttachGameObject(SlotChannel.ForceAttachGameObject e)
    {
        // Called for its side effect: the layer overload creates a slot named and labelled
        // slotName under the layer holder when none exists, and onAttachGameObject then searches
        // for that label.
        var toSlot = FindSlotByName(e.slotName, e.layer);
        // The prefab is instantiated here, so onAttachGameObject moves this fresh instance.
        GameObject go = Object.Instantiate(ResourceLoader.LoadPrefab(e.featureSlug, e.resourceSlug));
        Insertable i = go.GetComponent<Insertable>();

        onAttachGameObject(new SlotChannel.AttachGameObject(i, e.slotName));
        if (e.callback != null)
        {
            // The callback receives the instance only if the attach above did not throw.
            e.callback.Invoke(go);
        }
    }

    void onAttachPrefab(SlotChannel.AttachPrefab prefabEvent)
    {
        if (prefabEvent.insertable == null)
        {
            throw new UnityException("AttachPrefab but insertable is null");
        }
        GameObject go;
        // Pooled spawning replaces a new instance when the event asks for it.
        if (prefabEvent.fromPoolManager)
        {
            go = PoolManager.SpawnObject(prefabEvent.insertable.gameObject);
        }
        else
        {
            go = Object.Instantiate(prefabEvent.insertable.gameObject);
        }

        // searchInParent narrows the label search to that object's children; null falls back to
        // the nav manager object.
        GameObject toSlot = FindSlotByName(prefabEvent.slotName, prefabEvent.searchInParent);

        if (toSlot == null)
        {
            throw new UnityException("Cannot attach prefab, no slot found " + prefabEvent.slotName);
        }

        Slot slotInToSlot = toSlot.GetComponent<Slot>();
        if (slotInToSlot != null && slotInToSlot.Fits(prefabEvent.insertable))
        {
            GameObjectHelper.ClearChildren(toSlot.transform);
            go.transform.SetParent(toSlot.transform);
            GameObjectHelper.ResetLocalPositionScaleRotation(go);
            // For the slug-based constructors this names the instance after the prefab slug.
            go.name = prefabEvent.prefabPath;
            AfterAttach(go, prefabEvent.slotName);
            if (prefabEvent.callback != null)
            {
                // The callback runs after AfterAttach, so watchers have already seen the new child
                // slots.
                prefabEvent.callback.Invoke(go);
            }
        }
        else
        {
            // The instance created above is cleared before the exception is thrown.
            GameObjectHelper.Clear(go.gameObject);
            if (slotInToSlot == null)
            {
                throw new UnityException("No Slot Component on " + toSlot.name);
            }

            throw new UnityException("Slot with labels: " + slotInToSlot + " does not fit " + prefabEvent.insertable);
        }
    }

    

    
    void atAttachModal(SlotChannel.AttachModal modalEvent)
    {
        // Modal slots come from the layer overload, so a missing slot is created on demand under
        // the screen's layer holder.
        GameObject toModalSlot = FindSlotByName(modalEvent.slotName, modalEvent.screen.screenType);
        Slot slotInToSlot = toModalSlot.GetComponent<Slot>();

        if (slotInToSlot == null)
        {
            throw new UnityException("onAttachModal Missing slot " + modalEvent.slotName + " from scene");
        }

        if (slotInToSlot.Fits(modalEvent.insertable))
        {
            // Any earlier modal in this slot, frame included, is removed before the new one is
            // built.
            GameObjectHelper.ClearChildren(toModalSlot.transform);
            
            // The frame comes from a shared base modal prefab; the insertable's own prefab becomes
            // its content.
            GameObject modalInstance = Object.Instantiate(ResourceLoader.LoadPrefab("MHModal", "modal_base"));

            if (modalInstance == null)
            {
                throw new UnityException("onAttachModal Cannot instantiate insertable.modalPrefab");
            }                

            // Making both the frame and its slot last siblings draws them above their siblings in
            // the UI.
            modalInstance.transform.SetParent(toModalSlot.transform);
            modalInstance.transform.SetAsLastSibling();
            toModalSlot.transform.SetAsLastSibling(); 

            GameObject modalContent = Object.Instantiate(modalEvent.insertable.gameObject);
            if (modalContent == null)
            {
                throw new UnityException("onAttachModal Cannot instantiate modalEvent.insertable");
            }            

            ModalViewModel mm = modalInstance.GetComponent<ModalViewModel>();
            // Options come from the content's ModalInsertable, so the content prefab must carry
            // one; the slot name tells the frame its layer.
            mm.Init(modalContent.GetComponent<ModalInsertable>().modalOptions, toModalSlot.name); //inserted modalView needs its layer
            mm.screen = modalEvent.screen;
            mm.node = modalEvent.node;
            GameObjectHelper.ResetLocalPositionScaleRotation(modalInstance, true);
            
            if (modalEvent.customSetup != null)
            {
                // customSetup sees the content before AttachModal runs and before it is parented
                // into the frame.
                modalEvent.customSetup(modalContent);
            }
            
            

            ModalInsertable modalInsertable = modalContent.GetComponent<ModalInsertable>();
            modalInsertable.AttachModal(mm);

            // Content is placed under the frame's content object rather than directly in the slot.
            modalContent.transform.SetParent(mm.myContentGO.transform);
            modalContent.transform.SetAsLastSibling();
            // The modal attach event goes out on the model's bus only after the content sits
            // inside the frame.
            mm.GetModel().myBus.Publish(new ModalChannel.AtModalAttach(mm));
            GameObjectHelper.ResetLocalPositionScaleRotation(modalContent, true);

            // The callback is invoked without a null check, so AttachModal needs a non-null
            // callback.
            modalEvent.callback(mm.GetModel(), mm);

            // AfterAttach runs on the content, so watchers see the slots inside the content.
            AfterAttach(modalContent, modalEvent.slotName);
            Log("SlotManager NTVM", "AttachedModal - ", modalContent.gameObject.name);
        }
        else
        {
            throw new UnityException("Slot with labels: " + slotInToSlot + " does not fit " + modalEvent.insertable);
        }
    }

    void atDetachModal(SlotChannel.DetachModal modalEvent)
    {
        GameObject toModalSlot = FindSlotByName(modalEvent.slotName, modalEvent.screen.screenType);
        Slot slotInToSlot = toModalSlot.GetComponent<Slot>();
        
        if (slotInToSlot == null)
        {
            throw new UnityException("atDetachModal Missing slot " + modalEvent.slotName + " from scene");
        }
        
        // The first ModalViewModel under the slot is the frame built by atAttachModal.
        ModalViewModel modalViewModelHolder = toModalSlot.transform.GetComponentInChildren<ModalViewModel>();
        if (modalViewModelHolder == null)
        {
            throw new UnityException("atDetachModal Missing modal in slot " + modalEvent.slotName + " from scene");
        }
        Log("SlotManager NTVM", "DeatchModal - ", modalViewModelHolder.modalContent.gameObject.name, modalEvent.destroyImmediately.ToString());
        // Clearing the slot removes the frame and its content together; destroyImmediately is
        // passed through unchanged.
        GameObjectHelper.ClearChildren(toModalSlot.transform, modalEvent.destroyImmediately);
    }

    /// <summary>
    /// Scans every Slot under the parent, inactive ones included, and matches slotName against each
    /// label list. With duplicates an error is logged and the last match wins; unlabelled slots log
    /// a warning; no match returns null.
    /// </summary>
    public GameObject FindSlotByName(string slotName, GameObject parent=null)
    {
        if (parent == null)
        {
            if (MHNavManagerGO == null)
            {
                MHNavManagerGO = GameObject.Find("MHNavManager");
            }
            parent = MHNavManagerGO;
        }

        List<Slot> slots =  new List<Slot>(parent.GetComponentsInChildren<Slot>(true));
        GameObject resultSlot = null;
        foreach (Slot slot in slots)
        {
            if (slot.labels != null && slot.labels.Length > 0)
            {
                if (new List<string>(slot.labels).Contains(slotName))
                {
                    if (resultSlot != null)
                    {
                        Debug.LogError("Duplicate slot found on scene: " + slotName + ", a bug will certainly occur." + slot.gameObject.name + "&" + resultSlot.gameObject.name);
                    }

                    resultSlot = slot.gameObject;
                }
            }
            else
            {
                Logger.Warn("Found Slot without labels on " + slot.name);
            }
        }
        return resultSlot;
    }

    /// <summary>
    /// Resolves the holder for the child named "Canvas" plus the layer's ToString text. If that
    /// child is not directly under the nav manager, it is searched under the scaled holder of the
    /// nav manager's CustomCanvasScaler; if it is a direct child with its own CustomCanvasScaler,
    /// that scaler's scaled holder is used; otherwise the canvas itself.
    /// </summary>
    private GameObject FindLayerObject(ScreenType layer)
    {
        GameObject go = null;
        string layerString = layer.ToString();
        if(MHNavManagerGO == null)
        {
            MHNavManagerGO = GameObject.Find("MHNavManager");
        }

        // A cached layer returns before any hierarchy search.
        if(layerObjects.ContainsKey(layerString)) { return layerObjects[layerString] ; }
            GameObject layerObject = null;
            if(MHNavManagerGO.transform.Find("Canvas" + layerString) == null)
            {
                var canvasScaler = (MHNavManagerGO.GetComponent(typeof(CustomCanvasScaler)) as CustomCanvasScaler) ;
                GameObject scaledHolderGO = canvasScaler.GetScaledHolder();
                go = scaledHolderGO.transform.Find("Canvas" + layerString).gameObject;
            }
            else
            {
                layerObject = MHNavManagerGO.transform.Find("Canvas" + layerString).gameObject;
                 if(layerObject.GetComponent(typeof(CustomCanvasScaler)) != null)
                 {
                    go = (layerObject.GetComponent(typeof(CustomCanvasScaler)) as CustomCanvasScaler).GetScaledHolder();
                 }
                
                else
                {
                    go = layerObject;
                }
            }
            layerObjects.Add(layer.ToString(), go);
            return go;
        
    }

    /// <summary>
    /// Matches slotName against direct child names of the layer holder, not labels. When absent, a
    /// modal_slot instance is created, parented, named and given slotName as first label, so label
    /// searches also find it; the prefab's labels array must hold at least one entry.
    /// </summary>
    public GameObject FindSlotByName(string slotName, ScreenType layer)
    {
        GameObject layerObject = FindLayerObject(layer);
        var x = layerObject.transform.Find(slotName);
        GameObject resultSlot;
        if(x == null)
        {
            resultSlot = Object.Instantiate(ResourceLoader.LoadPrefab("MHModal", "modal_slot"));
            resultSlot.transform.SetParent(layerObject.transform);
            resultSlot.name = slotName;
            resultSlot.GetComponent<Slot>().labels[0] = slotName;
            GameObjectHelper.ResetLocalPositionScaleRotation (resultSlot, true);
        }
        else resultSlot = x.gameObject;
        return resultSlot;
    }

    void AfterAttach(GameObject attachedGameObject, string slotName)
    {
        // GetComponentsInChildren includes the attached object itself and inactive children.
        List<Slot> list = new List<Slot>(attachedGameObject.GetComponentsInChildren<Slot>(true));

        if (enabledLogging) {
            // Builds one "name = [a,b,] " entry per slot, or "null" when there are none.
            string text = list.Count == 0 ? "null" : string.Empty;
            foreach (Slot item in list) {
                text = text + item.gameObject.name + " = [";
                string[] labels = item.labels;
                foreach (string value in labels) {
                    text = text + value + ",";
                }
                text += "] ";
            }

            this.Log("SlotManager", attachedGameObject.name + " AfterAttach found " + text);
        }
        eventBus.Publish(new SlotChannel.AfterAttach(attachedGameObject, slotName, list));
        // GetComponentInParent starts at the object itself, so this is the receiving slot unless
        // the attached object carries its own Slot.
        Slot componentInParent = attachedGameObject.GetComponentInParent<Slot>();
        if (componentInParent != null && componentInParent.AtAttached != null)
        {
            componentInParent.AtAttached.Invoke();
        }
    }

    void AfterDetach(GameObject detachedGameObject, string slotName)
    {
        
    }
    
}
