using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    #region Internal Types

    /// <summary>
    /// Split container.
    /// </summary>
    /// <remarks>
    /// Split container to handle suspend/resume of the parent layout.
    /// </remarks>
    internal class BaseSplitContainer : SplitContainer
    {
        #region Protected Methods

        /// <summary>
        /// Called when a mouse button is pressed.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Compositing is switched off while the splitter is dragged and restored on release.
            suspendParentLayout(false);
        }

        /// <summary>
        /// Called when a mouse button is released.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            suspendParentLayout(true);
        }


        #endregion

        #region Private Methods

        // Follow the parent hierarchy looking for a BaseTabControl or a BasePanel. Once we
        // find it, suspend/resume layout logic as appropriate.
        private void suspendParentLayout(bool resume)
        {
            var parent = Parent;

            // The whole ancestor chain is walked, so every matching ancestor is toggled, not just
            // the nearest.
            while (parent != null)
            {
                // We only want to suspend/resume on BaseTabControl or BasePanel
                if (parent.GetType() == typeof(BaseTabControl) ||
                    parent.GetType() == typeof(BasePanel))
                {
                    // We suspend/resume by toggling the WS_EX_COMPOSITED window style
                    // The WS_EX_COMPOSITED style causes a control to behave doublebuffered
                    // to the control and any of its children. It is much more granular and lightweight
                    // than calling SuspendLayout/ResumeLayout, or SuspendDrawing/ResumeDrawing

                    int windowStyle = NativeMethods.GetWindowLong(parent.Handle, NativeMethods.GWL_EXSTYLE);

                    if (resume == true)
                    {
                        // ResumeLayout: Set WS_EX_COMPOSITED
                        windowStyle |= NativeMethods.WS_EX_COMPOSITED;
                    }
                    else
                    {
                        // SuspendLayout: Unset WS_EX_COMPOSITED
                        windowStyle &= ~NativeMethods.WS_EX_COMPOSITED;
                    }

                    NativeMethods.SetWindowLong(parent.Handle, NativeMethods.GWL_EXSTYLE, windowStyle);
                }

                parent = parent.Parent;
            }
        }

        #endregion
    }

    #endregion
}
