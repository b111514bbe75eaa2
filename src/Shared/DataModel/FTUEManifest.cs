/*
 * Loads the tutorial data bundle from its first JSON object: the event table, the help menu table
 * and the help panel table. After loading events, it groups the enabled, grouped ones and gives
 * each a dependency list of its predecessors. After loading menus and panels, it attaches to every
 * menu its own panels sorted by Index.
 */
using Core;
using System;
using System.Collections.Generic;

namespace Poker.Shared.DataModel
{
    [Serializable]
    public class FTUEManifest : BundleObject
    {
        public const string PATH = "Data/FTUEManifest";

        public FTUEEvent[] Events;
        public FTUEHelpMenuDef[] HelpDefs;

        public override void Init(List<JSONObject> jsonObjects)
        {
            LoadItems(jsonObjects[0], "FTUE Events", ref Events);
            Dictionary<string, List<FTUEEvent>> groupMap = new Dictionary<string, List<FTUEEvent>>();
            foreach (FTUEEvent ftueEvent in Events)
            {
                // Disabled events and those without a group id get no dependency list here and
                // keep whatever EventDependencies they had.
                if (!ftueEvent.Enabled || string.IsNullOrEmpty(ftueEvent.GroupId)) continue;
                List<FTUEEvent> group;
                if (!groupMap.TryGetValue(ftueEvent.GroupId, out group))
                {
                    group = new List<FTUEEvent> { ftueEvent };
                    groupMap.Add(ftueEvent.GroupId, group);
                }
                else
                {
                    group.Add(ftueEvent);
                }
            }
            foreach (List<FTUEEvent> group in groupMap.Values)
            {
                group.Sort(FTUEEvent.SortOnGroupIndex);
                for (int currentIndex = 0; currentIndex < group.Count; currentIndex++)
                {
                    StringList dependencyKeys = new StringList();
                    FTUEEvent ftueEvent = group[currentIndex];
                    // Every earlier event in the sorted group becomes a dependency: keys A, B, C
                    // at indices 0, 1, 2 give A none, B [A] and C [A, B].
                    for (int dependencyIndex = 0; dependencyIndex < currentIndex; dependencyIndex++)
                    {
                        dependencyKeys.Add(group[dependencyIndex].Key);
                    }
                    ftueEvent.EventDependencies = dependencyKeys.ToArray();
                }
            }
            LoadItems(jsonObjects[0], "Help Menus", ref HelpDefs);
            FTUEHelpMenuPanelDef[] helpPanels = null;
            // The panel table only fills the menus and is not kept on the manifest.
            LoadItems(jsonObjects[0], "Help Panels", ref helpPanels);
            foreach (FTUEHelpMenuDef menuDef in HelpDefs)
            {
                List<FTUEHelpMenuPanelDef> panelsForMenu = new List<FTUEHelpMenuPanelDef>();
                foreach (FTUEHelpMenuPanelDef panelDef in helpPanels)
                {
                    // Panels whose MenuId matches no menu are dropped.
                    if (panelDef.MenuId == menuDef.Id)
                    {
                        panelsForMenu.Add(panelDef);
                    }
                }
                panelsForMenu.Sort(FTUEHelpMenuPanelDef.SortOnIndex);
                menuDef.Panels = panelsForMenu.ToArray();
            }
        }
    }
}
