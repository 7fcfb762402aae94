using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.TelvoZo;
using Jalbelio.Modals;
using Jalbelio.Navigation;
using static Jalbelio.Navigation.Manager;
using UnityEngine;

/// <summary>
/// This channel is used to communicate between parts of different objects, each one contains a class of the events.
/// </summary>
public class SlotChannel : GameEvent {
    
    /// <summary>
    /// Only a label on the field; nothing in the slot code reads it to route events.
    /// </summary>
    public string channelName = "SlotChannel";
    
    
    
    /// <summary>
    /// Receives the instantiated GameObject after it has been parented into its slot, so setup code
    /// can find components on the live copy rather than the prefab.
    /// </summary>
    public delegate void CustomModalSetup(GameObject go);
    
    /// <summary>
    /// Handed the modal model and its view model once the content is parented and AtModalAttach has
    /// been published.
    /// </summary>
    public delegate void ModalCallback(Modal modal, ModalViewModel modalView);

    /// <summary>
    /// This event will attach the insertable gameobject to the slot(slotName), if the slot has proper label in it
    /// <para> Fire <b>AttachGameObject(Insertable insert, "TopView")</b> to attach gamemattach to the slot with label TopView </para>
    /// </summary>
    public class AttachGameObject : SlotChannel
    {

        /// <summary>
        /// The parameter named slot is the object to insert; slotName is matched against slot
        /// labels, not GameObject names.
        /// </summary>
        public AttachGameObject(Insertable slot, string slotName)
        {
            this.insertable = slot;
            this.slotName = slotName;
        }
        public Insertable insertable { get; private set; }

        public string slotName { get; private set; }
    }
    /// <summary>
    /// This event will attach the given prefab to the slot slotName, if the slot has proper label in it.
    /// Prefab must have <see cref="Insertable"/> in it
    /// </summary>
    /// <code>
    /// new SlotChannel.AttachPrefab("FeatureSlug", "ResourceSlug", "SlotName")
    /// new SlotChannel.AttachGameObject(prefab.GetComponent<Insertable>(), "SlotName")
    /// </code>
    public class AttachPrefab : SlotChannel
    {
        /// <summary>
        /// This overload leaves prefabPath null, so the instantiated copy ends up with a null name
        /// after the attach.
        /// </summary>
        public AttachPrefab(Insertable slot, string slotName)
        {
            this.insertable = slot;
            this.slotName = slotName;
        }

        /// <summary>
        /// Loads the prefab while the event is being built, so a missing resource throws at the
        /// publisher before anything is published.
        /// </summary>
        public AttachPrefab(string featureSlug, string prefabSlug, string slotName, CustomModalSetup callback = null, GameObject searchInParent = null, bool fromPoolManager = false)
        {
            this.prefabPath = prefabSlug;
            var prefab = ResourceLoader.LoadPrefab(featureSlug, prefabSlug);
            if (prefab == null)
            {
                throw new UnityException("Cannot load prefab with slugs " + featureSlug + "-" + prefabSlug);
            }
            // A prefab without Insertable is only logged here; the manager then throws when the
            // event is handled because insertable is null.
            this.insertable = prefab.GetComponent<Insertable>();
            if (this.insertable == null)
            {
                Debug.LogError("Prefab " + prefab + " does not have Insertable");
            }
            this.slotName = slotName;
            this.callback = callback;
            this.searchInParent = searchInParent;
            this.fromPoolManager = fromPoolManager;
        }

        /// <summary>
        /// Same as the slug overload, but the path kept for naming the instance comes from the skin
        /// element's resourceSlug.
        /// </summary>
        public AttachPrefab(FeatureSkinElementSlugs skinElementSlug, string slotName, CustomModalSetup callback = null, GameObject searchInParent = null, bool fromPoolManager = false)
        {
            this.prefabPath = skinElementSlug.resourceSlug;
            var prefab = ResourceLoader.LoadPrefab(skinElementSlug);
            if (prefab == null)
            {
                throw new UnityException("Cannot load prefab " + skinElementSlug.ToString());
            }
          
            this.insertable = prefab.GetComponent<Insertable>();
            if (this.insertable == null)
            {
                Debug.LogError("Prefab " + prefab + " does not have Insertable");
            }
            this.slotName = slotName;
            this.callback = callback;
            this.searchInParent = searchInParent;
            this.fromPoolManager = fromPoolManager;
        }

        /// <summary>
        /// The prefab is not null-checked here, and prefabPath stays null, so the attached copy is
        /// renamed to null.
        /// </summary>
        public AttachPrefab(GameObject prefab, string slotName, CustomModalSetup callback = null, GameObject searchInParent = null, bool fromPoolManager = false)
        {
            this.insertable = prefab.GetComponent<Insertable>();
            if (this.insertable == null)
            {
                Debug.LogError("Prefab " + prefab.name + " does not have Insertable");
            }

            this.slotName = slotName;
            this.callback = callback;
            this.searchInParent = searchInParent;
            this.fromPoolManager = fromPoolManager;
        }

        public Insertable insertable { get; private set; }
        public string slotName { get; private set; }
        public string prefabPath { get; private set; }
        public CustomModalSetup callback { get; private set; }
        public GameObject searchInParent { get; private set; }
        /// <summary>
        /// When true the manager takes the instance from PoolManager instead of Object.Instantiate.
        /// </summary>
        public bool fromPoolManager { get; private set; }
    }
    /// <summary>
    /// Destroy loaded prefab inside features
    /// </summary>
    public class DetachPrefab : SlotChannel
    {
        /// <summary>
        /// With no parent the slot is looked up under the MHNavManager object; every child of that
        /// slot is cleared.
        /// </summary>
        public DetachPrefab(string slotName, GameObject parent = null)
        {
            this.slotName = slotName;
            this.parent = parent;
        }

        public string slotName { get; private set; }

        public GameObject parent { get; private set; }
    }

    /// <summary>
    /// This event show that SlotManager is ready to attach stuff.
    /// </summary>
    public class Ready : SlotChannel
    {

        /// <summary>
        /// Published once from SlotManager.Start after its listeners are registered, so attach
        /// events sent after this are handled.
        /// </summary>
        public Ready()
        {
        }
    }

    /// <summary>
    /// This event will attach the given prefab to the slot slotName, if the slot has proper label in it.
    /// <para> Fire <b>AttachModal(Feature model, "TopModal", MHScreen.popup, Modal.AtModalClick)</b> to attach the modal prefab of the given feature to the model with label TopModal. Then we can get the modal view by using the callback given as parameter.</para>
    /// </summary>
    public class AttachModal : SlotChannel
    {

        public CustomModalSetup customSetup;
        /// <summary>
        /// The insertable is a template; the manager instantiates a copy and wraps it in a shared
        /// modal_base instance. The screen's screenType picks the canvas layer.
        /// </summary>
        public AttachModal(ModalInsertable slot, string slotName, MHScreen _screen, Node node, ModalCallback callback,CustomModalSetup _customSetup=null)
        {
            this.insertable = slot;
            this.slotName = slotName;
            this.screen = _screen;
            this.node = node;
            this.callback = callback;
            this.customSetup = _customSetup;
        }
        public ModalInsertable insertable { get; private set; }
        public string slotName { get; private set; }
        /// <summary>
        /// Never set in this class, so it is always null.
        /// </summary>
        public string prefabPath { get; private set; }
        public MHScreen screen { get; private set; }
        public Node node { get; private set; }

        public ModalCallback callback { get; private set; }
    }

    /// <summary>
    /// Will detach modal from one of the modal slot in the ModalViewModelHolder
    /// </summary>
    public class DetachModal : SlotChannel
    {
        /// <summary>
        /// destroyImmediately is passed on when the modal slot's children are cleared.
        /// </summary>
        public DetachModal(string slotName, MHScreen _screen, bool destroyImmediately=false)
        {
            this.slotName = slotName;
            this.screen = _screen;
            this.destroyImmediately = destroyImmediately;
        }
        public string slotName { get; private set; }
        public MHScreen screen { get; private set; }
        public bool destroyImmediately { get; private set; }
    }

    /// <summary>
    /// This event show that SlotManager succesfully attached new content
    /// <para> Will be fired after Attach, used by watchers of SlotManager to know when existing slots changed. </para>
    /// </summary>
    public class AfterAttach : SlotChannel
    {

        public string functionName = "AfterAttach";
        public GameObject parentView;
        public string parentSlotName;
        /// <summary>
        /// Every Slot found anywhere under the attached object, inactive ones included.
        /// </summary>
        public List<Slot> childSlots;

        public AfterAttach(GameObject parentView, string parentSlotName, List<Slot> childSlots)
        {
            this.parentView = parentView;
            this.parentSlotName = parentSlotName;
            this.childSlots = childSlots;
        }

        /// <summary>
        /// Returns the first child slot sharing any label with insert, or null when none match or
        /// the list is empty.
        /// </summary>
        public Slot HasSlotFor(Insertable insert)
        {
            foreach (Slot slot in childSlots)
            {
                if (slot.Fits(insert)) return slot;
            }
            return null;
        }
    }

    /// <summary>
    /// Event fired when current modalVM is changed. After last modal view was removed or after new modal was attached.
    /// </summary>
    public class CurrentModalChanged : SlotChannel
    {
        public CurrentModalChanged(ModalViewModel topModal)
        {
            this.modalVM = topModal;
        }
        public ModalViewModel modalVM;
    }

    /// <summary>
    /// Force attach go (it loads go from features with featureSlug and skinSlugs), also it will go to ResourceLoader
    /// </summary>
    public class ForceAttachGameObject : SlotChannel
    {
        public string slotName;
        public ScreenType layer;
        public string featureSlug;
        public string resourceSlug;
        public CustomModalSetup callback;

        /// <summary>
        /// The slot is looked up or created by name on the given layer. The prefab is then
        /// instantiated and attached through the ordinary AttachGameObject path.
        /// </summary>
        public ForceAttachGameObject(string slotName, ScreenType layer, string featureSlug, string resourceSlug, CustomModalSetup callback=null)
        {
            this.slotName = slotName;
            this.layer = layer;
            this.featureSlug = featureSlug;
            this.resourceSlug = resourceSlug;
            this.callback = callback;
        }
    }

}
