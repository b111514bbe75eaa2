/*
 * Merges the "PlayerActive", "PlayerPassive" and "Enemy" skill arrays of a skill export into one
 * "Skills" array. That array is written, together with several lookup tables copied across
 * unchanged, to the single file at destinationPath. Each source skill is rebuilt by BuildSkill,
 * which copies a fixed set of fields and then sets skilltype, trigger and triggerlocation by skill
 * type. The output lists active player skills first, then passive ones, then enemy skills, each
 * group in source order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core;

namespace Poker.Shared.Utilities
{
    public class SkillDataTransformer : BaseDataTransformer
    {
        public SkillDataTransformer(string[] locationPaths, string destinationPath) : base(locationPaths, destinationPath)
        {
        }

        public override void Execute()
        {
            // A missing source file makes File.ReadAllText throw and stops this step.
            string srcFile = File.ReadAllText(locationPaths[0]);
            JSONObject srcJSON = new JSONObject(srcFile);
            JSONObject resultJSON = new JSONObject();

            List<JSONObject> resultSkillsArray = new List<JSONObject>();

            JSONObject srcActivePlayerSkillsArray = srcJSON["PlayerActive"];
            foreach (JSONObject srcActivePlayerSkill in srcActivePlayerSkillsArray.list)
            {
                JSONObject resultSkill = BuildSkill(srcActivePlayerSkill, SkillTypes.PlayerActive);
                resultSkillsArray.Add(resultSkill);
            }

            JSONObject srcPassivePlayerSkillsArray = srcJSON["PlayerPassive"];
            foreach (JSONObject srcPassivePlayerSkill in srcPassivePlayerSkillsArray.list)
            {
                JSONObject resultSkill = BuildSkill(srcPassivePlayerSkill, SkillTypes.PlayerPassive);
                resultSkillsArray.Add(resultSkill);
            }

            JSONObject srcEnemySkillsArray = srcJSON["Enemy"];
            foreach (JSONObject srcEnemySkill in srcEnemySkillsArray.list)
            {
                JSONObject resultSkill = BuildSkill(srcEnemySkill, SkillTypes.Enemy);
                resultSkillsArray.Add(resultSkill);
            }

            resultJSON.AddField("Skills", new JSONObject(resultSkillsArray.ToArray()));
            // These tables are passed through as read, with no per-field rebuilding.
            resultJSON.AddField("Skill Effects", srcJSON["Effects"]);
            resultJSON.AddField("VisualFX", srcJSON["VisualFX"]);
            resultJSON.AddField("Announce", srcJSON["Announce"]);
            resultJSON.AddField("Skill Trigger Criteria", srcJSON["Skill Trigger Criteria"]);
            resultJSON.AddField("Skill Effect Target Criteria", srcJSON["Skill Effect Target Criteria"]);
            resultJSON.AddField("Skill Icons", srcJSON["Skill Icons"]);
            resultJSON.AddField("Skill Categories", srcJSON["Skill Categories"]);
            resultJSON.AddField("Buff Types", srcJSON["Buff Types"]);

            File.WriteAllText(destinationPath, resultJSON.ToString());
        }

        /// <summary>
        /// Copies one named field by indexer assignment. BuildSkill uses it for every plain field
        /// copy.
        /// </summary>
        public void CopyParameter(JSONObject src, JSONObject dst, string element)
        {
            dst[element] = src[element];
        }

        public JSONObject BuildSkill(JSONObject srcJson, SkillTypes skillType)
        {
            JSONObject resultSkill = new JSONObject();

            CopyParameter(srcJson, resultSkill, "skillid");
            CopyParameter(srcJson, resultSkill, "bufftype");
            CopyParameter(srcJson, resultSkill, "duration");
            CopyParameter(srcJson, resultSkill, "announcetype");
            CopyParameter(srcJson, resultSkill, "titlestringid");
            CopyParameter(srcJson, resultSkill, "descriptionstringid");
            CopyParameter(srcJson, resultSkill, "description");

            CopyParameter(srcJson, resultSkill, "maxstack");
            CopyParameter(srcJson, resultSkill, "usagerestriction");

            CopyParameter(srcJson, resultSkill, "skilleffect1");
            CopyParameter(srcJson, resultSkill, "se1value1");
            CopyParameter(srcJson, resultSkill, "se1value2");

            CopyParameter(srcJson, resultSkill, "skilleffect2");
            CopyParameter(srcJson, resultSkill, "se2value1");
            CopyParameter(srcJson, resultSkill, "se2value2");

            CopyParameter(srcJson, resultSkill, "displayicon");
            CopyParameter(srcJson, resultSkill, "displayvalue");

            // Repeats displayicon's value as a string under a second name, or an empty string when
            // displayicon is absent.
            resultSkill.AddField("displayiconcategory", JSONUtils.String(srcJson, "displayicon", "" ));

            // Player skills get fixed trigger values. Enemy skills take trigger from the source
            // field "triggers" and triggerlocation from the source, each defaulting to empty.
            switch (skillType)
            {
                case SkillTypes.PlayerActive:
                    resultSkill.AddField("skilltype", "Progressive");
                    resultSkill.AddField("trigger", "Always");
                    resultSkill.AddField("triggerlocation", "PostSort");
                    break;

                case SkillTypes.PlayerPassive:
                    resultSkill.AddField("skilltype", "Passive");
                    resultSkill.AddField("trigger", "Always");
                    resultSkill.AddField("triggerlocation", "BattleSetup");
                    // SetField replaces the copied duration, so a passive row with duration 5 is
                    // written with -1.
                    resultSkill.SetField("duration", -1);	//Passive Skills are NEVER timed out
                    break;

                case SkillTypes.Enemy:
                    resultSkill.AddField("skilltype", "Enemy");
                    resultSkill.AddField("trigger", JSONUtils.String(srcJson, "triggers", "" ) );
                    resultSkill.AddField("triggerlocation", JSONUtils.String(srcJson, "triggerlocation", ""));
                    break;
            }

            return resultSkill;
        }

        /// <summary>
        /// Selects which fixed fields BuildSkill adds. The three values match the three source
        /// arrays read in Execute.
        /// </summary>
        public enum SkillTypes
        {
            PlayerActive,
            PlayerPassive,
            Enemy
        }
    }
}
