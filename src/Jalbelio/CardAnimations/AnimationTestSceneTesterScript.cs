/*
 * Drives a test scene for the card animations. The Start coroutine finds the piles and board by
 * name and waits frames for the board to build. It then fills each suit pile with face-up cards,
 * and either plays the single 2D animation at once or builds a button menu. A button calls
 * StartAnimation, which hides the menu and plays on the 2D or 3D player. When the player reports
 * it has finished, the menu returns after a short delay and every foundation card is reset.
 */
using System.Collections;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;
using UnityEngine.UI;

namespace Jalbelio.CardAnimations
{
	public class AnimationTestSceneTesterScript : MonoBehaviour
	{

		private Card2DAnimationPlayer player;
        private Card3DAnimationPlayer player3D;
        
		private GameObject _animationLayer;
		private GameObject _pileClub;
		private GameObject _pileDiamond;
		private GameObject _pileHeart;
		private GameObject _pileSpade;
        private GameObject _boardGO;
        
        /// <summary>
        /// Instantiated once per suit and value. It must carry CardViewModel, CardViewInput and a
        /// RectTransform, which CreateCards and MoveCardToPile fetch.
        /// </summary>
        public GameObject cardPrefab;

        /// <summary>
        /// Its first child is the template button that AddButtons clones. The menu is shown by
        /// anchoring it at zero and hidden by moving it to x = 1000.
        /// </summary>
        public Transform playMenu;
        
		IEnumerator Start()
		{
			_animationLayer = GameObject.Find("AnimationLayer");
			_pileClub = GameObject.Find("Pile_club");
			_pileDiamond = GameObject.Find("Pile_diamond");
			_pileHeart = GameObject.Find("Pile_heart");
			_pileSpade = GameObject.Find("Pile_spade");
            _boardGO = GameObject.Find("SolitaireBoardUser");

            EventBus.Instance.Publish(new GameChannel.RowResizerLaunch());

			//Wait for board to build
			yield return true;
            // Each yield of a non-null value resumes on the next frame, so these two lines wait
            // two frames before the cards are created.
            yield return true;

			CreateCards();

            // Two more frames pass after the cards are created before the animation players are
            // looked up among the children.
            yield return true;
            yield return true;
            
            player = GetComponentInChildren<Card2DAnimationPlayer>();
            player3D = GetComponentInChildren<Card3DAnimationPlayer>();

            // With exactly one 2D animation, the scene plays it straight away through the
            // parameterless Play and never shows the menu. Any other count builds buttons.
            if (player.fourKings2DAnimations.Length == 1)
			{
				StartAnimation();
			}
            else
			{
				AddButtons();
			}
		}

		private void CreateCards()
		{
			Transform container = _animationLayer.transform;
			// One card is created for every combination of CardSuit and CardValue enum members, so
			// the deck size follows the enums.
			foreach (CardSuit suit in System.Enum.GetValues(typeof(CardSuit)))
			{
				foreach(CardValue value in System.Enum.GetValues(typeof(CardValue)))
				{
					GameObject cardGo = Object.Instantiate(cardPrefab);
					cardGo.transform.SetParent(container);
					cardGo.transform.localScale = Vector3.one;
					
					Card c = new Card(suit, value);
					c.TurnFaceUp(false);
					cardGo.GetComponent<CardViewModel>().AttachModel(c);
					
					
					cardGo.GetComponent<CardViewInput>().enabled = false;
					MoveCardToPile(cardGo, suit);
				}
			}
		}
		
		private void MoveCardToPile(GameObject go, CardSuit suite)
		{
			Transform parent = null;
			switch(suite)
			{
			case CardSuit.CLUB:
				parent = _pileClub.transform;
				break;
			case CardSuit.DIAMOND:
				parent = _pileDiamond.transform;
				break;
			case CardSuit.HEART:
				parent = _pileHeart.transform;
				break;
			case CardSuit.SPADE:
				parent = _pileSpade.transform;
				break;
			}
			// The pile's name is captured here and written back after AttachModel, so the pile
			// keeps the name it had before its model was attached.
			string name = parent.name;
			
			go.transform.SetParent(parent, false);
			go.transform.localPosition = Vector3.zero;
			go.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			
			SolitaireBoardViewModel model = _boardGO.GetComponent<SolitaireBoardViewModel>();
			// The board's foundation dictionary is created on demand. Each suit's pile is
			// registered and given a FoundationPileModel only when the first card of that suit
			// arrives. Later cards of that suit are only added as views.
			if(model.pileFoundationsView == null)
				model.pileFoundationsView = new System.Collections.Generic.Dictionary<CardSuit, CardPileViewModel>();
			if(! model.pileFoundationsView.ContainsKey(suite))
			{
				
				model.pileFoundationsView.Add(suite, parent.GetComponent<CardPileViewModel>());
				parent.GetComponent<CardPileViewModel>().AttachModel(new FoundationPileModel(suite));
				parent.name = name;
			}
			model.pileFoundationsView[suite].AddCardView(go.GetComponent<CardViewModel>());
		}

        private void AddButtons()
		{
			// The template button is pushed off to x = 1000, and only its clones are shown.
			var playButtonObject = playMenu.GetChild(0).gameObject;
			playButtonObject.transform.localPosition = new Vector3(1000, 0, 0);
			
			GameObject playButton;
			// y steps down 150 per button across both sections. With three 2D animations, the
			// buttons sit at 0, -150 and -300, "2D Random" at -450, and the first 3D button at
			// -600.
			float y = 0;

            string animationName;
            AnimationTestSceneAnimationButton buttonScript;

            // add 2D animations
            if (player.fourKings2DAnimations != null)
			{
                for (int i = 0; i < player.fourKings2DAnimations.Length; i++)
				{
                    animationName = player.fourKings2DAnimations[i].name;
					playButton = Object.Instantiate(playButtonObject);
					playButton.transform.SetParent(playButtonObject.transform.parent, false);
					playButton.transform.localPosition = new Vector3(0, y, 0);
					playButton.GetComponentInChildren<Text>().text = animationName;

                    buttonScript = playButton.AddComponent<AnimationTestSceneAnimationButton>();
                    buttonScript.testerScript = this;
                    buttonScript.animationIndex = i;
                    buttonScript.is3D = false;
                    y -= 150;
				}

                animationName = "2D Random";
                playButton = Object.Instantiate(playButtonObject);
                playButton.transform.SetParent(playButtonObject.transform.parent, false);
                playButton.transform.localPosition = new Vector3(0, y, 0);
                playButton.GetComponentInChildren<Text>().text = animationName;

                buttonScript = playButton.AddComponent<AnimationTestSceneAnimationButton>();
                buttonScript.testerScript = this;
                buttonScript.animationIndex = -1;
                buttonScript.is3D = false;
                y -= 150;
            }

            // add 3D animations
            if (player3D.fourKings3DAnimations != null)
            {
                for (int i = 0; i < player3D.fourKings3DAnimations.Length; i++)
                {
                    animationName = player3D.fourKings3DAnimations[i].name;
                    playButton = Object.Instantiate(playButtonObject);
                    playButton.transform.SetParent(playButtonObject.transform.parent, false);
                    playButton.transform.localPosition = new Vector3(0, y, 0);
                    playButton.GetComponentInChildren<Text>().text = animationName;

                    buttonScript = playButton.AddComponent<AnimationTestSceneAnimationButton>();
                    buttonScript.testerScript = this;
                    buttonScript.animationIndex = i;
                    buttonScript.is3D = true;
                    y -= 150;
                }

                animationName = "3D Random";
                playButton = Object.Instantiate(playButtonObject);
                playButton.transform.SetParent(playButtonObject.transform.parent, false);
                playButton.transform.localPosition = new Vector3(0, y, 0);
                playButton.GetComponentInChildren<Text>().text = animationName;

                buttonScript = playButton.AddComponent<AnimationTestSceneAnimationButton>();
                buttonScript.testerScript = this;
                buttonScript.animationIndex = -1;
                buttonScript.is3D = true;
                y -= 150;
            }

            playMenu.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
		}


        private void StartAnimation()
		{
			// Finished on the player drops every subscriber after each run, so the handler must be
			// added again before every play. Removing it first keeps a still-attached handler from
			// being added twice.
			player.OnAnimationFinished -= AnimationFinished;
			player.OnAnimationFinished += AnimationFinished;
			player.Play();
		}

        public void StartAnimation(int index, bool is3d)
        {
            if (!is3d)
            {
                player.OnAnimationFinished -= AnimationFinished;
                player.OnAnimationFinished += AnimationFinished;
                player.Play(index);
            }
            else
            {
                player3D.OnAnimationFinished -= AnimationFinished;
                player3D.OnAnimationFinished += AnimationFinished;
                player3D.Play(index);
            }
           
			// Moving the menu to x = 1000 hides it while the animation plays.
			// AnimationFinishedRoutine brings it back.
			playMenu.GetComponent<RectTransform>().anchoredPosition = new Vector3(1000, 0, 0);
		}
        
		private void AnimationFinished()
		{
			StartCoroutine(AnimationFinishedRoutine());
		}
        
		private IEnumerator AnimationFinishedRoutine()
		{
			yield return new WaitForSeconds(0.75f);
            // The menu comes back only when there is more than one 2D animation, and this is
            // judged by the 2D count even after a 3D run.
            if (player.fourKings2DAnimations.Length != 1)
			{
				playMenu.GetComponent<RectTransform>().anchoredPosition = Vector3.zero;
			}

            // reset all cards in the foundation area
			GameObject foundationGO = GameObject.Find("PlayerFoundationArea");
			// Passing true includes inactive cards. Each card is then made active again and
			// restored to full opacity, the pile origin, unit scale and no rotation, so the next
			// run starts from the same layout.
			var cards = foundationGO.GetComponentsInChildren<CardViewModel>(true);

			foreach(var card in cards)
			{
				card.GetComponent<CanvasGroup>().alpha = 1f;
				card.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
				card.gameObject.SetActive(true);
				card.transform.localScale = Vector3.one;
				card.transform.localRotation = Quaternion.identity;
			}
        }
	}
}
