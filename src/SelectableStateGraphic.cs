/*
 * Applies a button-style visual state to one object, driven from outside through DoTransition. By
 * transition mode it swaps the Image sprite, fires Animator triggers, drives tagged child
 * animations through AnimationHelper, or tints the Graphic and toggles a Text shadow. Components
 * are looked up on first need and cached. Exceptions from any mode are caught and logged, so they
 * never reach the caller.
 */
using System;
using DG.Tweening;
using Jalbelio.Base;
using Jalbelio.Events;
using AlraVex;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SelectableStateGraphic : LanmeLia
{
	/// <summary>
	/// The integer overload casts straight into this enum, so callers must pass values in this
	/// order: Normal 0, Highlighted 1, Pressed 2, Disabled 3.
	/// </summary>
	public enum SelectionState
	{
		Normal,
		Highlighted,
		Pressed,
		Disabled,
	}

	public bool setImageNativeSize = true;

	// Sprite
	public Selectable.Transition transition;
	public SpriteState spriteState;

	// Animator
	public AnimationTriggers animationTriggers;
	public bool triggerAllAnimationTypes;

	// Everything else
	protected UnityEngine.UI.Image image;
	protected Animator animator;
	protected Graphic baseGraphic;
	protected Shadow shadow;

	/// <summary>
	/// Starts at Normal, so a first request for Normal is ignored and the initial visuals stay as
	/// they are.
	/// </summary>
	public SelectionState currentState;
	protected Sprite normalSprite;
	public UnityEngine.UI.ColorBlock colorBlock = UnityEngine.UI.ColorBlock.defaultColorBlock;

	void Awake()
	{
		// Caching here captures the sprite the Image has before any transition, and later Normal
		// transitions restore it.
		InitSprite();
	}

	private void InitBaseGraphic()
	{
		if (baseGraphic != null)
		{
			return;
		}
		baseGraphic = GetComponent<Graphic>();
		shadow = GetComponent<Shadow>();
	}

	private void InitSprite()
	{
		if (image != null)
		{
			return;
		}
		image = GetComponent<UnityEngine.UI.Image>();
		if (image != null)
		{
			normalSprite = image.sprite;
		}
	}

	private void InitAnimators()
	{
		if (animator != null)
		{
			return;
		}

		animator = GetComponent<Animator>();
		if (animator == null)
		{
			// Unlike the other lookups, a missing Animator throws; DoTransition catches and logs
			// it.
			throw new UnityException("SelectableState cannot find Animator component.");
		}
	}

	public void DoTransition(SelectionState newState)
	{
		try
		{
			if (currentState == newState)
			{
				return;
			}

			SelectionState oldState = currentState;
			// The new state is stored before the visual change, so if that change throws, the
			// state is still recorded and a repeat of the same request does nothing.
			currentState = newState;

			switch (transition)
			{
				case Selectable.Transition.None:
					// Do nothing
					break;
				case Selectable.Transition.SpriteSwap:
					DoSpriteTransition(newState);
					break;
				case Selectable.Transition.Animation:
					if (triggerAllAnimationTypes)
					{
						DoAnimationChildren(oldState, newState);
					}
					else
					{
						DoAnimationTransition(newState);
					}
					break;
				case Selectable.Transition.ColorTint:
					DoColorTransition(oldState, newState);
					break;
				default:
					throw new UnityException("DoTransition transition not supported");
			}
		}
		catch (Exception e)
		{
			Debug.LogException(e);
		}
	}

	public void DoTransition(int state)
	{
		// There is no range check: an integer outside 0 to 3 becomes an undefined enum value,
		// which the sprite, animation and color switches reject by throwing.
		DoTransition((SelectionState)state);
	}

	private void DoSpriteTransition(SelectionState newState)
	{
		InitSprite();

		if (image == null)
		{
			return;
		}

		switch (newState)
		{
			case SelectionState.Disabled:
				// A state with no sprite assigned keeps the sprite currently shown, while Normal
				// always restores the cached sprite, even a null one.
				if (spriteState.disabledSprite != null)
				{
					image.sprite = spriteState.disabledSprite;
				}
				break;
			case SelectionState.Highlighted:
				if (spriteState.highlightedSprite != null)
				{
					image.sprite = spriteState.highlightedSprite;
				}
				break;
			case SelectionState.Normal:
				image.sprite = normalSprite;
				break;
			case SelectionState.Pressed:
				if (spriteState.pressedSprite != null)
				{
					image.sprite = spriteState.pressedSprite;
				}
				break;
			default:
				throw new UnityException("DoSpriteTransition state not supported");
		}

		// Only Simple images are resized to the new sprite's pixel size; other image types keep
		// their rect.
		if (image.type == UnityEngine.UI.Image.Type.Simple && setImageNativeSize)
		{
			image.SetNativeSize();
		}
	}

	private void DoAnimationTransition(SelectionState newState)
	{
		InitAnimators();

		if (animator == null)
		{
			return;
		}

		switch (newState)
		{
			case SelectionState.Disabled:
				animator.SetTrigger(animationTriggers.disabledTrigger);
				break;
			case SelectionState.Highlighted:
				animator.SetTrigger(animationTriggers.highlightedTrigger);
				break;
			case SelectionState.Normal:
				animator.SetTrigger(animationTriggers.normalTrigger);
				break;
			case SelectionState.Pressed:
				animator.SetTrigger(animationTriggers.pressedTrigger);
				break;
			default:
				throw new UnityException("DoAnimationTransition state not supported");
		}
	}

	private void DoAnimationChildren(SelectionState oldState, SelectionState newState)
	{
		// The old state's trigger name goes to the kill call before the new state's name goes to
		// the start call.
		switch (oldState)
		{
			case SelectionState.Disabled:
				AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, animationTriggers.disabledTrigger);
				break;
			case SelectionState.Highlighted:
				AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, animationTriggers.highlightedTrigger);
				break;
			case SelectionState.Normal:
				AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, animationTriggers.normalTrigger);
				break;
			case SelectionState.Pressed:
				AnimationHelper.KillDOTweenAnimationsInChildren(gameObject, animationTriggers.pressedTrigger);
				break;
			default:
				throw new UnityException("DoAnimationTransition state not supported");
		}

		switch (newState)
		{
			case SelectionState.Disabled:
				AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggers.disabledTrigger);
				break;
			case SelectionState.Highlighted:
				AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggers.highlightedTrigger);
				break;
			case SelectionState.Normal:
				AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggers.normalTrigger);
				break;
			case SelectionState.Pressed:
				AnimationHelper.StartAllAnimationsInChildren(gameObject, animationTriggers.pressedTrigger);
				break;
			default:
				throw new UnityException("DoAnimationTransition state not supported");
		}
	}

	private void DoColorTransition(SelectionState oldState, SelectionState newState)
	{
		InitBaseGraphic();

		if (baseGraphic == null)
		{
			return;
		}

		// Colors are set at once from the matching ColorBlock entry, with no fade.
		switch (newState)
		{
			case SelectionState.Disabled:
				baseGraphic.color = colorBlock.disabledColor;
				ToggleTextShadow(false);
				break;
			case SelectionState.Highlighted:
				baseGraphic.color = colorBlock.highlightedColor;
				ToggleTextShadow(true);
				break;
			case SelectionState.Normal:
				baseGraphic.color = colorBlock.normalColor;
				ToggleTextShadow(true);
				break;
			case SelectionState.Pressed:
				baseGraphic.color = colorBlock.pressedColor;
				ToggleTextShadow(true);
				break;
			default:
				throw new UnityException("DoColorTransition state not supported");
		}
	}

	private void ToggleTextShadow(bool newState)
	{
		// Only a Text graphic with a Shadow on the same object is affected: Disabled turns the
		// shadow off, and every other state turns it on.
		if (baseGraphic is Text && shadow != null)
		{
			shadow.enabled = newState;
		}
	}
}
