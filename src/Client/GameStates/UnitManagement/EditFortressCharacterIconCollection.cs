/*
 * Prepares a fixed set of character icons and marks which of them match a filled unit slot in a
 * fortress wave.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Poker.Shared.DataModel;

namespace Poker.Client.GameStates.UnitManagement
{
    public class EditFortressCharacterIconCollection : MonoBehaviour
    {
        private List<EditFortressCharacterIcon> characterIcons;

        /// <summary>
        /// Children are scanned from last to first, so the last characterCount icons are kept and
        /// the rest are hidden. Reverse then puts the kept icons back in hierarchy order. For
        /// example, with 5 icons and a count of 3, icons 4, 3 and 2 are kept, icons 1 and 0 are
        /// hidden, and the list ends up as 2, 3, 4.
        /// </summary>
        public void Init(int characterCount)
        {
            characterIcons = new List<EditFortressCharacterIcon>();

            EditFortressCharacterIcon[] icons = this.gameObject.GetComponentsInChildren<EditFortressCharacterIcon>();
            for (int i = icons.Length - 1; i >= 0; i--)
            {
                EditFortressCharacterIcon icon = icons[i];

                if (characterIcons.Count < characterCount)
                {
                    icon.Init();
                    characterIcons.Add(icon);
                    icon.gameObject.SetActive(true);
                }
                else
                {
                    icon.gameObject.SetActive(false);
                }
            }

            characterIcons.Reverse();
        }

        /// <summary>
        /// Icon i is on when wave unit i has a non-empty InventoryId. Icons past the end of the
        /// wave's unit list keep their last state, and wave units with no icon are ignored.
        /// </summary>
        public void UpdateView(FortressDef.FortressWaveDef waveDef)
        {
            for (int i = 0; i < characterIcons.Count; i++)
            {
                var icon = characterIcons[i];

                if (i < waveDef.FortressUnits.Count)
                {
                    FortressDef.FortressUnitDef fortressUnitDef = waveDef.FortressUnits[i];

                    if (!string.IsNullOrEmpty(fortressUnitDef.InventoryId))
                    {
                        icon.Toggle(true);
                    }
                    else
                    {
                        icon.Toggle(false);
                    }
                }
            }
        }

        public void Dispose()
        {
            characterIcons.Clear();
        }
    }
}
