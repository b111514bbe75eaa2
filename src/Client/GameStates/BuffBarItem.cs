/*
 * Shows one buff: an icon plus either a remaining-turn counter or an infinity mark. Init caches
 * the transform and plays the AddNewIcon animation. UpdateBuff finds its children on first use,
 * binds the skill model on the first call only, and refreshes the counter and its color on every
 * call. Animation events move the intro into the Idle state.
 */
using UnityEngine;
using UnityEngine.UI;

using TMPro;

using Core;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;

namespace Poker.Client.GameStates
{
    public class BuffBarItem : MonoBehaviour
    {
		SkillModel skillModel;

		Image icon;
		Image infinityIcon;

		TextMeshProUGUI counterText;

		Animator contentAnimator;

		Transform cachedTransform;

		public void Init()
		{
			cachedTransform = this.transform;

			contentAnimator = GetComponent<Animator>();

			if (contentAnimator != null)
			{
				contentAnimator.Play(Animator.StringToHash("AddNewIcon"), 0, 0);
			}
		}

		public void UpdateBuff(SkillModel skillModel)
		{
			//init lookup
			if (counterText == null)
			{
				counterText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Counter");
			}

			if (icon == null)
			{
				icon = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "Icon");
			}

			if (infinityIcon == null)
			{
				infinityIcon = GameObjectUtils.FindChildComponent<Image>(cachedTransform, "InfinityIcon");
			}

			// Only the first model is kept, and the sprite loads once. Later calls refresh the
			// counter from the model passed in, but BuffType and SkillModel keep reporting the
			// first model.
			if (this.skillModel == null)
			{
				this.skillModel = skillModel;

				Sprite sprite = ResourceManager<Sprite>.LoadAndGet(SkillManager.FindSkillIconPath(skillModel.Def.SkillIcon));

				if (icon != null && sprite != null)
				{
					icon.sprite = sprite;
				}
			}

			//always
			if (skillModel.Def.Duration == -1)
			{
				counterText.enabled = false;
				infinityIcon.enabled = true;
			}
			else
			{
				counterText.enabled = true;
				infinityIcon.enabled = false;

				counterText.text = (skillModel.Def.Duration - skillModel.TurnCounter).ToString();
			}

			//change lable color associate to the status it representes
			SkillBuffTypeDef skillBuffTypeDef = SkillManager.FindSkillBuffTypeDef(skillModel.Def.BuffType);
			// Without a matching buff type definition, the counter keeps whatever color it already
			// had.
			if(skillBuffTypeDef != null)
			{
				counterText.color = ColorUtils.HexToColor(skillBuffTypeDef.StatusColor);
			}
		}

		public void FadeIn()
		{
			if (contentAnimator != null)
			{
				contentAnimator.Play(Animator.StringToHash("FadeIn"), 0, 0);
			}
		}

		public void FadeOut()
		{
			if (contentAnimator != null)
			{
				contentAnimator.Play(Animator.StringToHash("FadeOut"), 0, 0);
			}
		}

		/// <summary>
		/// Receives string parameters from animation events. Only "intro-complete" acts, switching
		/// to Idle; the fade events are accepted and ignored.
		/// </summary>
		private void OnAnimationEvent(string data)
		{
			switch (data)
			{
				case "intro-complete":
					if (contentAnimator != null)
					{
						contentAnimator.Play(Animator.StringToHash("Idle"), 0, 0);
					}
					break;

				case "fadeout-complete":
					break;

				case "fadein-complete":
					break;
			}
		}

		public void Dispose()
		{
			// Assumes UpdateBuff has already found the icon.
			icon.sprite = null;
		}

		public string BuffType
		{
			get
			{
				// Needs a bound model, so it must not be read before the first UpdateBuff.
				return skillModel.Def.BuffType;
			}
		}

		public SkillModel SkillModel
		{
			get
			{
				return skillModel;
			}
		}
	}
}
