/*
 * One card slot of a deck page, bound to a face value of a company. It looks up the unit in the
 * company on every access instead of caching it, so each refresh reflects the company's current
 * contents. The card is shown only when that unit isn't empty, and clicks on a filled slot are
 * passed to the callback given in Init.
 */
using System;
using UnityEngine.EventSystems;
using Core;
using Poker.Client.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.TeamSelect
{
	public class TeamSelectDeckViewCardContainer : UIBehaviour
	{
		private UICard card;
		private FaceValues faceValue;
		private PlayerCompanyVO playerCompanyVO;
		private Action<PlayerUnitVO> unitClickedCallback;

		protected override void Awake()
		{
			base.Awake();
			card = GameObjectUtils.FindChildComponent<UICard>(transform, "UICard");
		}

		public void Dispose()
		{
			if(card != null)
			{
				card.Dispose();
				card = null;
			}
		}

		public void Init(FaceValues faceValue, PlayerCompanyVO playerCompanyVO, Action<PlayerUnitVO> unitClickedCallback)
		{
			this.faceValue = faceValue;
			this.playerCompanyVO = playerCompanyVO;
			this.unitClickedCallback = unitClickedCallback;
			UpdateView();
		}

		public void UpdateView()
		{
			// The card is initialized even for an empty unit and then hidden by ShowCard.
			card.Init(PlayerUnitVO.PlayerUnitDef);
			ShowCard(!PlayerUnitVO.IsEmpty);
		}

		public void ShowCard(bool show)
		{
			// SetActive is called only when the state actually changes.
			if(show != card.gameObject.activeSelf)
			{
				card.gameObject.SetActive(show);
			}
		}

		public bool HasUnit
		{
			get { return !PlayerUnitVO.IsEmpty; }
		}

		//////////////////////////////
		/// PUBLIC FUNCTIONS
		//////////////////////////////	

		public void OnClicked()
		{
			// A click does nothing on an empty slot or when no callback was given.
			if(unitClickedCallback != null && HasUnit)
			{
				unitClickedCallback(PlayerUnitVO);
			}
		}

		//////////////////////////////
		/// PUBLIC GETTERS
		//////////////////////////////	

		public PlayerUnitVO PlayerUnitVO
		{
			// Valid only after Init, because playerCompanyVO is unset before that.
			get { return playerCompanyVO.GetUnit(faceValue); }
		}
	}
}
