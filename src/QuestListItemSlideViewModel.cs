/*
 * Drives one quest row in a list. InitComponents finds the row's widgets once, by the names of its
 * direct children, and both UpdateUI overloads call it first. The short overload shows a
 * placeholder row, with a loader while loading and a no-quest text otherwise. The long one fills
 * in and shows a quest, wires the button through the canClick gate and restarts the countdown.
 * ShowButtonLoader and HideButtonLoader toggle that gate while an action is pending, and StopTimer
 * stops the current countdown.
 */
using Jalbelio.Base;
using Jalbelio.Events;
using UnityEngine;
using UnityEngine.UI;

public class QuestListItemSlideViewModel : LanmeLia
{
   #region Components
   private Text questName;
   private Text questDescription;
   private Image questIcon;
   private Button button;
   private Text buttonText;
   private Image buttonLoader;
   private Image backgroundImage;
   private Slider progressBar;
   private Text rewardCount;
   private Image rewardImage;
   private Text timeRemaining;
   private Text noQuest;
   private GameObject loader;
   #endregion

   #region Private fields

   // Status flags
   private bool init;
   /// <summary>
   /// The button listener reads this gate at click time. ShowButtonLoader clears it so clicks are
   /// ignored, and HideButtonLoader or a fresh quest UpdateUI sets it again.
   /// </summary>
   private bool canClick = true;

   // Helpers
   private Jalbelio.Timers.SmarterCountdown countdown;

   #endregion

   #region Unity callbacks
   /// <summary>
   /// Use this for initialization
   /// </summary>
   void Start()
   {
      base.Start();
   }
   #endregion

   #region Public functions
   /// <summary>
   /// Init game components for faster access
   /// </summary>
   private void InitComponents()
   {
      // The lookup runs once per instance, so children that are added or renamed later are not
      // picked up.
      if (init)
      {
         return;
      }

      init = true;
      // Only direct children are checked, and a field stays null when no child has its name.
      foreach (Transform child in transform)
      {
         if (child.name == "Background")
         {
            backgroundImage = child.GetComponent<Image>();
            continue;
         }

         if (child.name == "QuestName")
         {
            questName = child.GetComponent<Text>();
            continue;
         }

         if (child.name == "QuestDescription")
         {
            questDescription = child.GetComponent<Text>();
            continue;
         }

         if (child.name == "QuestIconBackground")
         {
            // The icon Image sits two levels down, on the first child of the first child of
            // QuestIconBackground.
            questIcon = child.GetChild(0).GetChild(0).GetComponent<Image>();
            continue;
         }

         if (child.name == "Button")
         {
            button = child.GetComponent<Button>();
            buttonText = child.GetComponentInChildren<Text>();
            // This local is the button's own "Loader" child and feeds buttonLoader; a direct child
            // named "Loader" feeds the loader field further down instead.
            var loader = child.Find("Loader");
            if (loader != null)
            {
               buttonLoader = loader.GetComponent<Image>();
            }
            continue;
         }

         if (child.name == "Progress")
         {
            progressBar = child.GetComponent<Slider>();
            continue;
         }

         if (child.name == "TimeRemaining")
         {
            timeRemaining = child.GetComponent<Text>();
            continue;
         }

         if (child.name == "Reward")
         {
            rewardCount = child.GetComponent<Text>();
            continue;
         }

         if (child.name == "NoQuest")
         {
            noQuest = child.GetComponent<Text>();
            continue;
         }

         if (child.name == "RewardImage")
         {
            rewardImage = child.GetComponent<Image>();
            continue;
         }        

         if (child.name == "Loader")
         {
            loader = child.gameObject;
         }
      }
   }

   /// <summary>
   /// Placeholder overload: it hides the quest widgets, then shows either the list loader (loading
   /// true) or the no-quest text (loading false), never both. The reward image is left as it was.
   /// </summary>
   public void UpdateUI(Color backgroundColor, bool loading)
   {
      InitComponents();

      if (backgroundImage != null) backgroundImage.color = backgroundColor;

      if (questName != null) questName.gameObject.SetActive(false);
      if (questDescription != null) questDescription.gameObject.SetActive(false);
      if (questIcon != null) questIcon.gameObject.SetActive(false);
      if (button != null) button.gameObject.SetActive(false);
      if (progressBar != null) progressBar.gameObject.SetActive(false);
      if (timeRemaining != null) timeRemaining.gameObject.SetActive(false);
      if (rewardCount != null) rewardCount.gameObject.SetActive(false);      

      if (loading)
      {
         if (loader != null)
         {
            loader.SetActive(true);
         }
         if (noQuest != null)
         {
            noQuest.gameObject.SetActive(false);
         }
      }
      else
      {
         if (loader != null)
         {
            loader.SetActive(false);
         }
         if (noQuest != null)
         {
            noQuest.gameObject.SetActive(true);
         }
      }
   }

   public void UpdateUI(Color backgroundColor, string questName, string questDescription, Sprite questIcon,
      string buttonText, UnityEngine.Events.UnityAction onClick, float progressBarValue, string timeRemaining, System.DateTime? questTime, string rewardCount, Sprite rewardSprite)
   {
      // Re-enabled on every fill, so a reused row becomes clickable again after ShowButtonLoader.
      canClick = true;
      InitComponents();

      if (backgroundImage != null) backgroundImage.color = backgroundColor;
      if (this.questName != null) this.questName.gameObject.SetActive(true);
      if (this.questDescription != null) this.questDescription.gameObject.SetActive(true);
      if (this.questIcon != null) this.questIcon.gameObject.SetActive(true);
      if (button != null) button.gameObject.SetActive(true);
      if (progressBar != null) progressBar.gameObject.SetActive(true);
      if (this.timeRemaining != null) this.timeRemaining.gameObject.SetActive(true);
      if (this.rewardCount != null) this.rewardCount.gameObject.SetActive(true);
      if (this.questName != null) this.questName.text = questName;
      if (this.questDescription != null) this.questDescription.text = questDescription;
      if (this.questIcon != null) this.questIcon.sprite = questIcon;

      if (button != null)
      {
         this.buttonText.gameObject.SetActive(true);
         buttonLoader.gameObject.SetActive(false);
         this.buttonText.text = buttonText;
         // Old listeners are removed first so a reused row does not also fire an earlier quest's
         // callback.
         button.onClick.RemoveAllListeners();
         // The wrapper checks canClick at click time rather than when it is wired, so a later
         // ShowButtonLoader still blocks onClick.
         button.onClick.AddListener(() =>
         {
            if (canClick)
            {
               onClick();
            }
         });
      }

      if (progressBar != null)
      {
         progressBar.value = progressBarValue;
      }

      if (this.timeRemaining != null)
      {
         string cooldownText = string.Empty;
         if (questTime != null)
         {
            // A new countdown is made on every update, so the earlier one is stopped first;
            // StopTimer only reaches the latest one.
            if (countdown != null)
               countdown.StopCount();
            countdown = new Jalbelio.Timers.SmarterCountdown(questName + "QuestCountdown");
            // Seconds between now and questTime, made positive: a quest time 90 seconds ahead
            // gives -90, which is flipped to 90, and a time 90 seconds ago also gives 90.
            var lenght = (int)(System.DateTime.UtcNow - questTime.Value).TotalSeconds;
            if (lenght < 0)
            {
               lenght = -lenght;
            }
            countdown.countToSeconds = lenght;
            countdown.periodsDisplayCount = 1;
            countdown.StartCount();
            // Each step rewrites the label. The captured timeRemaining here is the prefix string
            // argument, not the Text field.
            countdown.StepChanged.AddListener((e) =>
            {
               cooldownText = e.GetCurrentStepAsText(false);
               this.timeRemaining.text = timeRemaining + " " + cooldownText;
            });

            // Read once right away so the label is filled before the first step event arrives.
            cooldownText = countdown.GetCurrentStepAsText(false);
         }

         // Without a questTime the label is the prefix followed by a single space.
         this.timeRemaining.text = timeRemaining + " " + cooldownText;
      }

      if (this.rewardCount != null) this.rewardCount.text = rewardCount;

      if (rewardImage != null)
      {
         rewardImage.sprite = rewardSprite;
         // SetNativeSize resizes the image to fit the new sprite, so the reward layout follows
         // that sprite's size.
         rewardImage.SetNativeSize();
      }

      if (noQuest != null)
      {
         noQuest.gameObject.SetActive(false);        
      }
      if (loader != null)
      {
         loader.SetActive(false);
      }
   }
   /// <summary>
   /// Swaps the button label for its loader and blocks clicks until HideButtonLoader or the next
   /// quest UpdateUI.
   /// </summary>
   public void ShowButtonLoader()
   {
      canClick = false;
      if (buttonLoader != null)
      {
         buttonLoader.gameObject.SetActive(true);
      }
      if (buttonText != null)
      {
         buttonText.gameObject.SetActive(false);
      }
   }
   public void HideButtonLoader()
   {
      canClick = true;
      if (buttonLoader != null)
      {
         buttonLoader.gameObject.SetActive(false);
      }
      if (buttonText != null)
      {
         buttonText.gameObject.SetActive(true);
      }
   }
   /// <summary>
   /// Stops only the countdown made by the latest quest UpdateUI; its step listener stays attached.
   /// </summary>
   public void StopTimer()
   {
      if (countdown != null)
         countdown.StopCount();
   }
   #endregion
}
