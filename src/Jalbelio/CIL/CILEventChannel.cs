/*
 * Defines a family of event payload types, all derived from CilEventChannel and through it from
 * GameEvent. Each carries the data for one step: sync start and finish, a new identity, document
 * updates, registration, custom-data changes, identity switching, retry prompts and device-flag
 * resets. The types only hold values set in their constructors and contain no behaviour. Because
 * every payload nests inside and inherits from CilEventChannel, a check for CilEventChannel
 * matches all of them.
 */
using System;
using Jalbelio.Events;
using SimpleJSON;

namespace Jalbelio.CIL
{
    [Serializable]
    public class CilEventChannel : GameEvent
    {
        /// <summary>
        /// Every subclass inherits this same default name unless it is reassigned.
        /// </summary>
        public string channelName = "CilEventChannel";

        #region Sub Classes

        /// <summary>
        /// Pairs the manager with the document for a newly established identity. The properties can
        /// only be set by the constructor.
        /// </summary>
        public class NewIdentity : CilEventChannel
        {
            public CILManager cilManager { get; private set; }

            public CILDocument cilDocument { get; private set; }

            public NewIdentity(CILManager cilManager, CILDocument cilDocument)
            {
                this.cilManager = cilManager;
                this.cilDocument = cilDocument;
            }
        }

        /// <summary>
        /// updateFromServer defaults to false. overwriteData is set only by the four-argument
        /// constructor and stays false otherwise.
        /// </summary>
        public class DocumentUpdate : CilEventChannel
        {
            public CILManager cilManager { get; private set; }

            public CILDocument cilDocument { get; private set; }

            public bool updateFromServer { get; private set; }

            public bool overwriteData { get; private set; }

            public DocumentUpdate(CILManager cilManager, CILDocument cilDocument, bool updateFromServer = false)
            {
                this.cilManager = cilManager;
                this.cilDocument = cilDocument;
                this.updateFromServer = updateFromServer;
            }

            /// <summary>
            /// Chains to the three-argument constructor so the shared fields are assigned in one
            /// place before overwriteData.
            /// </summary>
            public DocumentUpdate(CILManager cilManager, CILDocument cilDocument, bool updateFromServer, bool overwriteData) : this(cilManager, cilDocument, updateFromServer)
            {
                this.overwriteData = overwriteData;
            }
        }

        /// <summary>
        /// As a subclass of DocumentUpdate, any type check for DocumentUpdate also matches it. It
        /// always calls the three-argument base constructor, so overwriteData stays false.
        /// </summary>
        public class AfterDocumentUpdate : DocumentUpdate
        {
            public AfterDocumentUpdate(CILManager cilManager, CILDocument cilDocument,
                bool updateFromServer = false) : base(cilManager, cilDocument, updateFromServer)
            {
            }
        }

        public class SyncStarted : CilEventChannel
        {
            public bool expectNewIdentity { get; private set; }

            public SyncStarted(bool expectNewIdentity)
            {
                this.expectNewIdentity = expectNewIdentity;
            }
        }

        /// <summary>
        /// newDocumentWithSuccess reports the outcome, and cilManager is passed along with it.
        /// </summary>
        public class SyncFinished : CilEventChannel
        {
            public bool newDocumentWithSuccess { get; private set; }

            public CILManager cilManager { get; private set; }

            public SyncFinished(bool newDocumentWithSuccess, CILManager cilManager)
            {
                this.newDocumentWithSuccess = newDocumentWithSuccess;
                this.cilManager = cilManager;
            }
        }

        public class Register : CilEventChannel
        {
            public bool isFirstProject { get; private set; }

            public Register(bool isFirstProject)
            {
                this.isFirstProject = isFirstProject;
            }
        }

        /// <summary>
        /// value is always a JSONNode. A string is wrapped in a new JSONData, while object and
        /// array arguments are stored by reference, so later changes to them are visible through
        /// this event.
        /// </summary>
        public class CustomDataUpdated : CilEventChannel
        {
            public string key { get; private set; }

            public JSONNode value { get; private set; }

            public bool triggerSendUpdate { get; private set; }

            /// <summary>
            /// triggerSendUpdate defaults to true in all three overloads.
            /// </summary>
            public CustomDataUpdated(string key, string value, bool triggerSendUpdate = true)
            {
                this.key = key;
                this.value = new JSONData(value);
                this.triggerSendUpdate = triggerSendUpdate;
            }

            public CustomDataUpdated(string key, JSONClass jsonClass, bool triggerSendUpdate = true)
            {
                this.key = key;
                this.value = jsonClass;
                this.triggerSendUpdate = triggerSendUpdate;
            }

            public CustomDataUpdated(string key, JSONArray jsonArray, bool triggerSendUpdate = true)
            {
                this.key = key;
                this.value = jsonArray;
                this.triggerSendUpdate = triggerSendUpdate;
            }
        }

        /// <summary>
        /// Unlike CustomDataUpdated, triggerSendUpdate has no default here and must be passed.
        /// </summary>
        public class RemoveCustomData : CilEventChannel
        {
            public string key { get; private set; }

            public bool triggerSendUpdate { get; private set; }

            public RemoveCustomData(string key, bool triggerSendUpdate)
            {
                this.key = key;
                this.triggerSendUpdate = triggerSendUpdate;
            }
        }

        /// <summary>
        /// Carries no data; the type alone is the message.
        /// </summary>
        public class SyncCILNow : CilEventChannel
        {
        }

        /// <summary>
        /// Plain public fields, writable by anyone holding the event.
        /// </summary>
        public class IdentitySwitchFinished : CilEventChannel
        {
            public bool localIdentitySelected;
            public bool silentIdentitySwitch;

            public IdentitySwitchFinished(bool localIdentitySelected, bool silentIdentitySwitch)
            {
                this.localIdentitySelected = localIdentitySelected;
                this.silentIdentitySwitch = silentIdentitySwitch;
            }
        }

        /// <summary>
        /// The callback is stored exactly as given and may be null; nothing in this type invokes
        /// it.
        /// </summary>
        public class ShowRetryForFail : CilEventChannel
        {
            public Action callback;

            public ShowRetryForFail(Action callback)
            {
                this.callback = callback;
            }
        }

        public class SetCILCanSendData : CilEventChannel
        {
            public bool enabled { get; private set; }

            public SetCILCanSendData(bool enabled)
            {
                this.enabled = enabled;
            }
        }

        /// <summary>
        /// Holds both the document being replaced and its successor, so handlers have both to
        /// compare. All fields are public and writable.
        /// </summary>
        public class ResetDeviceFlags : CilEventChannel
        {
            public CILManager manager;
            public CILDocument oldCilDocument;
            public CILDocument newCilDocument;
            public bool isFromIdentitySwitch;

            public ResetDeviceFlags(CILManager manager, CILDocument oldCilDocument, CILDocument newCilDocument,
                bool isFromIdentitySwitch)
            {
                this.manager = manager;
                this.oldCilDocument = oldCilDocument;
                this.newCilDocument = newCilDocument;
                this.isFromIdentitySwitch = isFromIdentitySwitch;
            }
        }

        /// <summary>
        /// Reports whether data changed, together with the resulting document, as public writable
        /// fields.
        /// </summary>
        public class FinishedResettingDeviceFlags : CilEventChannel
        {
            public bool dataChanged;
            public CILDocument newDocument;

            public FinishedResettingDeviceFlags(bool dataChanged, CILDocument newDocument)
            {
                this.dataChanged = dataChanged;
                this.newDocument = newDocument;
            }
        }

        #endregion
    }
}
