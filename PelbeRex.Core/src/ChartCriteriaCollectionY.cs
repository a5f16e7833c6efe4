/*
 * Same per-project store of ChartCriteria by chart id as ChartCriteriaCollectionX, but under a
 * different tag name, so the two sets of criteria for one chart are kept apart. GetChoices adds
 * the collection to the project's Tags and the chart's entry to the collection on first use.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelbeRex.Core
{
    internal class ChartCriteriaCollectionY : KeyedCollection<int, ChartCriteria>
    {
        protected override int GetKeyForItem(ChartCriteria item)
        {
            return item.Id;
        }

        public static ChartCriteria GetChoices(int chartId, Project project)
        {
            ChartCriteriaCollectionY ssCollection;
            const string ssTag = "PelbeRexChartCriteriaChoicesCollection";

            if (!project.Tags.Contains(ssTag))
            {
                Tag ssTr = new Tag(ssTag, new ChartCriteriaCollectionY());
                project.Tags.Add(ssTr);
            }

            ssCollection = (ChartCriteriaCollectionY)(project.Tags[ssTag].Value);

            if (!ssCollection.Contains(chartId))
            {
                ssCollection.Add(new ChartCriteria(chartId));
            }

            return ssCollection[chartId];
        }
    }
}
