/*
 * Standard news card. Init applies the shared text shader to every label, then fills the title,
 * two detail lines, the timer and the CTA label from localization IDs in the entry's MOTDData. Any
 * label that localizes to an empty string is hidden, and an empty CTA label hides the whole
 * button. A non-empty timer label starts a countdown that re-localizes the same string with the
 * remaining time on every tick. Clicks go through OnButtonClick to the base HandleCTAClick.
 */
using System;
using Core;
using Poker.Shared;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Random = UnityEngine.Random;
using Poker.Client.Analytics;

namespace Poker.Client.GameStates.MOTD
{
	public class MOTDScrollItem_Common : BaseMOTDScrollItem
	{
		#region Variables

		private TextMeshProUGUI txtFldTitle;

		private TextMeshProUGUI txtFldDetails1;

		private TextMeshProUGUI txtFldDetails2;

		/// <summary>
		/// Protected so subclasses can point it at a different label. After Init it is the key of
		/// any countdown created here.
		/// </summary>
		protected TextMeshProUGUI txtFldTimer;

		private Button ctaBtn;
		private TextMeshProUGUI ctaTxtFld;

		/// <summary>
		/// Set in Init, and subclasses use it after calling base.Init.
		/// </summary>
		protected Transform cachedTransform;

		#endregion

		#region Init  

		public override bool Init(MOTDEntryDef motdEntryDef, CTAClickedDelegate onCTAClicked)
		{
			base.Init(motdEntryDef, onCTAClicked);

			cachedTransform = transform;

			foreach (TextMeshProUGUI label in cachedTransform.GetAllComponentsInChildren<TextMeshProUGUI>())
			{
				if (textShader != null)
				{
					// fontSharedMaterial is the material shared by every label that uses the same
					// font asset, so this changes the shader on all of them, not only on this
					// card.
					label.fontSharedMaterial.shader = textShader;
				}
			}

			// Cache references to the title and details text fields.
			txtFldTitle = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Title");
			txtFldDetails1 = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Details1");
			txtFldDetails2 = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Details2");
			txtFldTimer = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Timer");
			ctaBtn = GameObjectUtils.FindChildComponent<Button>(cachedTransform, "Button");
			ctaTxtFld = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Button/Text");

			// Set the title text.
			if (txtFldTitle != null)
			{
				if (textShader != null)
				{
					txtFldTitle.fontSharedMaterial.shader = textShader;
				}

				// An empty title leaves the label hidden, so the layout closes up around it.
				// Details1 and Details2 follow the same rule.
				txtFldTitle.text = Localization.Get(motdEntryDef.MOTDData["titlestringid"].str);

				if (string.IsNullOrEmpty(txtFldTitle.text))
				{
					txtFldTitle.gameObject.SetActive(false);
				}
			}

			// Set the details text.
			if (txtFldDetails1 != null)
			{
				if (textShader != null)
				{
					txtFldDetails1.fontSharedMaterial.shader = textShader;
				}

				txtFldDetails1.text = Localization.Get(motdEntryDef.MOTDData["textstringid1"].str);

				if (string.IsNullOrEmpty(txtFldDetails1.text))
				{
					txtFldDetails1.gameObject.SetActive(false);
				}
			}

			// Set the details text 2.
			if (txtFldDetails2 != null)
			{
				if (textShader != null)
				{
					txtFldDetails2.fontSharedMaterial.shader = textShader;
				}

				txtFldDetails2.text = Localization.Get(motdEntryDef.MOTDData["textstringid2"].str);

				if (string.IsNullOrEmpty(txtFldDetails2.text))
				{
					txtFldDetails2.gameObject.SetActive(false);
				}
			}

			// Set the timer text
			if (txtFldTimer != null)
			{
				if (textShader != null)
				{
					txtFldTimer.fontSharedMaterial.shader = textShader;
				}

				txtFldTimer.text = Localization.Get(motdEntryDef.MOTDData["textstringid3"].str);
			
				// An empty timer string means this card has no countdown, so the label is hidden
				// rather than left blank.
				if (!string.IsNullOrEmpty(txtFldTimer.text))
				{
					InitCountdownTimer(txtFldTimer, OnUpdateTextWithCountdown, null);
				}
				else
				{
					txtFldTimer.gameObject.SetActive(false);
				}
			}

			// Set the CTA button listener and text
			if (ctaBtn != null)
			{
				ctaBtn.onClick.AddListener(OnButtonClick);
			}

			if (ctaTxtFld != null)
			{
				if (textShader != null)
				{
					ctaTxtFld.fontSharedMaterial.shader = textShader;
				}

				// The button stays visible when this label is missing from the prefab. It is
				// hidden only when the label exists and localizes to empty.
				ctaTxtFld.text = Localization.Get(motdEntryDef.MOTDData["ctastringid"].str);

				if (string.IsNullOrEmpty(ctaTxtFld.text) && ctaBtn != null)
				{
					ctaBtn.gameObject.SetActive(false);
				}
			}

			return true;
		}

		#endregion

		#region Public Functions

		public void OnButtonClick()
		{
			HandleCTAClick();
		}

        #endregion

        #region Helper Functions

        /// <summary>
        /// The key is the label the countdown was created with. Any other object is ignored.
        /// </summary>
        private void OnUpdateTextWithCountdown(object key, TimeSpan timeRemaining)
        {
            TextMeshProUGUI text = key as TextMeshProUGUI;
            if (text == null)
            {
                return;
            }

            text.text = Localization.Get(motdEntryDef.MOTDData["textstringid3"].str, null, timeRemaining);
        }

		#endregion
	}
}
