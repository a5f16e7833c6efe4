/*
 * Holds a Library set only through SetLibrary, and offers ModifyLayout, an empty virtual hook that
 * subclasses can override.
 */
namespace PelbeRex.Core
{
    public class LayoutProvider
    {
        private Library library;

        public Library Library
        {
            get { return library; }
            private set { library = value; }
        }

        internal void SetLibrary(Library value)
        {
            Library = value;
        }

        protected internal virtual void ModifyLayout(Layout parentLayout)
        {
        }
    }
}
