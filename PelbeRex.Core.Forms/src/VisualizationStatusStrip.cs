/*
 * A StatusStrip subclass that adds nothing and behaves as StatusStrip.
 */
using System;
using System.Windows.Forms;

namespace PelbeRex.Core.Forms
{
    internal class VisualizationStatusStrip : StatusStrip
    {
    }
}
