/*
 * Holds the cost and material list for promoting to one target unit, read from a single JSON row
 * in the constructor, with readonly fields set only there.
 */
using Core;
using UnityEngine;

namespace Poker.Shared.DataModel
{
	public class FieldPromotionDef 
	{
        private const int MAX_MATERIAL_AMT = 5;
        public readonly string ID;
        public readonly int Cost;
        public readonly StringList MaterialList; 

        public FieldPromotionDef(JSONObject fieldPromotionModelJson)
        {
            // The row's promotion target unit id serves as this definition's ID.
            ID = JSONUtils.String(fieldPromotionModelJson, "promotiontargetunitid", string.Empty);
            Cost = JSONUtils.Integer(fieldPromotionModelJson, "cost", 0);

            MaterialList = new StringList(MAX_MATERIAL_AMT);

            // Reads material1 through material5 and skips empty cells, so gaps close up: "a", "",
            // "b" gives the list a, b.
            for (int i = 1; i <= MAX_MATERIAL_AMT; i++)
            {
                string materialID = JSONUtils.String(fieldPromotionModelJson, "material" + i.ToString(), string.Empty);
                if (IsValidMaterial(materialID))
                {
                    MaterialList.Add(materialID);
                }
            }
            // Trims spare capacity once the count is known.
            MaterialList.Capacity = MaterialList.Count;
        }


        private bool IsValidMaterial(string materialID)
        {
            if(string.IsNullOrEmpty(materialID))
            {
                return false; 
            }
            return true; 

        }


        /// <summary>
        /// Debug text; the materials are comma-joined inside brackets, for example [a,b], and an
        /// empty list prints [].
        /// </summary>
        public override string ToString()
        {
            string str = "FieldPromotionDef " + ID;
            str += "\nID: " + ID;
            str += "\nCost: " + Cost.ToString();

            str += "\nMaterialList: [";
            for(int k= 0; k < MaterialList.Count; k++)
            {
                str += MaterialList[k]; 
                if(MaterialList.Count > 0 && k < MaterialList.Count - 1)
                {
                    str += ","; 
                }
            }
            str += "]"; 
            return str;
        }
    }
}
