/*
 * Adds a menu of quest debug actions, in debug builds only. Start waits for the QuestManager
 * through the sticky provider event. It then publishes one DebugChannel.AddDebugFunction for each
 * action, where each action has a slash-separated menu name and a closure. The closures read
 * questsManager when they are invoked, not when they are registered. Together they print manager
 * and device state, toggle the starting-quests flag and the time source, and push quest progress,
 * finishes, reward claims and server updates through the manager. If the manager is not set by the
 * time Start checks for it, no action is added and the component disables itself.
 */
using UnityEngine;
using System.Collections.Generic;

using Jalbelio.Base;
using Jalbelio.Events;
using Jalbelio.QuestsV2;
using Jalbelio.CIL;

public class DebugQuests : LanmeLia {
    /// <summary>
    /// Set only by the provider listener in Start. Every debug closure dereferences it at
    /// invocation time.
    /// </summary>
    private QuestManager questsManager;

    public DebugQuests()
    {
        
    }

    private void Start()
    {
        // Release builds return before base.Start and before the listener is registered, so
        // nothing is added and the component stays enabled.
        if (!Debug.isDebugBuild)
        {
            return;
        }

        base.Start();

        EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, (ev) =>
        {
            questsManager = ev.instance;
        });

        // This check runs right after AddListener returns, so the actions are added only if the
        // manager was delivered during that call. If the manager arrives later, the field is still
        // set, but AddDebug is never called.
        if (questsManager != null)
        {
            AddDebug();
        }
        else
        {
            this.enabled = false;
        }
    }

    protected void AddDebug()
    {
        // The two starting-quest entries write bool.ToString() output, "True" or "False", as
        // custom data under the manager's own key. Both pass true as the third argument.
        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Set CilStartingQuests TRUE", function = () =>
            {
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(questsManager.didAcceptStartingQuestsKey, (true).ToString(), true));
            }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Set CilStartingQuests FALSE", function = () =>
            {
                EventBus.Instance.Publish(new CilEventChannel.CustomDataUpdated(questsManager.didAcceptStartingQuestsKey, (false).ToString(), true));
            }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Time/Use LOCAL Time", function = () =>
            {
                Debug.Log("QuestsV2 use LOCAL time! getting quests again... ");
                // The static flag is set before the manager call, so any read of it inside
                // UpdateQuestsToUseLocalTime already sees local mode.
                QuestStorage.UseLocalTimestamp = true;
                questsManager.UpdateQuestsToUseLocalTime();
            }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Time/Use SERVER Time", function = () =>
            {
                Debug.Log("QuestsV2 use SERVER time! getting quests again... ");
                // This only clears the static flag. Unlike the local-time entry, it makes no
                // manager call.
                QuestStorage.UseLocalTimestamp = false;
            }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Time/Print Time until next reset", function = () =>
            {
                // A newStartTimeStamp of zero or below is treated as having no date information.
                // The reset hour comes from the QuestMHModule property, read as an int.
                if (questsManager.newStartTimeStamp > 0)
                {
                    DateTimeUtil.GetTimeUntilNextReset(questsManager.newStartTimeStamp, GetMHModule<QuestMHModule>().quests_reset_hour.AsInt);
                }
                else
                {
                    Debug.Log("NO quests date information available!");
                }
            }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Print ACCEPTED Quests", function = () =>
            {
                List<QuestModel> acceptedQuests = questsManager.GetAcceptedQuests();
                if (acceptedQuests.Count > 0)
                {
                    foreach (QuestModel q in acceptedQuests)
                    {
                        Debug.Log("AcceptedQuest: " + q);
                    }
                }
                else
                {
                    Debug.Log("NO accepted quests!");
                }
            }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Print OPEN Quests", function = () =>
 {
     List<QuestModel> openQuests = questsManager.GetOpenQuests();
     if (openQuests.Count > 0)
     {
         foreach (QuestModel q in openQuests)
         {
             Debug.Log("OpenQuest: " + q);
         }
     }
     else
     {
         Debug.Log("NO open quests!");
     }
 }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Print LOCAL Quests", function = () =>
            {
                // This reads the device copy straight from QuestStorage by a literal key,
                // bypassing the manager. It can therefore differ from what the manager holds in
                // memory.
                List<QuestModel> localQuests = QuestStorage.GetQuestsFromStorage("questsLocalStorageKey");
                if (localQuests.Count > 0)
                {
                    foreach (QuestModel q in localQuests)
                    {
                        Debug.Log("LocalQuest: " + q);
                    }
                }
                else
                {
                    Debug.Log("NO quests saved on device!");
                }
            }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Print NOT CLAIMED Quests", function = () =>
 {
     // The same device read, under the separate not-claimed storage key.
     List<QuestModel> localQuests = QuestStorage.GetQuestsFromStorage("notClaimedQuestsLocalStorageKey");
     if (localQuests.Count > 0)
     {
         foreach (QuestModel q in localQuests)
         {
             Debug.Log("NotClaimedQuest: " + q);
         }
     }
     else
     {
         Debug.Log("NO not claimed quests saved on device!");
     }
 }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Print ALL Quests", function = () =>
 {
     List<QuestModel> questsInManager = questsManager.GetAllQuests();
     if (questsInManager.Count > 0)
     {
         foreach (QuestModel q in questsInManager)
         {
             Debug.Log("Quest: " + q);
         }
     }
     else
     {
         Debug.Log("NO quests in manager!");
     }
 }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Print FINISHED Quests", function = () =>
 {
     List<QuestModel> questsInManager = questsManager.GetAllQuests();
     if (questsInManager.Count > 0)
     {
         // A quest counts only if it is flagged finished and also has a positive
         // finishedAtTimestamp. For example, with three quests where one is finished with a
         // timestamp and one is finished with timestamp 0, a single line is printed. If none
         // qualify, the fallback message is shown instead.
         bool hasFinished = false;
         foreach (QuestModel q in questsInManager)
         {
             if (q.finished && q.finishedAtTimestamp > 0)
             {
                 Debug.Log("FinishedQuest: " + q);
                 hasFinished = true;
             }
         }
         if (!hasFinished)
         {
             Debug.Log("NO finished quests!");
         }
     }
     else
     {
         Debug.Log("NO quests in manager!");
     }
 }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Claim Rwards", function = () =>
 {
     questsManager.ClaimRewardsForFinishedQuests(true);
 }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Finish First Quest", function = () =>
 {
     if (questsManager.GetAllQuests().Count > 0)
     {
         // The first open quest is finished by id. Which one is first depends on the order
         // returned by GetOpenQuests.
         List<QuestModel> openQuests = questsManager.GetOpenQuests();
         if (openQuests.Count > 0)
         {
             questsManager.FinishQuest(openQuests[0].id);
         }
         else
         {
             Debug.Log("NO accepted quests to finish!");
         }
     }
     else
     {
         Debug.Log("NO quests in manager!");
     }
 }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Print Quest Events", function = () =>
 {
     // Each QuestEvent key is printed together with the int the manager maps it to.
     Dictionary<QuestEvent, int> qEvents = questsManager.GetQuestEvents();
     if (qEvents.Count > 0)
     {
         foreach (QuestEvent qe in qEvents.Keys)
         {
             Debug.Log("QuestEvent: " + qe + " + " + qEvents[qe]);
         }
     }
     else
     {
         Debug.Log("NO quest events!");
     }
 }});


        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/SHOW Other Quests", function = () =>
 {
     questsManager.ShowQuestBatch();
 }});

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Win_4k +1",
            function = () =>
            {
                // Each event entry adds a fixed amount to one QuestEvent and passes true as the
                // third argument. Cards_sent_to_foundation and bonus_cards_sent each have two
                // amounts, so progress can be stepped by different sizes, for example +50 then +49
                // adds 99 in total.
                questsManager.UpdateProgressForQuest(QuestEvent.win_4k, 1, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Tournament_won +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.tournament_won, 1, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Cards_sent_to_foundation +50",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.cards_sent_to_foundation, 50, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Cards_sent_to_foundation +99",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.cards_sent_to_foundation, 99, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Round_won +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.round_won, 1, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Win_4k_round_3 +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.win_4k_round_3, 1, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Use_magic_win_round +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.use_magic_win_round, 1, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/First_undo_in_round +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.first_undo_in_round, 1, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Magic_used +1",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.magic_used, 1, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Bonus_cards_sent +50",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.bonus_cards_sent, 50, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/Bonus_cards_sent +49",
            function = () =>
            {
                questsManager.UpdateProgressForQuest(QuestEvent.bonus_cards_sent, 49, true);
            } }
        );

        eventBus.Publish(new DebugChannel.AddDebugFunction(){ name = "Quests/Events/* UpdateQuestsOnServer",
            function = () =>
            {
                // Triggers the manager's server upload on demand, separately from any progress
                // change.
                questsManager.UpdateQuestsOnServer();
            } }
        );


    }
}
