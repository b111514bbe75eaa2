/*
 * Maps a skill icon id to a path. InitFromJSON is implemented explicitly, so it is reachable only
 * through an IJSONInitializable reference.
 */
using System;
using UnityEngine;

using Core;
using Core.JSON;
using Poker.Shared.Managers;

namespace Poker.Shared.DataModel
{
  [Serializable]
  public class SkillIconDef : IJSONInitializable
	{
    // ** Serialized Vars ** //
    [SerializeField]
    public string Id;
    
    [SerializeField]
    public string Path;
		
		// ** IJSONInitializable ** //
		void IJSONInitializable.InitFromJSON(JSONObject srcJson)
		{
			Id = JSONUtils.String(srcJson, "id", string.Empty);
			Path = JSONUtils.String(srcJson, "path", string.Empty);
		}
	}
}
