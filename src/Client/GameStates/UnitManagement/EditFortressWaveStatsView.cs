/*
 * Stats panel for one wave. Init fills the localized captions, including the wave counter, and
 * lights one character icon per fortress unit, up to three. It also looks up the chevron and value
 * labels that UpdateView and ShowComparison then drive. UpdateView shows the wave's own attack,
 * defense and HP with every chevron hidden, while ShowComparison shows another wave's values with
 * an up or down chevron per stat. Init must run before either, because both use the references it
 * caches.
 */
using UnityEngine;
using Core;
using static Poker.Shared.DataModel.FortressDef;
using TMPro;

namespace Poker.Client.GameStates.UnitManagement
{
	public class EditFortressWaveStatsView : MonoBehaviour
	{
		//the data we're representing
		private FortressWaveDef fortressWaveDef;

		//label displays
		private TextMeshProUGUI attackValueLabel;
		private TextMeshProUGUI defenseValueLabel;
		private TextMeshProUGUI hpValueLabel;

		//child object references
		private GameObject attackChevronsUp;
		private GameObject attackChevronsDown;
		private GameObject defenseChevronsUp;
		private GameObject defenseChevronsDown;
		private GameObject hpChevronsUp;
		private GameObject hpChevronsDown;

		//unit wave behind-the-scenes label animator
		private Animator attackAnimator;
		private Animator defenseAnimator;
		private Animator hpAnimator;

		//a cached version of our transform
		private Transform cachedTransform;

		/// <summary>
		/// waveIndex is zero-based: index 0 of 3 waves passes "1" and "3" to the wave string.
		/// </summary>
		public void Init(FortressWaveDef fortressWaveDef, int waveIndex, int totalWaves)
		{
			this.fortressWaveDef = fortressWaveDef;
			cachedTransform = transform;
			
			// Wave counter labels
			cachedTransform.FindChildComponent<TextMeshProUGUI>("Text").text = Localization.Get("wave", new StringList() { (waveIndex + 1).ToString(), totalWaves.ToString() });

			//wave stat labels
			cachedTransform.FindChildComponent<TextMeshProUGUI>("WaveStats/Labels/ATK").text = Localization.Get("attack_label");
			cachedTransform.FindChildComponent<TextMeshProUGUI>("WaveStats/Labels/DEF").text = Localization.Get("defense_label");
			cachedTransform.FindChildComponent<TextMeshProUGUI>("WaveStats/Labels/HP").text = Localization.Get("hp_label");

			//wave limit label
			cachedTransform.FindChildComponent<TextMeshProUGUI>("WaveLimit/Label").text = Localization.Get("wave_limit_label");

			//character icons
			for (int i = 1; i <= 3; ++i)
			{
				// For example, two fortress units turn on Icon1 and Icon2 and show Off for Icon3;
				// more than three units light all three.
				bool active = i <= fortressWaveDef.FortressUnits.Count;
				cachedTransform.FindChild("WaveLimit/CharacterIcons/Icon" + i + "/On").gameObject.SetActive(active);
				cachedTransform.FindChild("WaveLimit/CharacterIcons/Icon" + i + "/Off").gameObject.SetActive(!active);
			}

			//stat chevrons
			attackChevronsUp = cachedTransform.FindChild("WaveStats/Chevrons/Chevron1/ChevronUp").gameObject;
			attackChevronsDown = cachedTransform.FindChild("WaveStats/Chevrons/Chevron1/ChevronDown").gameObject;
			defenseChevronsUp = cachedTransform.FindChild("WaveStats/Chevrons/Chevron2/ChevronUp").gameObject;
			defenseChevronsDown = cachedTransform.FindChild("WaveStats/Chevrons/Chevron2/ChevronDown").gameObject;
			hpChevronsUp = cachedTransform.FindChild("WaveStats/Chevrons/Chevron3/ChevronUp").gameObject;
			hpChevronsDown = cachedTransform.FindChild("WaveStats/Chevrons/Chevron3/ChevronDown").gameObject;

			//stat value labels
			attackValueLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("WaveStats/Values/ATK/Label");
			defenseValueLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("WaveStats/Values/DEF/Label");
			hpValueLabel = cachedTransform.FindChildComponent<TextMeshProUGUI>("WaveStats/Values/HP/Label");

			// The panel starts in the plain view, with no chevrons.
			UpdateView();
		}

		public void UpdateView()
		{
			EnableGameObject(attackChevronsUp, false);
			EnableGameObject(attackChevronsDown, false);
			EnableGameObject(defenseChevronsUp, false);
			EnableGameObject(defenseChevronsDown, false);
			EnableGameObject(hpChevronsUp, false);
			EnableGameObject(hpChevronsDown, false);

			attackValueLabel.text = fortressWaveDef.Attack.ToString();
			defenseValueLabel.text = fortressWaveDef.Defense.ToString();
			hpValueLabel.text = fortressWaveDef.HP.ToString();
		}

		/// <summary>
		/// For example, a current attack of 10 against 12 shows the up chevron, and the labels then
		/// show the other wave's numbers. UpdateView returns the panel to this wave's own values.
		/// </summary>
		public void ShowComparison(FortressWaveDef comparisonWaveDef)
		{
			EnableChevrons(fortressWaveDef.Attack, comparisonWaveDef.Attack, attackChevronsUp, attackChevronsDown);
			EnableChevrons(fortressWaveDef.Defense, comparisonWaveDef.Defense, defenseChevronsUp, defenseChevronsDown);
			EnableChevrons(fortressWaveDef.HP, comparisonWaveDef.HP, hpChevronsUp, hpChevronsDown);

			attackValueLabel.text = comparisonWaveDef.Attack.ToString();
			defenseValueLabel.text = comparisonWaveDef.Defense.ToString();
			hpValueLabel.text = comparisonWaveDef.HP.ToString();
		}

		/// <summary>
		/// Equal values hide both chevrons.
		/// </summary>
		private void EnableChevrons(int currentValue, int newValue, GameObject upChevrons, GameObject downChevrons)
		{
			if(currentValue < newValue)
			{
				EnableGameObject(upChevrons, true);
				EnableGameObject(downChevrons, false);
			}
			else if(currentValue > newValue)
			{
				EnableGameObject(upChevrons, false);
				EnableGameObject(downChevrons, true);
			}
			else
			{
				EnableGameObject(upChevrons, false);
				EnableGameObject(downChevrons, false);
			}
		}

		private void EnableGameObject(GameObject go, bool enabled)
		{
			// SetActive is called only when the state actually changes.
			if(go.activeSelf != enabled)
			{
				go.SetActive(enabled);
			}
		}
	}
}
