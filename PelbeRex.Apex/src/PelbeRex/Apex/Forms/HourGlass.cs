using System;
using System.Windows.Forms;
using System.Diagnostics.CodeAnalysis;

namespace PelbeRex.Apex.Forms
{
    /// <summary>
    /// Encapsulates an hour glass object.
    /// </summary>
    public class HourGlass : IDisposable
    {
        #region Constructors

        /// <summary>
        /// Creates an <see cref="HourGlass" /> object.
        /// </summary>
        /// <remarks>
        /// By default, the hour glass will affect only the form calling.
        /// </remarks>
        public HourGlass()
            : this(HourGlassMode.Form)
        {
        }

        /// <summary>
        /// Creates an <see cref="HourGlass" /> object.
        /// </summary>
        /// <param name="mode">
        /// Whether the hour glass is active for a single form or application-wide.
        /// </param>
        public HourGlass(HourGlassMode mode)
        {
            BeginWait(mode);
        }

        #endregion

        #region Dispose

        /// <summary>
        /// Disposes the object and releases all resources.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Disposes the object and releases resources.
        /// </summary>
        /// <param name="disposing">
        /// Determines if object is being disposed or finalized.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            EndWait(disposing);
        }

        #endregion

        #region Private Methods

        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods")]
        private void BeginWait(HourGlassMode mode)
        {
            m_mode = mode;

            // The count is static and shared by every instance, so only the first of nested hour
            // glasses changes the cursor.
            if (m_formReferenceCount == 0)
            {
                // With no open form, Form mode falls back to the application-wide wait cursor.
                if ((m_mode == HourGlassMode.Form) && (Application.OpenForms.Count > 0))
                {
                    // Always the first open form, not necessarily the one doing the work.
                    Application.OpenForms[0].Cursor = Cursors.WaitCursor;
                }
                else
                {
                    Application.UseWaitCursor = true;
                }
            }

            m_formReferenceCount += 1;
        }

        private void EndWait(bool disposing)
        {
            // The count drops only once per instance and only on Dispose; a second call or
            // finalization changes nothing.
            if (disposing && (m_disposed == false))
            {
                m_formReferenceCount -= 1;
                if (m_formReferenceCount == 0)
                {
                    // Restores using this instance's mode, so when nested instances mix modes the
                    // last one out picks which cursor is reset.
                    if ((this.m_mode == HourGlassMode.Form) && (Application.OpenForms.Count > 0))
                    {
                        Application.OpenForms[0].Cursor = Cursors.Default;
                    }
                    else
                    {
                        Application.UseWaitCursor = false;
                    }
                }
            }

            m_disposed = true;
        }

        #endregion

        #region Private Members

        private bool m_disposed;
        private HourGlassMode m_mode;
        private static int m_formReferenceCount;

        #endregion

    }
}
