/*
 * The overlay's top bar: the player's level, coins, gems, and PvE and PvP energy with the time to
 * the next energy point. Enable shows the bar, fills it from PlayerModel and follows the model's
 * change events until Disable hides it again; whether the bar is up is read from enabled.
 */
using System;
using UnityEngine;
using TMPro;
using Core;
using Poker.Shared.DataModel;

namespace Poker.Client.Utility
{
	/// <summary>
	/// Caches the bar's text fields once in Awake, then keeps them current by handling six
	/// PlayerModel change events while the bar is shown. The listening flag keeps the handlers
	/// subscribed at most once, however often Enable runs, and lets Disable and OnDestroy both
	/// unsubscribe without removing them twice. Each Enable repaints every field from the model's
	/// current values, reusing the same per-field handlers that the events call.
	/// </summary>
	public class TopHUDUI : MonoBehaviour
	{
		private TextMeshProUGUI levelText;
		private TextMeshProUGUI coinsText;
		private TextMeshProUGUI gemsText;
		private TextMeshProUGUI energyText;
		private TextMeshProUGUI energyTimerText;
		private TextMeshProUGUI pvpEnergyText;
		private TextMeshProUGUI pvpEnergyTimerText;
		/// <summary>
		/// True while this bar's handlers are on PlayerModel's events; Enable and StopListening
		/// check it so the handlers are added and removed once each.
		/// </summary>
		private bool listening;

		private void Awake()
		{
			Transform cachedTransform = transform;
			levelText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Level/Value");
			coinsText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Coins/Value");
			gemsText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Gems/Value");
			energyText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Energy/Value");
			energyTimerText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "Energy/Timer");
			pvpEnergyText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "PvPEnergy/Value");
			pvpEnergyTimerText = GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "PvPEnergy/Timer");
		}

		public void Enable()
		{
			gameObject.SetActive(true);
			enabled = true;

			// Without this guard a second Enable would subscribe the handlers again, and each
			// change would then be handled twice.
			if (!listening)
			{
				PlayerModel model = PlayerModel.Instance;
				model.SoftCurrencyChangedEvent += OnSoftCurrencyChanged;
				model.HardCurrencyChangedEvent += OnHardCurrencyChanged;
				model.EnergyChangedEvent += OnEnergyChanged;
				model.EnergyTimerChangedEvent += OnEnergyTimerChanged;
				model.PvPEnergyChangedEvent += OnPvPEnergyChanged;
				model.PvPEnergyTimerChangedEvent += OnPvPEnergyTimerChanged;
				listening = true;
			}

			// The repaint comes after subscribing, so values that changed while the bar was hidden
			// are shown too.
			UpdateView();
		}

		public void Disable()
		{
			StopListening();

			enabled = false;
			gameObject.SetActive(false);
		}

		private void OnDestroy()
		{
			// Unsubscribes when the bar is destroyed while shown, so the model's events keep no
			// handlers on a destroyed bar.
			StopListening();
		}

		private void StopListening()
		{
			if (listening)
			{
				PlayerModel model = PlayerModel.Instance;
				model.SoftCurrencyChangedEvent -= OnSoftCurrencyChanged;
				model.HardCurrencyChangedEvent -= OnHardCurrencyChanged;
				model.EnergyChangedEvent -= OnEnergyChanged;
				model.EnergyTimerChangedEvent -= OnEnergyTimerChanged;
				model.PvPEnergyChangedEvent -= OnPvPEnergyChanged;
				model.PvPEnergyTimerChangedEvent -= OnPvPEnergyTimerChanged;
				listening = false;
			}
		}

		private void UpdateView()
		{
			PlayerModel model = PlayerModel.Instance;
			// No level change event is handled here, so the level only refreshes when Enable runs.
			levelText.text = model.Level.ToString();
			OnSoftCurrencyChanged(model.SoftCurrency);
			OnHardCurrencyChanged(model.HardCurrency);
			OnEnergyChanged(model.IntEnergy);
			OnPvPEnergyChanged(model.IntPvPEnergy);
			// Both timers start blank because their text comes only from the model's timer events.
			energyTimerText.text = string.Empty;
			pvpEnergyTimerText.text = string.Empty;
		}

		private void OnSoftCurrencyChanged(int value)
		{
			coinsText.text = value.ToString();
		}

		private void OnHardCurrencyChanged(int value)
		{
			gemsText.text = value.ToString();
		}

		private void OnEnergyChanged(int value)
		{
			// The maximum is read on every change, so a new cap shows with the next energy value.
			energyText.text = Localization.Get("percentage", new StringList() { value.ToString(), PlayerModel.Instance.MaxEnergy.ToString() });
		}

		private void OnPvPEnergyChanged(int value)
		{
			pvpEnergyText.text = Localization.Get("percentage", new StringList() { value.ToString(), PlayerModel.Instance.MaxPvPEnergy.ToString() });
		}

		/// <summary>
		/// The timers are blank while the energy is full.
		/// </summary>
		private void OnEnergyTimerChanged(int seconds)
		{
			energyTimerText.text = PlayerModel.Instance.HasMaxEnergy() ? string.Empty : FormatTime(seconds);
		}

		private void OnPvPEnergyTimerChanged(int seconds)
		{
			pvpEnergyTimerText.text = PlayerModel.Instance.HasMaxPvPEnergy() ? string.Empty : FormatTime(seconds);
		}

		private static string FormatTime(int seconds)
		{
			TimeSpan time = TimeSpan.FromSeconds(seconds);
			// Minutes are total minutes and do not wrap at the hour: 3725 seconds is 62.08 total
			// minutes and 5 seconds, shown as "62:05".
			return string.Format("{0}:{1:00}", (int)time.TotalMinutes, time.Seconds);
		}
	}
}
