/*
 * Shows four affinity counts as icons with numbers, split between a large row and a small row.
 * Awake binds each affinity group to one icon and one count label in each row. Init sorts the four
 * counts from highest to lowest, sends every group tied for the top count to the large row and the
 * rest to the small row. UpdateGroup then orders, fills and shows the icons it gets and hides the
 * others in that row. Awake must run before Init, because Init looks groups up in the dictionaries
 * that Awake fills.
 */
using System;
using System.Collections.Generic;
using Core;
using Poker.Shared.DataModel;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Poker.Client.UI {
    public class AffinityView : MonoBehaviour {
        private Transform cachedTransform;

        public AffinityView() : base() { }

        /// <summary>
        /// Pairs one affinity group with its count so the four can be sorted together.
        /// </summary>
        private class AffinityCounter {
            public AffinityGroups AffinityGroup;
            public int Count;

            public AffinityCounter( AffinityGroups affinityGroup, int count ) {
                this.AffinityGroup = affinityGroup;
                this.Count = count;
            }

            /// <summary>
            /// Comparison for List.Sort that puts higher counts first. On equal counts the group
            /// with the lower enum value goes first, so the order among ties is fixed and does not
            /// depend on the input order.
            /// </summary>
            public static int Sort(AffinityCounter a, AffinityCounter b) {
                if( a.Count > b.Count )
                    return -1;
                else if( a.Count < b.Count )
                    return 1;
                else {
                    return ( ( int )a.AffinityGroup < ( int )b.AffinityGroup ) ? -1 : (( int )a.AffinityGroup > ( int )b.AffinityGroup ? 1 : 0);
                }
            }
        }

        /// <summary>
        /// Holds one group's icon object in one row and the label that shows its count.
        /// </summary>
        private class AffinityContainer {
            public GameObject IconContainer;
            public TextMeshProUGUI CountLabel;

            public AffinityContainer(GameObject iconContainer, TextMeshProUGUI countLabel) {
                this.IconContainer = iconContainer;
                this.CountLabel = countLabel;
            }
        }

        /// <summary>
        /// Each row maps every affinity group, None included, to its container. UpdateGroup indexes
        /// these without checking, so all four keys must be present in both.
        /// </summary>
        private Dictionary<AffinityGroups, AffinityContainer> largeIcons = new Dictionary<AffinityGroups, AffinityContainer>();
        private Dictionary<AffinityGroups, AffinityContainer> smallIcons = new Dictionary<AffinityGroups, AffinityContainer>();

        /// <summary>
        /// Binds each group to its named child under both layout groups. If a child is missing,
        /// FindChild returns null and the .gameObject access throws here.
        /// </summary>
        private void Awake() {
            cachedTransform = transform;
            // Large icons
            largeIcons.Add(AffinityGroups.Rock, new AffinityContainer(cachedTransform.FindChild("LargeAffinityLayoutGroup/Red").gameObject, GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "LargeAffinityLayoutGroup/Red/Text")));
            largeIcons.Add(AffinityGroups.Paper, new AffinityContainer(cachedTransform.FindChild("LargeAffinityLayoutGroup/Blue").gameObject, GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "LargeAffinityLayoutGroup/Blue/Text")));
            largeIcons.Add(AffinityGroups.Scissors, new AffinityContainer(cachedTransform.FindChild("LargeAffinityLayoutGroup/Green").gameObject, GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "LargeAffinityLayoutGroup/Green/Text")));
            largeIcons.Add(AffinityGroups.None, new AffinityContainer(cachedTransform.FindChild("LargeAffinityLayoutGroup/None").gameObject, GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "LargeAffinityLayoutGroup/None/Text")));

            // Small icons
            smallIcons.Add(AffinityGroups.Rock, new AffinityContainer(cachedTransform.FindChild("SmallAffinityLayoutGroup/Red").gameObject, GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "SmallAffinityLayoutGroup/Red/Text")));
            smallIcons.Add(AffinityGroups.Paper, new AffinityContainer(cachedTransform.FindChild("SmallAffinityLayoutGroup/Blue").gameObject, GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "SmallAffinityLayoutGroup/Blue/Text")));
            smallIcons.Add(AffinityGroups.Scissors, new AffinityContainer(cachedTransform.FindChild("SmallAffinityLayoutGroup/Green").gameObject, GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "SmallAffinityLayoutGroup/Green/Text")));
            smallIcons.Add(AffinityGroups.None, new AffinityContainer(cachedTransform.FindChild("SmallAffinityLayoutGroup/None").gameObject, GameObjectUtils.FindChildComponent<TextMeshProUGUI>(cachedTransform, "SmallAffinityLayoutGroup/None/Text")));
        }

        public void Init(int rockCount, int paperCount, int scissorCount, int noneCount) {
            // Highest is first
            List<AffinityCounter> counters = new List<AffinityCounter> { 
                new AffinityCounter(AffinityGroups.Rock, rockCount),
                new AffinityCounter(AffinityGroups.Paper, paperCount),
                new AffinityCounter(AffinityGroups.Scissors, scissorCount),
                new AffinityCounter(AffinityGroups.None, noneCount),
            };

            counters.Sort(AffinityCounter.Sort);

            // Find out which group(s) are the highest
            int previousCount = int.MinValue;
            // The list is sorted descending, so a count can be >= the previous kept count only
            // while it equals the top one. This counts the leading ties, and the first entry
            // always passes against int.MinValue. Example: counts 4, 4, 2, 1 give highestCount 2,
            // and 0, 0, 0, 0 give 4.
            int highestCount = 0;
            for( int i = 0, n = counters.Count; i < n; i++ ) {
                if( counters[i].Count >= previousCount ) {
                    highestCount++;
                    previousCount = counters[i].Count;
                }
            }

            // Anyone that matches the highest value should be big
            UpdateGroup(counters.GetRange(0, highestCount), largeIcons);

            // When all four counts tie, highestCount is 4 and an empty list is passed, so every
            // small icon is hidden.
            if( highestCount < counters.Count ) {
                int remainderIndex = highestCount;
                int remainderCount = counters.Count - remainderIndex;
                // Example: rock 4, paper 2, scissors 4, none 1 sorts to rock and scissors (in enum
                // order), then paper, then none. The large row shows the first two, and this call
                // puts paper and none in the small row.
                UpdateGroup(counters.GetRange(remainderIndex, remainderCount), smallIcons);
            } else {
                UpdateGroup(new List<AffinityCounter>(), smallIcons);
            }
        }

        /// <summary>
        /// Shows the given counters in one row in list order and hides every other group in that
        /// row. Across the two calls from Init, each group is therefore visible in exactly one row.
        /// </summary>
        private void UpdateGroup(List<AffinityCounter> counters, Dictionary<AffinityGroups, AffinityContainer> affinityContainers) {
            List<AffinityGroups> availableAffinityGroups = new List<AffinityGroups>();
            for( int i = 0; i < counters.Count; i++ ) {
                AffinityCounter counter = counters[i];
                availableAffinityGroups.Add(counter.AffinityGroup);

                AffinityContainer affinityContainer = affinityContainers[counter.AffinityGroup];
                // Setting the sibling index to the list position makes the layout group draw the
                // icons in sorted order, highest first.
                affinityContainer.IconContainer.transform.SetSiblingIndex(i);
                affinityContainer.IconContainer.SetActive(true);
                affinityContainer.CountLabel.text = counter.Count.ToString();
            }

            // Groups not passed in are deactivated, which also clears icons left visible by an
            // earlier Init.
            foreach( AffinityGroups affinityGroup in affinityContainers.Keys ) {
                if( availableAffinityGroups.IndexOf(affinityGroup) == -1 ) {
                    affinityContainers[affinityGroup].IconContainer.SetActive(false);
                }
            }
        }
    }
}
