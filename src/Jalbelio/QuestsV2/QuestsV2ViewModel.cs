/*
 * Shows the accepted quests in the row objects already placed under this panel, pairing rows and
 * quests by index. It gets QuestManager asynchronously, so until a provider event arrives every
 * row shows its loading placeholder. It refreshes after each progress update and after each claim.
 */
using System;
using System.Collections.Generic;
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.QuestsV2
{
    /// <summary>
    /// The quests panel: one QuestListItemSlideViewModel row per quest the player holds (progress,
    /// reward, and a claim button on finished quests when claiming is allowed), refreshed after
    /// every progress update. The quests count as seen once the panel's in-animation finished.
    /// </summary>
    public class QuestsV2ViewModel : LanmeLia
    {
        public event Action onCloseButtonClicked;

        public Color questColor = Color.white;
        public Color finishedQuestColor = Color.green;

        private QuestManager questManager;
        private bool canClaim;

        public void Init(bool showCloseButton, bool canClaim = false)
        {
            this.canClaim = canClaim;

            // questManager stays null until this event delivers it, which is why Refresh and
            // InAnimationFinished check for null.
            EventBus.Instance.AddListener<StickyChannel.ProviderRequestAsync<QuestManager>>(this, ev => questManager = ev.instance);
            EventBus.Instance.AddListener<QuestChannel.FinishedUpdateProgressForQuests>(this, ev => Refresh());

            // The close button is optional. Without it, showShowCloseButton has no effect and
            // onCloseButtonClicked is never raised from here.
            Transform closeButton = transform.Find("CloseButton");
            if (closeButton != null)
            {
                closeButton.gameObject.SetActive(showCloseButton);
                closeButton.GetComponent<Button>().onClick.AddListener(OnCloseButtonClick);
            }

            Refresh();
        }

        public void Refresh()
        {
            QuestListItemSlideViewModel[] rows = GetComponentsInChildren<QuestListItemSlideViewModel>(true);
            List<QuestModel> quests = questManager == null ? new List<QuestModel>() : questManager.GetAcceptedQuests();

            // With 3 rows and 2 quests, rows 0 and 1 are filled and row 2 gets the placeholder.
            // Quests beyond the row count are not shown.
            for (int i = 0; i < rows.Length; i++)
            {
                if (i < quests.Count)
                {
                    Fill(rows[i], quests[i]);
                }
                else
                {
                    // The row's loading flag is true while there is no manager or while a quest
                    // update request is still running.
                    rows[i].UpdateUI(questColor, questManager == null || questManager.IsUpdateRequestRunning());
                }
            }
        }

        private void Fill(QuestListItemSlideViewModel row, QuestModel quest)
        {
            // claimable is fixed when the row is filled. The click handler captures it, so the
            // button acts on the state as of the last Refresh. A finished, unclaimed quest reads
            // CLAIM_REWARD; any other quest reads, for example, "3/5".
            bool claimable = canClaim && quest.finished && !quest.claimed;
            string buttonText = claimable ? Language.Get("CLAIM_REWARD") : quest.progress + "/" + quest.target;

            // The fill ratio is progress over target as a float, so 3 of 5 gives 0.6. A target of
            // 0 gives 0 instead of dividing by zero.
            row.UpdateUI(quest.finished ? finishedQuestColor : questColor, quest.name, quest.description, null, buttonText,
                () =>
                {
                    if (claimable)
                    {
                        row.ShowButtonLoader();
                        // Refresh is passed as the callback so the row is redrawn with the claimed
                        // state once the claim returns.
                        questManager.ClaimReward(quest, Refresh);
                    }
                },
                quest.target > 0 ? (float)quest.progress / quest.target : 0f, string.Empty, null, "+" + quest.rewardAmount, null);
        }

        public void InAnimationFinished()
        {
            if (questManager != null)
            {
                questManager.SetQuestsSeen();
            }
        }

        public void OnCloseButtonClick()
        {
            if (onCloseButtonClicked != null)
            {
                onCloseButtonClicked();
            }
        }

        public void Release()
        {
            // Dropping the listeners stops progress events from refreshing a released panel.
            // Clearing onCloseButtonClicked stops a late click from closing a finished modal.
            EventBus.Instance.RemoveAllListeners(this);
            foreach (QuestListItemSlideViewModel row in GetComponentsInChildren<QuestListItemSlideViewModel>(true))
            {
                row.StopTimer();
            }
            onCloseButtonClicked = null;
        }
    }
}
