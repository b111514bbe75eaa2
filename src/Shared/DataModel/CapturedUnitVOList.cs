/*
 * JSON-serializable list of captured player units, each with its unit id and flags for a first
 * capture and a chip mastery reward; an id left unset keeps the value uInvalid.
 */
using System.Collections.Generic;

using Core.JSON;

namespace Poker.Shared.DataModel {
	public sealed class CapturedUnitVOList {
	
		public sealed class CapturedUnitVO {
		
			[SerializeJSON] public string PlayerUnitId = "uInvalid";
			[SerializeJSON] public bool FirstCapture = false;
			[SerializeJSON] public bool ChipMasteryReward = false;
			
			public CapturedUnitVO() { }
			
			public CapturedUnitVO( string playerUnitId, bool firstCapture, bool chipMasteryReward ) {
				PlayerUnitId = playerUnitId;
				FirstCapture = firstCapture;
                ChipMasteryReward = chipMasteryReward;
			}
		}
		
		[SerializeJSON] public List<CapturedUnitVO> Units = new List<CapturedUnitVO>();
		
		public CapturedUnitVOList() { }
	}
}
