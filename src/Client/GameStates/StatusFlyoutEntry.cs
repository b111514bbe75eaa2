/*
 * One row of the status flyout, showing a skill's icon, localized name and description. Init fills
 * the row from the skill definition and tints the name with the status color of the skill's buff
 * type when that type is found. Dispose clears the icon sprite and depends on Init having cached
 * the transform.
 */
using Core;
using Poker.Client.GameStates.Overlay;
using Poker.Shared.DataModel;
using Poker.Shared.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.GameStates
{
    /// <summary>
    /// Represents a status flyout entry
    /// </summary>
    public class StatusFlyoutEntry : MonoBehaviour
    {
        /// <summary>
        /// The cached transform
        /// </summary>
        private Transform cachedTransform;

        /// <summary>
        /// Called once for initialization
        /// </summary>
        /// <param name="skillModel">The skill model associated with this entry</param>
        public void Init( SkillModel skillModel )
        {
            cachedTransform = transform;

            Image statusIcon = GameObjectUtils.FindChildComponent<Image>( cachedTransform, "StatusIcon" );
            string iconPath = SkillManager.FindSkillIconPath( skillModel.Def.SkillIcon );
            // The skill's icon name is first turned into a resource path, then the sprite is
            // loaded from that path.
            statusIcon.sprite = ResourceManager<Sprite>.LoadAndGet( iconPath );

            TextMeshProUGUI statusDescription = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "StatusDetails" );
            statusDescription.text = Localization.Get( skillModel.Def.AnnounceDescription );

            TextMeshProUGUI statusName = GameObjectUtils.FindChildComponent<TextMeshProUGUI>( cachedTransform, "StatusName" );
            statusName.text = Localization.Get( skillModel.Def.AnnounceTitle );

            SkillBuffTypeDef skillBuffTypeDef = SkillManager.FindSkillBuffTypeDef( skillModel.Def.BuffType );
            // When the buff type is not found, the name keeps its prefab color.
            if ( skillBuffTypeDef != null )
            {
                statusName.color = ColorUtils.HexToColor( skillBuffTypeDef.StatusColor );
            }           
        }

        /// <summary>
        /// Cleans out data
        /// </summary>
        public void Dispose()
        {
            Image statusIcon = GameObjectUtils.FindChildComponent<Image>( cachedTransform, "StatusIcon" );
            // Clearing the sprite removes this row's reference to it before the flyout destroys
            // the row.
            statusIcon.sprite = null;
        }
    }
}
