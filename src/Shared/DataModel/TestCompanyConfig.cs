/*
 * Component that builds a player company from its inspector entries and, when Activate is called,
 * replaces the player's company with it if the company is valid. ExecuteInEditMode makes Awake run
 * in the editor as well. Awake sets the static Instance, so the component that wakes last wins.
 */
using UnityEngine;
using Core;
using GameSparks.Api.Requests;
using System;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
	[System.Serializable]
	[ExecuteInEditMode]
	public class TestCompanyConfig : MonoBehaviour 
	{
		private static TestCompanyConfig instance;
		[SerializeField]
		private PlayerCompanyEntryDef[] entries = new PlayerCompanyEntryDef[(int)FaceValues.Length];
		
		void Awake()
		{
			instance = this;

			InitCompany();
		}
		
		private void InitCompany()
		{
			// Overwrites each entry's Key with the FaceValues name at that index, so edits to keys
			// made in the inspector never survive Awake.
			for( int i = 0; i < (int)FaceValues.Length; i++ )
			{
				entries[i].Key = ((FaceValues)i).ToString();
			}
		}
		
		public void Activate()
		{
			PlayerCompanyDef def = new PlayerCompanyDef(entries);
			if(!def.IsValid())
			{
				Core.Logger.Log("Company is not valid");
				return;
			}

			PlayerModel.Instance.OverrideCompany(def, 0);
		}

		public static TestCompanyConfig Instance
		{
			get { return instance; }
		}
	}
}
