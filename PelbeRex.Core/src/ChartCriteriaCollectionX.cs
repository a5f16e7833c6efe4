/*
 * Keeps one ChartCriteria per chart id for a project, stored under a fixed tag name in the
 * project's Tags. GetChoices creates the collection and the chart's entry the first time they are
 * asked for, so later calls return the same object for the same project and chart.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;

namespace PelbeRex.Core
{
    internal class ChartCriteriaCollectionX : KeyedCollection<int, ChartCriteria>
    {
        protected override int GetKeyForItem(ChartCriteria item)
        {
            return item.Id;
        }

        public static ChartCriteria GetChoices(int chartId, Project project)
        {
            ChartCriteriaCollectionX ssCollection;
            const string ssTag = "PelbeRexChartCriteriaChoicesCollectionX";

            if (!project.Tags.Contains(ssTag))
            {
                Tag ssTr = new Tag(ssTag, new ChartCriteriaCollectionX());
                project.Tags.Add(ssTr);
            }

            ssCollection = (ChartCriteriaCollectionX)(project.Tags[ssTag].Value);

            if (!ssCollection.Contains(chartId))
            {
                ssCollection.Add(new ChartCriteria(chartId));
            }

            return ssCollection[chartId];
        }
    }
}
