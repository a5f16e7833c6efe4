namespace PelbeRex.Apex.Forms
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Drawing;
    using System.Drawing.Drawing2D;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Represents a diagram that allows the user to interact with shapes.
    /// </summary>
    public class Diagram : ScrollableControl
    {
        private DiagramShape m_hitDiagramShape;
        private Point m_startMousePoint;
        private Point m_currentMousePoint;

        private int m_VerticalScroll;
        private int m_HorizontalScroll;

        private bool m_ShowDragTrack;

        private float m_Zoom = 1F;
        /// <summary>
        /// This index must point at the 1F entry of m_zoomValues so that it agrees with m_Zoom's
        /// initial value. RemoveZoom relies on the same index.
        /// </summary>
        private int m_ZoomIndex = 8;

        /// <summary>
        /// An array of possible zoom values.
        /// </summary>
        private readonly float[] m_zoomValues = new float[] { 0.2F, 0.3F, 0.4F, 0.5F, 0.6F, 0.7F, 0.8F, 0.9F, 1F, 1.2F, 1.3F, 1.4F, 1.5F, 1.6F, 1.7F, 1.8F, 1.9F };

        private readonly DiagramShapeCollection m_shapes = new DiagramShapeCollection();
        private readonly DiagramShapeCollection m_SelectedShapes = new DiagramShapeCollection();
        private readonly ToolTip m_diagramToolTip = new ToolTip();

        private readonly Pen m_selectionRectanglePen = new Pen(Color.FromArgb(164, 195, 235), -1);
        private readonly SolidBrush m_selectionRectangleBrush = new SolidBrush(Color.FromArgb(128, Color.FromArgb(203, 226, 252)));
        private Rectangle m_selectionRectangle = Rectangle.Empty;

        private readonly Pen m_shapeSelectionPen = new Pen(Color.FromArgb(164, 195, 235), -1);
        private readonly SolidBrush m_shapeSelectionBrush = new SolidBrush(Color.FromArgb(192, Color.FromArgb(201, 222, 245)));

        private readonly Pen m_inactiveShapeSelectionPen = new Pen(Color.DarkGray, -1);
        private readonly SolidBrush m_inactiveShapeSelectionBrush = new SolidBrush(Color.FromArgb(192, Color.FromArgb(245, 245, 245)));

        private Rectangle m_mouseClickRectangle = Rectangle.Empty;
        private Rectangle m_workspaceRectangle = Rectangle.Empty;
        private bool m_showToolTips = true;
        private bool m_currentlyShowingToolTip;
        private bool m_isReadOnly;

        /// <summary>
        /// Occurs when the zoom changes.
        /// </summary>
        [Description("Occurs when the zoom changes.")]
        [Category("Behavior")]
        public event EventHandler<EventArgs> ZoomChanged;

        /// <summary>
        /// Occurs when the shape selection changes.
        /// </summary>
        [Description("Occurs when the shape selection changes.")]
        [Category("Behavior")]
        public event EventHandler<EventArgs> ShapeSelectionChanged;

        /// <summary>
        /// Occurs when selected shapes are being dragged.
        /// </summary>
        [Description("Occurs when selected shapes are being dragged.")]
        [Category("Behavior")]
        public event EventHandler<DiagramDragEventArgs> DragSelectedShapes;

        /// <summary>
        /// Occurs when selected shapes are dropped on the diagram.
        /// </summary>
        [Description("Occurs when selected shapes are dropped on the diagram.")]
        [Category("Behavior")]
        public event EventHandler<DiagramDragEventArgs> DropSelectedShapes;

        /// <summary>
        /// Occurs when a diagram shape is clicked.
        /// </summary>
        [Description("Occurs when a diagram shape is clicked.")]
        [Category("Behavior")]
        public event EventHandler<DiagramMouseEventArgs> ShapeClicked;

        /// <summary>
        /// Occurs when a diagram shape is double-clicked.
        /// </summary>
        [Description("Occurs when a diagram shape is double-clicked.")]
        [Category("Behavior")]
        public event EventHandler<DiagramMouseEventArgs> ShapeDoubleClicked;

        /// <summary>
        /// Initializes a new instance of the <see cref="Diagram"/> class.
        /// </summary>
        public Diagram()
        {
            this.AutoScroll = true;
            AllowDrop = true;

            // These styles paint the whole control in one double-buffered pass and repaint on
            // resize. This avoids flicker while the view is zoomed and scrolled.
            SetStyle(ControlStyles.AllPaintingInWmPaint, true);
            SetStyle(ControlStyles.ResizeRedraw, true);
            SetStyle(ControlStyles.OptimizedDoubleBuffer, true);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && !this.IsDisposed)
            {
                // The tooltip is hidden before it is disposed a few lines below.
                HideToolTip();

                // Shapes are owned by the diagram and are disposed together with it.
                RemoveAllShapes();

                this.m_selectionRectanglePen.Dispose();
                this.m_selectionRectangleBrush.Dispose();
                this.m_shapeSelectionPen.Dispose();
                this.m_shapeSelectionBrush.Dispose();
                this.m_inactiveShapeSelectionPen.Dispose();
                this.m_inactiveShapeSelectionBrush.Dispose();
                this.m_diagramToolTip.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Gets the instance of the <see cref="ToolTip"/> class that is used to display shape tool tips on this control.
        /// </summary>
        public ToolTip DiagramToolTip
        {
            get
            {
                return this.m_diagramToolTip;
            }
        }

        /// <summary>
        /// Gets the workspace rectangle where the user can select and interact with shapes.
        /// </summary>
        public Rectangle WorkspaceRectangle
        {
            get
            {
                return this.m_workspaceRectangle;
            }
        }

        /// <summary>
        /// Gets a collection of all shapes on the diagram.
        /// </summary>
        public IEnumerable<DiagramShape> Shapes
        {
            get
            {
                return this.m_shapes;
            }
        }

        /// <summary>
        /// Gets a collection of currently-selected shapes on the diagram.
        /// </summary>
        public IEnumerable<DiagramShape> SelectedShapes
        {
            get
            {
                return this.m_SelectedShapes;
            }
        }

        /// <summary>
        /// Gets the last point on the workspace where the mouse button was pressed down.
        /// </summary>
        public Point StartMousePoint
        {
            get
            {
                return this.m_startMousePoint;
            }
        }

        /// <summary>
        /// Gets the current point on the workspace where the mouse is.
        /// </summary>
        public Point CurrentMousePoint
        {
            get
            {
                return this.m_currentMousePoint;
            }
        }

        /// <summary>
        /// Gets the zoom factor to apply to the workspace.
        /// </summary>
        public float Zoom
        {
            get
            {
                return this.m_Zoom;
            }
        }

        /// <summary>
        /// Gets the minimum zoom factor.
        /// </summary>
        public float MinimumZoom
        {
            get
            {
                return this.m_zoomValues[0];
            }
        }

        /// <summary>
        /// Gets the maximum zoom factor.
        /// </summary>
        public float MaximumZoom
        {
            get
            {
                // Index 16 is the last of the 17 entries, so adding or removing zoom steps
                // requires changing this index.
                return this.m_zoomValues[16];
            }
        }

        /// <summary>
        /// Gets or sets the value that represents how far down the workspace is scrolled.
        /// </summary>
        public int VerticalScrollValue
        {
            get
            {
                return this.m_VerticalScroll;
            }

            set
            {
                // The manual scroll values are used by OnPaint and TranslateToWorkspace only when
                // AutoScroll is false.
                this.m_VerticalScroll = value;
            }
        }

        /// <summary>
        /// Gets or sets the value that represents how far right the workspace is scrolled.
        /// </summary>
        public int HorizontalScrollValue
        {
            get
            {
                return this.m_HorizontalScroll;
            }

            set
            {
                this.m_HorizontalScroll = value;
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether to show shape tool tips on the control.
        /// </summary>
        public bool ShowToolTips
        {
            get
            {
                return this.m_showToolTips;
            }

            set
            {
                this.m_showToolTips = value;

                // Turning tooltips off also closes any tooltip currently visible.
                if (!value)
                {
                    HideToolTip();
                }
            }
        }

        /// <summary>
        /// Gets or sets the value indicating whether the control is in read-only mode.
        /// </summary>
        public bool IsReadOnly
        {
            get
            {
                return this.m_isReadOnly;
            }

            set
            {
                this.m_isReadOnly = value;
                // Changing the mode triggers a repaint, so any drawing that depends on it stays
                // current.
                this.Invalidate();
            }
        }

        /// <summary>
        /// Sets the workspace width and height.
        /// </summary>
        /// <param name="width">The workspace width.</param>
        /// <param name="height">The workspace height.</param>
        public virtual void SetWorkspaceDimensions(int width, int height)
        {
            // Zero or negative sizes are rejected, so the scroll size computed afterwards is
            // always positive.
            if (width <= 0 || height <= 0)
            {
                throw new ArgumentException("The Width and the Height must be greater than 0");
            }

            this.m_workspaceRectangle = new Rectangle(0, 0, width, height);
            UpdateScrollState();
        }

        /// <summary>
        /// Adds a shape to the diagram at the top of the Z-order.
        /// </summary>
        /// <param name="shape">The shape to add.</param>
        public virtual void AddShape(DiagramShape shape)
        {
            AddShape(shape, DiagramZOrder.First);
        }

        /// <summary>
        /// Adds a shape to the diagram with the specified Z-order.
        /// </summary>
        /// <param name="shape">The shape to add.</param>
        /// <param name="zOrder">The Z-order of the added shape.</param>
        public virtual void AddShape(DiagramShape shape, DiagramZOrder zOrder)
        {
            // Only the top-left corner is checked, and the test is strict. A shape whose X equals
            // the workspace width is accepted, and a shape may extend past the right or bottom
            // edge.
            if (shape.Bounds.X > this.m_workspaceRectangle.Width ||
                shape.Bounds.Y > this.m_workspaceRectangle.Height)
            {
                throw new ArgumentException("The shape's location is outside of the workspace.");
            }

            // Shapes are painted in list order and hit-tested from the end. Appending therefore
            // puts the shape on top, and inserting at 0 puts it at the bottom.
            if (zOrder == DiagramZOrder.First)
            {
                this.m_shapes.Add(shape);
            }
            else
            {
                this.m_shapes.Insert(0, shape);
            }

            Invalidate();
        }

        /// <summary>
        /// Removes a shape from the diagram.
        /// </summary>
        /// <param name="shape">The shape to remove.</param>
        public virtual void RemoveShape(DiagramShape shape)
        {
            this.m_shapes.Remove(shape);
            this.m_SelectedShapes.Remove(shape);
            // The diagram disposes removed shapes, so a shape must not be used after it has been
            // removed.
            shape.Dispose();
            Invalidate();
        }

        /// <summary>
        /// Removes all shapes from the diagram.
        /// </summary>
        public void RemoveAllShapes()
        {
            // This loop runs backwards because RemoveShape removes each item from m_shapes.
            // Indexing forward would skip elements.
            for (int i = this.m_shapes.Count - 1; i >= 0; i--)
            {
                DiagramShape shape = this.m_shapes[i];
                RemoveShape(shape);
            }
        }

        /// <summary>
        /// Removes the selected shapes from the diagram.
        /// </summary>
        public void RemoveSelectedShapes()
        {
            // This loop runs backwards because RemoveShape also removes the shape from
            // m_SelectedShapes.
            for (int i = this.m_SelectedShapes.Count - 1; i >= 0; i--)
            {
                DiagramShape shape = this.m_SelectedShapes[i];
                RemoveShape(shape);
            }

            Invalidate();
        }

        /// <summary>
        /// Selects a shape.
        /// </summary>
        public void SelectShape(DiagramShape shape)
        {
            shape.IsSelected = true;

            // This check keeps m_SelectedShapes free of duplicates when an already selected shape
            // is selected again.
            if (!this.m_SelectedShapes.Contains(shape))
            {
                this.m_SelectedShapes.Add(shape);
            }

            Invalidate();
        }

        /// <summary>
        /// Selects all shapes.
        /// </summary>
        public void SelectAllShapes()
        {
            // Clear the list of selected shapes
            this.m_SelectedShapes.Clear();

            // This iterates over m_shapes, not m_SelectedShapes, because SelectShape adds to the
            // selected list during the loop.
            foreach (DiagramShape shape in this.m_shapes)
            {
                SelectShape(shape);
            }

            Invalidate();
        }

        /// <summary>
        /// Deselects a shape.
        /// </summary>
        /// <param name="shape">The shape to deselect.</param>
        public void DeselectShape(DiagramShape shape)
        {
            shape.IsSelected = false;
            this.m_SelectedShapes.Remove(shape);
            Invalidate();
        }

        /// <summary>
        /// Deselects all shapes.
        /// </summary>
        public void DeselectAllShapes()
        {
            // This iterates over m_shapes because DeselectShape removes from m_SelectedShapes.
            // Enumerating that list here would modify it mid-loop. It also clears IsSelected on
            // shapes that are not in the list.
            foreach (DiagramShape shape in this.m_shapes)
            {
                DeselectShape(shape);
            }

            Invalidate();
        }

        /// <summary>
        /// The index is clamped to the array bounds, so repeated ZoomIn or ZoomOut calls stop at
        /// the end values. ZoomChanged is still raised when the clamped index equals the current
        /// one.
        /// </summary>
        private void SetZoomIndex(int newZoomIndex)
        {
            // Clip the new zoom value if it's outside of the valid index
            int checkedZoom = newZoomIndex;
            if (checkedZoom < 0)
            {
                checkedZoom = 0;
            }

            if (checkedZoom > this.m_zoomValues.GetUpperBound(0))
            {
                checkedZoom = this.m_zoomValues.GetUpperBound(0);
            }

            // Set the new zoom index and zoom value
            this.m_ZoomIndex = checkedZoom;
            // The scroll size must be recomputed after m_Zoom changes, because UpdateScrollState
            // reads the new factor.
            this.m_Zoom = this.m_zoomValues[this.m_ZoomIndex];

            // Update the scroll state
            UpdateScrollState();

            // Refresh the control
            Invalidate();

            // Trigger zoom update event
            OnZoomChanged(EventArgs.Empty);
        }

        /// <summary>
        /// Zooms in by one zoom factor.
        /// </summary>
        public void ZoomIn()
        {
            SetZoomIndex(this.m_ZoomIndex + 1);
        }

        /// <summary>
        /// Zooms out by one zoom factor.
        /// </summary>
        public void ZoomOut()
        {
            SetZoomIndex(this.m_ZoomIndex - 1);
        }

        /// <summary>
        /// Removes the zoom factor and sets it back to 100%.
        /// </summary>
        public void RemoveZoom()
        {
            // Index 8 is the 1F entry in m_zoomValues.
            SetZoomIndex(8);
        }

        /// <summary>
        /// Raises the <see cref="ShapeSelectionChanged"/> event.
        /// </summary>
        protected virtual void OnShapeSelectionChanged()
        {
            ShapeSelectionChanged?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Raises the <see cref="DragSelectedShapes"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnDragSelectedShapes(DiagramDragEventArgs e)
        {
            DragSelectedShapes?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="DropSelectedShapes"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnDropSelectedShapes(DiagramDragEventArgs e)
        {
            DropSelectedShapes?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ShapeClicked"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnShapeClicked(DiagramMouseEventArgs e)
        {
            ShapeClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ShapeDoubleClicked"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected virtual void OnShapeDoubleClicked(DiagramMouseEventArgs e)
        {
            ShapeDoubleClicked?.Invoke(this, e);
        }

        /// <summary>
        /// Raises the <see cref="ZoomChanged"/> event.
        /// </summary>
        /// <param name="args">The event arguments.</param>
        protected virtual void OnZoomChanged(EventArgs args)
        {
            ZoomChanged?.Invoke(this, args);
        }

        /// <summary>
        /// Updates the scroll state of the control.
        /// </summary>
        protected void UpdateScrollState()
        {
            if (AutoScroll)
            {
                // The scrollable area is the workspace scaled by the zoom. For example, a
                // workspace 1000 wide at zoom 1.5 needs a minimum scroll width of 1500 pixels.
                float newWidth = m_workspaceRectangle.Width * m_Zoom;
                float newHeight = m_workspaceRectangle.Height * m_Zoom;
                this.AutoScrollMinSize = new Size(Convert.ToInt32(newWidth), Convert.ToInt32(newHeight));
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseDoubleClick"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);

            if (e.Button == MouseButtons.Left && this.m_hitDiagramShape != null)
            {
                DiagramMouseEventArgs eventArgs = new DiagramMouseEventArgs(this.m_hitDiagramShape);
                OnShapeDoubleClicked(eventArgs);
            }
        }

        private void HandleRightMouseDown()
        {
            // A right-click on an unselected shape without Ctrl replaces the selection. A
            // right-click on an already selected shape keeps the current multi-selection, so a
            // context action applies to all of them.
            this.m_hitDiagramShape = GetShapeAtStartPoint();

            // At this point, the user clicked somewhere on the diagram
            if (this.m_hitDiagramShape != null)
            {
                // At this point, the user right-clicked a shape

                // If the newly-clicked shape is not currently selected, then deselect all shapes
                if (!SelectedShapes.Contains(this.m_hitDiagramShape) &&
                    ModifierKeys != Keys.Control)
                {
                    DeselectAllShapes();
                }

                SelectShape(this.m_hitDiagramShape);
                OnShapeSelectionChanged();
            }
        }

        private void HandleLeftMouseDown(MouseEventArgs e)
        {
            this.m_hitDiagramShape = GetShapeAtStartPoint();

            // At this point, the user clicked somewhere on the diagram
            if (this.m_hitDiagramShape == null)
            {
                // At this point, the user clicked somewhere where there isn't a shape

                // Deselect all shapes if the control key was not pressed
                if (ModifierKeys != Keys.Control)
                {
                    DeselectAllShapes();
                }
            }
            else
            {
                // At this point, the user clicked somewhere on a shape

                // If the newly-clicked shape is not currently selected, then deselect all shapes
                if (!SelectedShapes.Contains(this.m_hitDiagramShape) &&
                    ModifierKeys != Keys.Control)
                {
                    DeselectAllShapes();

                    // Select the newly-selected shape
                    SelectShape(this.m_hitDiagramShape);
                }

                // Create a drag rectangle around the mouse position
                Size dragSize = SystemInformation.DragSize;
                this.m_mouseClickRectangle = new Rectangle(
                    new Point(Convert.ToInt32(this.m_startMousePoint.X - (dragSize.Width / 2.0 / this.m_Zoom)),
                    Convert.ToInt32(this.m_startMousePoint.Y - (dragSize.Height / 2.0 / this.m_Zoom))),
                    new Size(Convert.ToInt32(dragSize.Width / this.m_Zoom), Convert.ToInt32(dragSize.Height / this.m_Zoom)));

                DiagramMouseEventArgs eventArgs = new DiagramMouseEventArgs(this.m_hitDiagramShape);
                OnShapeClicked(eventArgs);
            }

            OnShapeSelectionChanged();
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseDown"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            // Focus on the control (just in case it isn't focused already)
            Focus();

            // Hide the tooltip if it's currently visible just in case the mouse is up over a shape
            HideToolTip();

            // Remove the current selection rectangle
            this.m_selectionRectangle = Rectangle.Empty;

            // Record the mouse click position on the workspace
            this.m_startMousePoint = TranslateToWorkspace(e.X, e.Y);
            this.m_currentMousePoint = this.m_startMousePoint;

            if (e.Button == MouseButtons.Right)
            {
                HandleRightMouseDown();
            }
            else if (e.Button == MouseButtons.Left)
            {
                HandleLeftMouseDown(e);
            }
        }

        private void HandleLeftMouseDrag()
        {
            if (this.m_hitDiagramShape != null)
            {
                // If the mouse has left the selected shape drag rectangle already then start the drag
                if (!this.m_mouseClickRectangle.Contains(this.m_currentMousePoint))
                {
                    // If the clicked shape is not selected, then select it
                    if (!SelectedShapes.Contains(this.m_hitDiagramShape))
                    {
                        SelectShape(this.m_hitDiagramShape);
                    }

                    // Read-only mode only blocks the drag. Selection changes above still happen.
                    if (!this.m_isReadOnly)
                    {
                        // Start the drag operation
                        DiagramDropData dropData = new DiagramDropData(this);

                        // Use "All" since we check afterwards if the CTRL key is pressed
                        DoDragDrop(dropData, DragDropEffects.All);
                    }
                }
            }
            else
            {
                // Create the selection rectangle
                CalculateSelectionRectangle();

                // Iterate through all shapes and see which ones are inside the selection rectangle
                foreach (DiagramShape shape in this.m_shapes)
                {
                    if (this.m_selectionRectangle.Contains(shape.Bounds))
                    {
                        SelectShape(shape);
                    }
                    else
                    {
                        DeselectShape(shape);
                    }
                }

                Invalidate();
            }
        }

        private void HandleMouseHover(MouseEventArgs e)
        {
            // Scan backwards through the shapes to find out what shape the mouse is currently over
            bool shapeFound = false;

            for (int i = this.m_shapes.Count - 1; i >= 0; i--)
            {
                DiagramShape shape = this.m_shapes[i];

                if (!shape.Bounds.Contains(this.m_currentMousePoint))
                {
                    continue;
                }

                shapeFound = true;

                // Once a tooltip is shown, it is not re-shown on every mouse move over the same
                // shape. HideToolTip clears the flag.
                if (!m_currentlyShowingToolTip)
                {
                    string toolTipText = shape.GetToolTipText();

                    // A shape that returns null text shows no tooltip. Tooltips are also shown
                    // only while the diagram has focus.
                    if (toolTipText != null && Focused)
                    {
                        // Show the tooltip

                        // Find the coordinates where to display the tooltip.
                        // Display it to the left of the width of the tooltip with a
                        // small offset to the right

                        // Find out the mouse location in respect to the shape
                        int pixelsFromRightOfShape = Convert.ToInt32((shape.Bounds.Left +
                            shape.Bounds.Width - this.m_currentMousePoint.X) * m_Zoom);
                        int pixelsFromTopOfShape = Convert.ToInt32((this.m_currentMousePoint.Y -
                            shape.Bounds.Top) * this.m_Zoom);

                        // Position the tooltip relative to the mouse cursor
                        Point toolTipCoords = new Point(e.Location.X + pixelsFromRightOfShape + 4,
                            e.Location.Y - pixelsFromTopOfShape - 2);

                        ShowToolTip(toolTipText, toolTipCoords);
                    }
                }

                break;
            }

            // No shapes found - cancel the current tooltip if any and quit
            if (!shapeFound)
            {
                HideToolTip();
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseMove"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            this.m_currentMousePoint = TranslateToWorkspace(e.X, e.Y);

            if (e.Button == MouseButtons.Left)
            {
                HandleLeftMouseDrag();
            }
            else if (e.Button == MouseButtons.None && this.m_showToolTips)
            {
                HandleMouseHover(e);
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseUp"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            if (e.Button == MouseButtons.Left)
            {
                // The Ctrl toggle happens on release so that a Ctrl-press on a shape can still
                // start a drag. For a shape that was not selected at press time, the toggle
                // selects it. For one that was selected, the toggle deselects it.
                if (ModifierKeys == Keys.Control && this.m_hitDiagramShape != null)
                {
                    ToggleShapeSelection(this.m_hitDiagramShape);
                }

                OnShapeSelectionChanged();
            }

            // Remove the current selection rectangle
            this.m_selectionRectangle = Rectangle.Empty;
            Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="Control.MouseWheel"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // One standard wheel notch is 120. Only a full upward notch or more zooms in, and
            // every other delta, including smaller positive ones, zooms out.
            if (e.Delta >= 120)
            {
                ZoomIn();
            }
            else
            {
                ZoomOut();
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.KeyDown"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            switch (e.KeyCode)
            {
                case Keys.Oemplus:
                    // Zooming happens only when Ctrl alone is held. Ctrl combined with another
                    // modifier does not match.
                    if (ModifierKeys == Keys.Control)
                    {
                        ZoomIn();
                    }
                    break;
                case Keys.OemMinus:
                    if (ModifierKeys == Keys.Control)
                    {
                        ZoomOut();
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.VisibleChanged"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);

            // The tooltip is hidden when visibility changes so it does not stay on screen after
            // the diagram is hidden.
            HideToolTip();
        }

        /// <summary>
        /// Draws the shapes.
        /// </summary>
        protected virtual void DrawShapes(Graphics graphics)
        {
            // Iterate through all shapes and draw them
            foreach (DiagramShape shape in this.m_shapes)
            {
                if (shape.IsSelected)
                {
                    // If the shape is selected, draw a selection rectangle behind it
                    Rectangle selectionRectangle = shape.Bounds;
                    // The highlight extends 20 units beyond the shape on each side. For example, a
                    // 100x50 shape gets a 140x90 highlight. It is drawn before the shape, so it
                    // sits behind it.
                    selectionRectangle.Inflate(20, 20);

                    // Focused and unfocused states use different colours. OnGotFocus and
                    // OnLostFocus invalidate the control so the highlight switches.
                    if (Focused)
                    {
                        // The diagram has focus - draw the selection rectangle with emphasis
                        graphics.FillRectangle(this.m_shapeSelectionBrush, selectionRectangle);
                        graphics.DrawRectangle(m_shapeSelectionPen, selectionRectangle);
                    }
                    else
                    {
                        // The diagram doesn't have focus - draw the selection rectangle without emphasis
                        graphics.FillRectangle(this.m_inactiveShapeSelectionBrush, selectionRectangle);
                        graphics.DrawRectangle(m_inactiveShapeSelectionPen, selectionRectangle);
                    }
                }

                shape.Render(graphics);
            }
        }

        /// <summary>
        /// Draws all diagram elements.
        /// </summary>
        /// <param name="graphics">The graphics object to draw on.</param>
        protected virtual void DrawAll(Graphics graphics)
        {
            DrawShapes(graphics);
        }

        /// <summary>
        /// Raises the <see cref="Control.LostFocus"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnLostFocus(EventArgs e)
        {
            base.OnLostFocus(e);

            HideToolTip();
            Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="Control.GotFocus"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);

            Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="Control.Paint"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnPaint(PaintEventArgs e)
        {
            // Store the current graphics transform matrix
            Matrix savedTransform = e.Graphics.Transform;

            // Apply the current transform
            Matrix transform;

            // Use a different transform method depending on whether we are using AutoScroll
            if (this.AutoScroll)
            {
                // AutoScrollPosition is negative once the view is scrolled, so it can be used
                // directly as the pixel offset after scaling.
                transform = new Matrix(Zoom, 0, 0, Zoom, AutoScrollPosition.X, AutoScrollPosition.Y);
            }
            else
            {
                // The manual scroll values are stored as positive distances, so they are negated
                // here to shift the drawing up and left.
                transform = new Matrix(Zoom, 0, 0, Zoom, -(this.m_HorizontalScroll), -this.m_VerticalScroll);
            }

            // Everything drawn until the transform is restored is in workspace coordinates and is
            // scaled and scrolled with the view.
            e.Graphics.Transform = transform;

            // Draw all elements on the diagram
            DrawAll(e.Graphics);

            // Draw the selection rectangle if there is currently one being shown
            DrawSelectionRectangle(e.Graphics);

            // Draw the drag if there is a drag out being performing internally
            DrawDragTrack(e.Graphics);

            // Restore matrix
            e.Graphics.Transform = savedTransform;
            // Restoring the saved transform first means the border below is drawn in raw client
            // pixels. It therefore stays on the control edge at any zoom or scroll.
            transform.Dispose();

            // Draw a line around the border of the control
            using (Pen borderPen = new Pen(Color.FromArgb(208, 215, 229)))
            {
                // The width and height are reduced by one because DrawRectangle also paints the
                // right and bottom edge pixels, which would otherwise fall outside the client
                // area.
                Rectangle borderRectangle = new Rectangle(0, 0, Width - 1, Height - 1);
                e.Graphics.DrawRectangle(borderPen, borderRectangle);
            }
        }

        /// <summary>
        /// Raises the <see cref="Control.DragDrop"/> event.
        /// </summary>
        /// <param name="drgevent">The event data.</param>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            // Get the drop point
            Point p = this.PointToClient(new Point(drgevent.X, drgevent.Y));
            // The drop point is converted from screen to client to workspace coordinates, so the
            // offset below is in workspace units.
            this.m_currentMousePoint = TranslateToWorkspace(p.X, p.Y);

            if (!IsValidDropData(drgevent))
            {
                // This is not a valid type of drop
                return;
            }

            DiagramDropData dropData = GetDropData(drgevent);

            // Allow entities to react to the mouse drop and take action if they wish
            DiagramDragEventArgs eventArgs = new DiagramDragEventArgs(dropData.SourceDiagram);
            // A handler can set Handled to take over the drop, in which case the default move or
            // copy is skipped.
            OnDropSelectedShapes(eventArgs);

            // If the diagram entities were not dropped somewhere specific then just process the drag as normal
            if (!eventArgs.Handled)
            {
                // Get the difference between the drop point
                // and the drag start point
                int offsetX = this.m_currentMousePoint.X - this.m_startMousePoint.X;
                int offsetY = this.m_currentMousePoint.Y - this.m_startMousePoint.Y;

                // Ctrl at drop time chooses a copy rather than a move, matching the effect shown
                // during DragOver.
                if (ModifierKeys == Keys.Control)
                {
                    foreach (DiagramShape diagramShape in this.m_SelectedShapes)
                    {
                        DiagramShape newShape = diagramShape.Copy();
                        newShape.SetLocation(diagramShape.Bounds.X + offsetX, diagramShape.Bounds.Y + offsetY);
                        // The copies go into m_shapes on top of the Z-order and are not selected.
                        // The selected list being enumerated is not changed by this call.
                        AddShape(newShape);
                    }
                }
                else
                {
                    foreach (DiagramShape diagramShape in this.m_SelectedShapes)
                    {
                        diagramShape.SetLocation(diagramShape.Bounds.X + offsetX, diagramShape.Bounds.Y + offsetY);
                    }
                }
            }

            this.m_ShowDragTrack = false;
            Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="Control.DragLeave"/> event.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnDragLeave(EventArgs e)
        {
            this.m_ShowDragTrack = false;
            Invalidate();
        }

        /// <summary>
        /// Raises the <see cref="Control.DragOver"/> event.
        /// </summary>
        /// <param name="drgevent">The event data.</param>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            Point p = this.PointToClient(new Point(drgevent.X, drgevent.Y));
            this.m_currentMousePoint = TranslateToWorkspace(p.X, p.Y);

            if (!IsValidDropData(drgevent))
            {
                // This is not a valid type of drop
                drgevent.Effect = DragDropEffects.None;
                return;
            }

            // A pointer outside the workspace refuses the drop, which also hides the drag track.
            if (!this.m_workspaceRectangle.Contains(this.m_currentMousePoint))
            {
                drgevent.Effect = DragDropEffects.None;
                return;
            }

            DiagramDropData dropData = GetDropData(drgevent);

            if (ModifierKeys == Keys.Control)
            {
                drgevent.Effect = DragDropEffects.Copy;
            }
            else
            {
                drgevent.Effect = DragDropEffects.Move;
            }

            // Allow entities to react to the mouse dragging over a specific region
            DiagramDragEventArgs eventArgs = new DiagramDragEventArgs(dropData.SourceDiagram);
            OnDragSelectedShapes(eventArgs);

            // A handled drag-over event may override the Copy or Move effect chosen from the Ctrl
            // key.
            if (eventArgs.Handled)
            {
                drgevent.Effect = eventArgs.Effect;
            }

            // Enable or disable the track drawing that indicates where the mouse is dropping
            // the entities
            this.m_ShowDragTrack = (drgevent.Effect != DragDropEffects.None);

            Invalidate();
        }

        private static bool IsValidDropData(DragEventArgs d)
        {
            // Drag data is matched by this format name, with autoConvert enabled. It must stay in
            // step with the data placed by DoDragDrop.
            return d.Data.GetDataPresent("PelbeRex.Apex.Forms.DiagramDropData", true);
        }

        private static DiagramDropData GetDropData(DragEventArgs d)
        {
            return (DiagramDropData)d.Data.GetData("PelbeRex.Apex.Forms.DiagramDropData", true);
        }

        private void DrawDragTrack(Graphics graphics)
        {
            if (this.m_ShowDragTrack)
            {
                // Draw a dropping rectangle around the mouse with the same size of the diagram entities
                int offsetX = this.m_currentMousePoint.X - this.m_startMousePoint.X;
                int offsetY = this.m_currentMousePoint.Y - this.m_startMousePoint.Y;

                // The outlines of the selected shapes are drawn shifted by the current drag
                // offset, using the workspace transform set in OnPaint.
                foreach (DiagramShape diagramShape in this.m_SelectedShapes)
                {
                    int x = diagramShape.Bounds.X + offsetX;
                    int y = diagramShape.Bounds.Y + offsetY;
                    graphics.DrawRectangle(this.m_selectionRectanglePen, x, y, diagramShape.Bounds.Width,
                        diagramShape.Bounds.Height);
                }
            }
        }

        /// <summary>
        /// Converts a client-area pixel into workspace coordinates by inverting the same zoom and
        /// scroll mapping that OnPaint applies. Matrix.Translate prepends by default, so the offset
        /// is applied before the scale and must be given in workspace units. That is why the scroll
        /// is divided by the zoom. For example, with zoom 2 and a scroll position of -100, the
        /// translation is -50, which the scale turns back into -100 pixels. Inverting then maps
        /// client X 300 to (300 + 100) / 2 = 150.
        /// </summary>
        private Point TranslateToWorkspace(int x, int y)
        {
            Matrix matrix = new Matrix(m_Zoom, 0, 0, m_Zoom, 0, 0);

            // Get the inverted zoom so the mouse coordinates can be translated back to the workspace size independent of the zoom
            // This will in turn allow the scroll position to be taken into consideration
            float invertZoom = 1 / this.m_Zoom;

            if (this.AutoScroll)
            {
                // Translate using the auto-scroll values normalised with the current zoom
                matrix.Translate(this.AutoScrollPosition.X * invertZoom, this.AutoScrollPosition.Y * invertZoom);
            }
            else
            {
                int actualHorizontalScroll = -this.m_HorizontalScroll;
                int actualVerticalScroll = -this.m_VerticalScroll;

                // Translate using the scroll values normalised with the current zoom
                matrix.Translate(actualHorizontalScroll * invertZoom, actualVerticalScroll * invertZoom);
            }

            // The matrix maps workspace to client. Inverting it gives the client-to-workspace
            // direction this method needs.
            matrix.Invert(); // Invert the translation
            Point[] pts = new[] { new Point(x, y) };
            matrix.TransformPoints(pts);
            // Matrix wraps a GDI+ handle, so it is disposed here rather than left for the
            // finalizer.
            matrix.Dispose();

            return pts[0];
        }

        /// <summary>
        /// The shape is removed before toggling and re-added only if it ends up selected. The list
        /// therefore holds it at most once either way.
        /// </summary>
        private void ToggleShapeSelection(DiagramShape diagramShape)
        {
            this.m_SelectedShapes.Remove(diagramShape);

            // Toggle the selection state
            diagramShape.IsSelected = !diagramShape.IsSelected;

            // If the shape is now selected then add it to the selected shapes list
            if (diagramShape.IsSelected)
            {
                this.m_SelectedShapes.Add(diagramShape);
            }

            Invalidate();
        }

        /// <summary>
        /// The last shape in the list is on top, so scanning from the end returns the topmost shape
        /// under the press point, or null if none is hit.
        /// </summary>
        private DiagramShape GetShapeAtStartPoint()
        {
            // Scan backwards through the shapes to find out what shape the mouse is currently over
            for (int i = this.m_shapes.Count - 1; i >= 0; i--)
            {
                DiagramShape diagramShape = this.m_shapes[i];

                if (diagramShape.HitTest(this.m_startMousePoint))
                {
                    return diagramShape;
                }
            }

            return null;
        }

        private void DrawSelectionRectangle(Graphics graphics)
        {
            if (!this.m_selectionRectangle.IsEmpty)
            {
                graphics.FillRectangle(this.m_selectionRectangleBrush, this.m_selectionRectangle);
                graphics.DrawRectangle(this.m_selectionRectanglePen, this.m_selectionRectangle);
            }
        }

        /// <summary>
        /// This builds a rectangle with a non-negative size from two corners regardless of drag
        /// direction. For example, a start point of (50, 80) and a current point of (20, 100) give
        /// X 20, Y 80, width 30, and height 20. Despite its name, selectionRectRight holds the
        /// width.
        /// </summary>
        private void CalculateSelectionRectangle()
        {
            int selectionRectLeft;
            int selectionRectRight;

            // Calculate the width
            if (this.m_currentMousePoint.X > this.m_startMousePoint.X)
            {
                selectionRectRight = this.m_currentMousePoint.X - this.m_startMousePoint.X;
                selectionRectLeft = this.m_startMousePoint.X;
            }
            else
            {
                selectionRectRight = this.m_startMousePoint.X - this.m_currentMousePoint.X;
                selectionRectLeft = this.m_currentMousePoint.X;
            }

            int selectionRectHeight;
            int selectionRectTop;

            // Calculate the height
            if (this.m_currentMousePoint.Y > this.m_startMousePoint.Y)
            {
                selectionRectHeight = this.m_currentMousePoint.Y - this.m_startMousePoint.Y;
                selectionRectTop = this.m_startMousePoint.Y;
            }
            else
            {
                selectionRectHeight = this.m_startMousePoint.Y - this.m_currentMousePoint.Y;
                selectionRectTop = this.m_currentMousePoint.Y;
            }

            this.m_selectionRectangle.X = selectionRectLeft;
            this.m_selectionRectangle.Y = selectionRectTop;
            this.m_selectionRectangle.Width = selectionRectRight;
            this.m_selectionRectangle.Height = selectionRectHeight;
        }

        private void ShowToolTip(string toolTipText, Point toolTipCoords)
        {
            this.m_diagramToolTip.Show(toolTipText, this, toolTipCoords);
            this.m_currentlyShowingToolTip = true;
        }

        private void HideToolTip()
        {
            this.m_diagramToolTip.Hide(this);
            this.m_currentlyShowingToolTip = false;
        }
    }
}
