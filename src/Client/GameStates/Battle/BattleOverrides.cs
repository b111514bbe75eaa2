/*
 * Editor-only battle test hook: the scene component registers itself as the static instance in
 * Awake and, when its inspector toggle is on inside the editor, lets other battle code read
 * override FX paths, unit names, skill ids, an enemy level and a skill trigger chance. The FX path
 * getters return an empty string while overrides are inactive, so callers can treat empty as no
 * override. Awake also copies a non-empty EnemySkillId into EnemyUnitDef.SkillOverride.
 */
using UnityEngine;
using Core;
using Poker.Client.FX;
using Poker.Shared.Managers;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.Battle
{
	public class BattleOverrides : MonoBehaviour
	{
		/// <summary>
		/// Set by each Awake, so the last component to wake wins; null until one has.
		/// </summary>
		private static BattleOverrides instance;

		[SerializeField]
		private bool overridesActive;

		/// <summary>
		/// Each hidden path string sits beside a visible FXAction field; only the path getter is
		/// gated by OverridesActive.
		/// </summary>
		[SerializeField, HideInInspector]
		private string playerAttackPath = string.Empty;
		[SerializeField]
		private FXAction playerAttackAction;

		[SerializeField, HideInInspector]
		private string playerImpactPath = string.Empty;
		[SerializeField]
		private FXAction playerImpactAction;

		[SerializeField, HideInInspector]
		private string enemyImpactPath = string.Empty;
		[SerializeField]
		private FXAction enemyImpactAction;

		[SerializeField]
		private BattlefieldChunkView battlefieldChunkView;

		[SerializeField, HideInInspector]
		private string battlefieldChunkViewPath = string.Empty;

		[SerializeField]
		public string PlayerUnit = string.Empty;

		[SerializeField]
		public string EnemyUnit = string.Empty;

		[SerializeField]
		public string PlayerSkillIds;

		[SerializeField]
		public string PassiveSkillOverrides;

		[SerializeField]
		public string EnemySkillId;

		[SerializeField]
		public int EnemyUnitLevel = 1;

		[SerializeField]
		public bool EnableSkillTriggerPercOverride;

		/// <summary>
		/// A percentage, kept between 0 and 100 by the inspector slider.
		/// </summary>
		[Range(0, 100),]
		[SerializeField]
		public int SkillTriggerPercOverride = 100;


		[SerializeField]
		public string PlayerUnitTextureAssetPath;

		public FXAction PlayerAttackAction { get { return playerAttackAction; } }
		public string PlayerAttackPath
		{
			get { return OverridesActive ? playerAttackPath : string.Empty; }
			set { playerAttackPath = value; }
		}

		public FXAction PlayerImpactAction { get { return playerImpactAction; } }
		public string PlayerImpactPath
		{
			get { return OverridesActive ? playerImpactPath : string.Empty; }
			set { playerImpactPath = value; }
		}

		public FXAction EnemyImpactAction { get { return enemyImpactAction; } }
		public string EnemyImpactPath
		{
			get { return OverridesActive ? enemyImpactPath : string.Empty; }
			set { enemyImpactPath = value; }
		}

		public static BattleOverrides Instance { get { return instance; } }

		public BattlefieldChunkView BattlefieldChunkView { get { return battlefieldChunkView; } }

		public string BattlefieldChunkViewPath
		{
			get { return battlefieldChunkViewPath; }
			set { battlefieldChunkViewPath = value; }
		}

		/// <summary>
		/// False in any built player, whatever the serialized toggle says.
		/// </summary>
		public bool OverridesActive { get { return Application.isEditor && overridesActive; } }
		/// <summary>
		/// Static form that also guards against no instance having woken yet.
		/// </summary>
		public static bool Active { get { return instance != null && instance.OverridesActive && Application.isEditor; } }

		private void Awake()
		{
			instance = this;
			// With overrides off, Awake registers the instance but changes no static unit
			// overrides.
			if (!OverridesActive)
			{
				return;
			}

			if (!string.IsNullOrEmpty(EnemySkillId))
			{
				EnemyUnitDef.SkillOverride = EnemySkillId;
			}
			if (!string.IsNullOrEmpty(PlayerUnitTextureAssetPath))
			{
				EnemyUnitDef.TexturePathOverride = PlayerUnitTextureAssetPath;
			}

		}
	}
}
