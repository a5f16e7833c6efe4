/*
 * Keeps one FileVizCriteria per file visualization id, looked up by Id. The whole collection is
 * stored in the project's tags, so repeated calls share it.
 */
using System;
using System.Collections.ObjectModel;

namespace PelbeRex.Core
{
    internal class FileVizCriteriaCollection : KeyedCollection<int, FileVizCriteria>
    {
        protected override int GetKeyForItem(FileVizCriteria item)
        {
            return item.Id;
        }

        public static FileVizCriteria GetChoices(int fileVizId, Project project)
        {
            FileVizCriteriaCollection choicesCollection;

            // The collection is created on first use. After that, the same tagged collection, and
            // the same criteria object for an id, are returned, so selections made through it last
            // as long as the tag does.
            if(!project.Tags.Contains("PelbeRexFileVizCriteriaChoicesCollection"))
            {
                Tag t = new Tag("PelbeRexFileVizCriteriaChoicesCollection", new FileVizCriteriaCollection());
                project.Tags.Add(t);
            }

            choicesCollection = (FileVizCriteriaCollection)project.Tags["PelbeRexFileVizCriteriaChoicesCollection"].Value;

            if(!choicesCollection.Contains(fileVizId))
            {
                choicesCollection.Add(new FileVizCriteria(fileVizId));
            }
            
            return choicesCollection[fileVizId];
        }
    }
}
