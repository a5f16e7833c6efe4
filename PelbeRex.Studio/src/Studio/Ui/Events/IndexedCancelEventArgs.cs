/*
 * Event data that carries an integer index, set by the constructor or SetIndex, plus a Cancel flag
 * a handler can set.
 */
using System;

namespace Studio.Ui.Events
{
    internal class IndexedCancelEventArgs : EventArgs
    {
        private int index;
        private bool cancel;

        public int GetIndex() => index;
        public void SetIndex(int value) { index = value; }
        public bool Cancel { get { return cancel; } set { cancel = value; } }
        public IndexedCancelEventArgs(int index) { SetIndex(index); }
    }
}
