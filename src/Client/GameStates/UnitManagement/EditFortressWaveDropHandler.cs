/*
 * Drop target tied to one wave view: Init stores the EditFortressWaveView that WaveView later
 * returns, and the drag callbacks OnDrop, OnOver and OnOut take no action.
 */
using UnityEngine;
using Core;
using Poker.Client.UI;

namespace Poker.Client.GameStates.UnitManagement
{
	public class EditFortressWaveDropHandler : MonoBehaviour, IUICardDropHandler
	{
		//The linked EditFortressWaveView
		private EditFortressWaveView waveView;
		public EditFortressWaveView WaveView
		{
			get
			{
				return waveView;
			}
		}

		public void Init(EditFortressWaveView waveView)
		{
			this.waveView = waveView;
		}

		public void OnDrop(UICardDragManager.DropParameters dropParameters)
		{
		}

		public void OnOver(UICardDragManager.OverOutParameters overOutParameters)
		{
		}

		public void OnOut(UICardDragManager.OverOutParameters overOutParameters)
		{
		}
	}
}
