/*
 * Maps a visual effect id to the asset path that renders it; the id is read from the "visualfxid"
 * key, not "id".
 */
using UnityEngine;
using Core;
using Core.JSON;

namespace Poker.Shared.DataModel
{
  [System.Serializable]
  public class SkillEffectVisualFxDef : IJSONInitializable
  {
    // ** Serialized Vars ** //
    [SerializeField]
    public string Id;

    [SerializeField]
    public string AssetPath;
    
    public SkillEffectVisualFxDef() {}
    public SkillEffectVisualFxDef(JSONObject srcJson)
    {
      InitFromJSON(srcJson);
    }

    // ** IJSONInitializable ** //
    public void InitFromJSON(JSONObject srcJson)
    {
      Id = JSONUtils.String(srcJson, "visualfxid", string.Empty);
      AssetPath = JSONUtils.String(srcJson, "assetpath", string.Empty);
    }
  }
}
