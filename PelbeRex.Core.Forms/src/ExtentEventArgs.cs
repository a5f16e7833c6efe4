/*
 * Event data pairing a BitmapView with an Extent, both fixed at construction and exposed
 * read-only.
 */
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class ExtentEventArgs : EventArgs
    {
        #region Private members

        private readonly BitmapView m_View;
        private readonly Extent m_Extent;

        #endregion

        #region Constructors

        public ExtentEventArgs(BitmapView view, Extent extent)
        {
            m_View = view;
            // Extent is a class, so this keeps the caller's object; a handler that changes its X,
            // Y or Zoom changes that object.
            m_Extent = extent;
        }

        #endregion

        #region Public properties

        public BitmapView View
        {
            get { return m_View; }
        }

        public Extent Extent
        {
            get { return m_Extent; }
        }

        #endregion
    }
}
