/*
 * Keeps the player's quest list, loaded from storage at start and replaced whenever the server
 * answers. Tracking events are mapped to QuestEvent values and counted twice: into each matching
 * open quest's progress for display, and into questEvents as totals not yet sent.
 * UpdateQuestsOnServer sends those totals and subtracts them only after a valid answer. Each
 * request goes through Request, which checks the answer and passes it to SetQuests. The flags
 * updateRequestRunning and questsChanged are shared across these paths and are read by callers.
 */
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.CIL;
using Jalbelio.Currencies;
using Jalbelio.Events;
using SimpleJSON;
using UnityEngine;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// The player's quests, as the game server hands them out. They are kept in the player prefs,
    /// advanced by the "Quest"/"Condition" tracking events of QuestEventsTrackingManager and sent
    /// to the server on QuestChannel.SendQuestProgressToServer (after every round). The server
    /// decides when a quest is finished and pays each reward once, when it is claimed.
    /// </summary>
    public class QuestManager : BelriLin
    {
        /// <summary>
        /// Goes into the URL path built in Request, giving "/v1/" before the endpoint name.
        /// </summary>
        private const int apiVersion = 1;

        /// <summary>
        /// Custom data key of the CIL document set once the player accepted the first quests.
        /// </summary>
        public string didAcceptStartingQuestsKey = "did_accept_starting_quests";

        /// <summary>
        /// When the current quests started (server time, or this device's with
        /// QuestStorage.UseLocalTimestamp); 0 before the first answer.
        /// </summary>
        public int newStartTimeStamp;

        /// <summary>
        /// Read only for quests_reset_hour, which UserFields sends with every request.
        /// </summary>
        private QuestMHModule module;
        /// <summary>
        /// Replaced wholesale by SetQuests; order matters because QuestsDiffer compares position by
        /// position.
        /// </summary>
        private List<QuestModel> quests;
        /// <summary>
        /// Totals per event not yet acknowledged by the server; a failed send leaves them here, so
        /// the next send includes them again.
        /// </summary>
        private Dictionary<QuestEvent, int> questEvents = new Dictionary<QuestEvent, int>();
        /// <summary>
        /// Stops a second UpdateQuests request while one is in flight; it is set before the request
        /// and cleared in both callbacks.
        /// </summary>
        private bool updateRequestRunning;
        private bool questsChanged;

        /// <summary>
        /// Labels missing from this table are dropped by AtLogEvent, so win_4k, win_4k_round_3 and
        /// magic_used never advance from tracking events.
        /// </summary>
        private static readonly Dictionary<string, QuestEvent> conditionEvents = new Dictionary<string, QuestEvent>()
        {
            {"Round won", QuestEvent.round_won},
            {"Tournament won", QuestEvent.tournament_won},
            {"150p", QuestEvent.points_150},
            {"154p", QuestEvent.points_154},
            {"150p r3", QuestEvent.points_150_round_3},
            {"154p r3", QuestEvent.points_154_round_3},
            {"Win magic round", QuestEvent.use_magic_win_round},
            {"Draw win", QuestEvent.rematch_won},
            {"Foundation cards", QuestEvent.cards_sent_to_foundation},
            {"Bonus cards sent", QuestEvent.bonus_cards_sent},
            {"4k all rounds", QuestEvent.win_4k_all_rounds},
            {"First undo in round", QuestEvent.first_undo_in_round},
        };

        public QuestManager(QuestMHModule module)
        {
            this.module = module;
            // The stored quests make the getters usable before the server's first answer arrives.
            quests = QuestStorage.GetQuestsFromStorage(QuestStorage.questsLocalStorageKey);

            EventBus.Instance.AddListener<TrackingChannel.LogEvent>(this, AtLogEvent);
            EventBus.Instance.AddListener<QuestChannel.SendQuestProgressToServer>(this, ev => UpdateQuestsOnServer());

            // Asynchronous; if the fetch fails, the stored quests stay in place.
            FetchQuests();
            // Published after the listeners are registered, so the instance is in use as soon as
            // others receive it.
            EventBus.Instance.Publish(new StickyChannel.ProviderRequestAsync<QuestManager>(this));
        }

        public bool IsUpdateRequestRunning()
        {
            return updateRequestRunning;
        }

        /// <summary>
        /// True when quests were added or advanced since the player last saw them.
        /// </summary>
        public bool DidQuestsChanged()
        {
            return questsChanged;
        }

        public void SetQuestsSeen()
        {
            questsChanged = false;
        }

        public List<QuestModel> GetAllQuests()
        {
            // Copies the list only; the QuestModel objects are the same instances the manager
            // edits.
            return new List<QuestModel>(quests);
        }

        /// <summary>
        /// The quests the player holds: every quest whose reward is not claimed yet.
        /// </summary>
        public List<QuestModel> GetAcceptedQuests()
        {
            // Includes finished quests whose reward is not claimed yet.
            return quests.FindAll(quest => !quest.claimed);
        }

        public List<QuestModel> GetOpenQuests()
        {
            return quests.FindAll(quest => !quest.finished);
        }

        public Dictionary<QuestEvent, int> GetQuestEvents()
        {
            return new Dictionary<QuestEvent, int>(questEvents);
        }

        /// <summary>
        /// Adds progress to the open quests counting that event; the progress is kept until it is
        /// sent to the server.
        /// </summary>
        public void UpdateProgressForQuest(QuestEvent questEvent, int amount, bool sendToServer)
        {
            // Zero and negative amounts are dropped, so FinishQuest on a quest already at its
            // target sends nothing.
            if (amount <= 0)
            {
                return;
            }

            // Counts even when no quest matches, e.g. round_won pending 2 plus 1 gives 3.
            questEvents[questEvent] = (questEvents.ContainsKey(questEvent) ? questEvents[questEvent] : 0) + amount;

            foreach (QuestModel quest in quests)
            {
                if (!quest.finished && quest.questEvent == questEvent)
                {
                    // Clamped to the target, e.g. target 5, progress 4, amount 3 gives 5; finished
                    // is not set here, only by the server's answer.
                    quest.progress = Mathf.Min(quest.target, quest.progress + amount);
                    questsChanged = true;
                }
            }
            // Saved on every call, even when no quest matched.
            QuestStorage.SaveQuestsToStorage(QuestStorage.questsLocalStorageKey, quests);

            if (sendToServer)
            {
                UpdateQuestsOnServer();
            }
        }

        public void FinishQuest(string id)
        {
            // An unknown id or an already finished quest does nothing.
            QuestModel quest = quests.Find(q => q.id == id);
            if (quest != null && !quest.finished)
            {
                // Adds exactly the remaining amount and sends at once, e.g. target 10, progress 7
                // sends 3.
                UpdateProgressForQuest(quest.questEvent, quest.target - quest.progress, true);
            }
        }

        /// <summary>
        /// Sends the gathered progress; the server's answer replaces the quests. Always ends with
        /// FinishedUpdateProgressForQuests.
        /// </summary>
        public void UpdateQuestsOnServer()
        {
            if (questEvents.Count == 0 || updateRequestRunning)
            {
                // While a request runs, its own callbacks publish the event, so none is published
                // here.
                if (!updateRequestRunning)
                {
                    EventBus.Instance.Publish(new QuestChannel.FinishedUpdateProgressForQuests());
                }
                return;
            }

            JSONClass events = new JSONClass();
            foreach (var pair in questEvents)
            {
                // Keys are the enum names, which are the server's names; values are sent as
                // strings.
                events[pair.Key.ToString()] = pair.Value.ToString();
            }
            // A snapshot, so progress added while the request is in flight survives the
            // subtraction: with 2 sent and 1 more arriving meanwhile, 3 minus 2 leaves 1 pending.
            Dictionary<QuestEvent, int> sent = new Dictionary<QuestEvent, int>(questEvents);

            Dictionary<string, string> fields = UserFields();
            fields["events"] = events.ToString();

            updateRequestRunning = true;
            Request("UpdateQuests", fields, response =>
            {
                foreach (var pair in sent)
                {
                    // An event whose pending total drops to zero or below is removed, which keeps
                    // the Count check at the top meaningful.
                    questEvents[pair.Key] -= pair.Value;
                    if (questEvents[pair.Key] <= 0)
                    {
                        questEvents.Remove(pair.Key);
                    }
                }
                // The server's list overwrites local progress in quests, including progress added
                // in flight, though that progress remains in questEvents.
                SetQuests(response);
                updateRequestRunning = false;
                EventBus.Instance.Publish(new QuestChannel.FinishedUpdateProgressForQuests());
            }, () =>
            {
                // Nothing is subtracted on failure, so the same totals are resent next time.
                updateRequestRunning = false;
                EventBus.Instance.Publish(new QuestChannel.FinishedUpdateProgressForQuests());
            });
        }

        /// <summary>
        /// Claims every finished quest; the server pays each reward once.
        /// </summary>
        public void ClaimRewardsForFinishedQuests(bool sendToServer)
        {
            // Each quest is claimed with its own request, and each answer replaces the quest list
            // in turn.
            foreach (QuestModel quest in quests.FindAll(q => q.finished && !q.claimed))
            {
                ClaimReward(quest, null);
            }
        }

        /// <summary>
        /// Claims one finished quest; done runs once the server answered.
        /// </summary>
        public void ClaimReward(QuestModel quest, System.Action done)
        {
            Dictionary<string, string> fields = UserFields();
            fields["id"] = quest.id;

            // done is also the failure callback, so it runs once on success, on a bad answer or on
            // a failed request.
            Request("ClaimQuest", fields, response =>
            {
                // The reward is paid only when the server reports the claim, using the currency
                // and amount it returns.
                if (response["claimed"].AsBool)
                {
                    GiveReward(response["reward_currency"].Value, response["reward_amount"].AsInt);
                }
                SetQuests(response);
                if (done != null) done();
            }, done);
        }

        /// <summary>
        /// Asks the server for the quests again (the next batch once the current one is done).
        /// </summary>
        public void ShowQuestBatch()
        {
            FetchQuests();
        }

        public void UpdateQuestsToUseLocalTime()
        {
            // The choice between local and server time is made in SetQuests from
            // QuestStorage.UseLocalTimestamp, so a refetch is enough to recompute
            // newStartTimeStamp.
            FetchQuests();
        }

        public void FetchQuests()
        {
            // With no failure callback, a failed fetch only logs an error.
            Request("Quests", UserFields(), SetQuests, null);
        }

        private void AtLogEvent(TrackingChannel.LogEvent e)
        {
            QuestEvent questEvent;
            // The null check comes first because Dictionary.TryGetValue throws on a null key.
            if (e.category == "Quest" && e.action == "Condition" && e.label != null && conditionEvents.TryGetValue(e.label, out questEvent))
            {
                // The card conditions carry their count as the value; the others count once.
                bool counted = questEvent == QuestEvent.cards_sent_to_foundation || questEvent == QuestEvent.bonus_cards_sent;
                // Not sent here: the progress waits for SendQuestProgressToServer. For example,
                // "Foundation cards" with value 7 adds 7, and "Round won" adds 1.
                UpdateProgressForQuest(questEvent, counted ? (int)e.value : 1, false);
            }
        }

        private void SetQuests(JSONNode data)
        {
            List<QuestModel> received = new List<QuestModel>();
            foreach (JSONNode node in data["quests"].Childs)
            {
                received.Add(QuestModel.FromJSON(node));
            }

            // Only sets the flag, never clears it, so it stays true until SetQuestsSeen.
            if (QuestsDiffer(received))
            {
                questsChanged = true;
            }

            quests = received;
            newStartTimeStamp = QuestStorage.UseLocalTimestamp ? DateTimeUtil.GetUnixTimestamp() : data["start_timestamp"].AsInt;

            // Done once per device prefs, on the first answer that contains any quest.
            if (quests.Count > 0 && MHPlayerPrefs.GetPref(didAcceptStartingQuestsKey, false) == false)
            {
                MHPlayerPrefs.SetPref(didAcceptStartingQuestsKey, true);
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(didAcceptStartingQuestsKey, true.ToString(), true));
            }

            QuestStorage.SaveQuestsToStorage(QuestStorage.questsLocalStorageKey, quests);
            // A second key holds only the finished, unclaimed subset.
            QuestStorage.SaveQuestsToStorage(QuestStorage.notClaimedQuestsLocalStorageKey, quests.FindAll(q => q.finished && !q.claimed));
        }

        private bool QuestsDiffer(List<QuestModel> received)
        {
            // Same quests in a different order still count as changed, because the loop compares
            // by index.
            if (received.Count != quests.Count)
            {
                return true;
            }
            for (int i = 0; i < received.Count; i++)
            {
                if (received[i].ToString() != quests[i].ToString())
                {
                    return true;
                }
            }
            return false;
        }

        private void GiveReward(string currency, int amount)
        {
            // An unknown currency is only logged, even though the server has already marked the
            // quest claimed.
            switch (currency)
            {
                case "magic":
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Magic>(amount, CurrencyUpdateSource.QuestsV2));
                    break;
                case "diamonds":
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.Diamonds>(amount, CurrencyUpdateSource.QuestsV2));
                    break;
                case "piggybank":
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.PiggyBank>(amount, CurrencyUpdateSource.QuestsV2));
                    break;
                case "tournament":
                    EventBus.Instance.Publish(new CurrenciesChannel.UpdateCurrencyQuantity<Currency.TournamentWithoutCooldown>(amount, CurrencyUpdateSource.QuestsV2));
                    break;
                default:
                    Logger.Warn("QuestManager: unknown reward currency " + currency);
                    break;
            }
        }

        private Dictionary<string, string> UserFields()
        {
            // Every endpoint receives the device id and the reset hour.
            return new Dictionary<string, string>()
            {
                {"user", MHDeviceID.deviceUniqueIdentifier},
                {"reset_hour", module.quests_reset_hour.AsInt.ToString()},
            };
        }

        private void Request(string endpoint, Dictionary<string, string> fields, System.Action<JSONNode> onData, System.Action onFail)
        {
            // Built from the API base, the lowercased project code, the version and the endpoint
            // name.
            string url = ConfigManager.ConfigUrls.Mhapi_base + "/" + ConfigManager.ConfigMain.projectCode.ToString().ToLower() + "/v" + apiVersion + "/" + endpoint;
            new WebRequest().Execute(url, fields, new WebRequest.WebRequestCallback(
                result =>
                {
                    JSONNode data = result.GetResponseAsJSON();
                    data = data == null ? null : data["data"];
                    // Every endpoint, ClaimQuest included, must answer with a "data" object
                    // holding "quests"; otherwise the answer counts as a failure.
                    if (data == null || data["quests"] == null)
                    {
                        Logger.Error("QuestManager " + endpoint + " bad answer " + result.response);
                        if (onFail != null) onFail();
                        return;
                    }
                    onData(data);
                },
                result =>
                {
                    // Transport and HTTP errors take the same failure path as a bad answer.
                    Logger.Error("QuestManager " + endpoint + " failed " + result.statusCode + " " + result.error);
                    if (onFail != null) onFail();
                }), new WebRequest.Options());
        }
    }
}
