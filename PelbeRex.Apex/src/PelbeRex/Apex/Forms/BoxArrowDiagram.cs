/*
 * Lays out box shapes on a fixed grid of equal square cells and routes arrowed connector lines
 * between them as chains of horizontal and vertical segments. Property setters recompute the cell
 * geometry through Resize and then repaint. Shapes are indexed by (row, column) in a lookup that
 * AddShape, RemoveShape and drops keep current, and that lookup decides whether a straight line
 * would cross another shape. FillLineSegments picks either a straight route or a detour through
 * the padding gaps around the boxes, choosing connector points and gap lanes by how often each is
 * already used, so lines added one after another spread out. Lane usage lives in two dictionaries
 * that only ClearLines resets, while connector-point usage is stored on the shapes. Dragging is
 * limited to moves that stay on the grid and do not land on an unselected, non-static shape.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace PelbeRex.Apex.Forms
{
    public class BoxArrowDiagram : Diagram
    {
        /// <summary>
        /// Grid size in cells. Resize turns these into the workspace size, and the drag check
        /// rejects rows outside 0..row-1 and columns outside 0..col-1.
        /// </summary>
        private int row = 10;
        private int col = 10;
        /// <summary>
        /// Number of lanes that the gap between neighbouring boxes is split into. Resize divides by
        /// this value, so setting it to zero makes Resize throw DivideByZeroException.
        /// </summary>
        private int lanesBetweenShapes = 3;
        /// <summary>
        /// Space on each side of a box inside its cell; the paddings of two neighbouring cells
        /// together form the gap between their boxes.
        /// </summary>
        private int padding = 10;
        private int boxDim = 40;
        private bool showGrid = false;

        /// <summary>
        /// Derived in Resize: cellDim = boxDim + 2*padding, interCellDim is the full gap between
        /// neighbouring boxes, and interCellDelta is the spacing between lanes in that gap. With
        /// the defaults (box 40, padding 10, 3 lanes) these come to 60, 20 and 6, because the
        /// division is integer division.
        /// </summary>
        private int cellDim;
        private int interCellDim;
        private int interCellDelta;
        /// <summary>
        /// Lines owned by the diagram; both Dispose and ClearLines dispose them.
        /// </summary>
        private readonly ConnectorLineCollection lines = new ConnectorLineCollection();
        /// <summary>
        /// Usage counts of lanes, keyed by absolute pixel coordinate: x for vertical lanes in
        /// column gaps and y for horizontal lanes in row gaps. Because the key is a coordinate, the
        /// gap to the right of one box and the gap to the left of its neighbour share the same
        /// entries.
        /// </summary>
        private readonly Dictionary<Int32, Int32> columnLanesc = new Dictionary<Int32, Int32>();
        private readonly Dictionary<Int32, Int32> rowLanesc = new Dictionary<Int32, Int32>();
        /// <summary>
        /// Cell lookup keyed by Point(row, column), which puts the row in X and the column in Y,
        /// unlike the usual x/y order. When two shapes share a cell, only the first one recorded is
        /// kept.
        /// </summary>
        private readonly Dictionary<Point, BoxDiagramShape> boxDiagramShapes = new Dictionary<Point, BoxDiagramShape>();
        private readonly Pen _gridLinePen = new Pen(Color.LightGray, -1);

        /// <summary>
        /// Computes the derived geometry once, so the workspace size and cell sizes are valid
        /// before any property is set.
        /// </summary>
        public BoxArrowDiagram()
        {
            Resize();
        }

        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard stops a second Dispose call from disposing the lines and the
            // pen again.
            if (disposing && !IsDisposed)
            {
                foreach (ConnectorLine line in lines)
                {
                    line.Dispose();
                }

                lines.Clear();
                _gridLinePen.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Each geometry setter recomputes derived sizes and the workspace through Resize, then
        /// repaints. None of these setters moves or re-indexes existing shapes.
        /// </summary>
        public Int32 Rows
        {
            get
            {
                return row;
            }

            set
            {
                row = value;
                this.Resize();
                this.Invalidate();
            }
        }

        public Int32 Columns
        {
            get
            {
                return col;
            }

            set
            {
                col = value;
                this.Resize();
                this.Invalidate();
            }
        }

        public Int32 LanesBetweenShapes
        {
            get
            {
                return lanesBetweenShapes;
            }

            set
            {
                lanesBetweenShapes = value;
                this.Resize();
                this.Invalidate();
            }
        }

        public Int32 CellPadding
        {
            get
            {
                return padding;
            }

            set
            {
                padding = value;
                this.Resize();
                this.Invalidate();
            }
        }

        public Int32 BoxSize
        {
            get
            {
                return boxDim;
            }

            set
            {
                boxDim = value;
                this.Resize();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Read-only; Resize derives it as BoxSize + 2*CellPadding.
        /// </summary>
        public Int32 CellSize
        {
            get
            {
                return cellDim;
            }
        }

        /// <summary>
        /// The workspace is cellDim*col wide and cellDim*row high, so the defaults give 600 by 600.
        /// interCellDelta drops any remainder: a 20-pixel gap split into 3 lanes gives 6.
        /// </summary>
        private void Resize()
        {
            cellDim = boxDim + 2 * padding;
            interCellDim = 2 * padding;
            interCellDelta = interCellDim / lanesBetweenShapes;
            SetWorkspaceDimensions(cellDim * col, cellDim * row);
        }

        /// <summary>
        /// The row and column under the mouse come from GetCellOffset applied to the Y and X of
        /// CurrentMousePoint.
        /// </summary>
        public int CurrentMouseRow
        {
            get
            {
                return this.GetCellOffset(CurrentMousePoint.Y);
            }
        }

        public int CurrentMouseColumn
        {
            get
            {
                return this.GetCellOffset(CurrentMousePoint.X);
            }
        }

        public IEnumerable<ConnectorLine> Lines
        {
            get
            {
                return lines;
            }
        }

        public bool ShowGrid
        {
            get
            {
                return showGrid;
            }

            set
            {
                showGrid = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Only stores the line; segments are added separately through FillLineSegments.
        /// </summary>
        public void AddLine(ConnectorLine line)
        {
            lines.Add(line);
        }

        /// <summary>
        /// Disposes and drops every line and forgets all lane usage, so later routes start again
        /// from the middle lanes. Connector-point counts on the shapes are left untouched here.
        /// </summary>
        public void ClearLines()
        {
            foreach (ConnectorLine line in Lines)
            {
                line.Dispose();
            }

            lines.Clear();
            rowLanesc.Clear();
            columnLanesc.Clear();
        }

        public override void AddShape(DiagramShape shape)
        {
            this.AddShape(shape, DiagramZOrder.First);
        }

        /// <summary>
        /// Casts to BoxDiagramShape after base.AddShape has run, so any other shape type throws
        /// InvalidCastException at that point. If a shape already occupies the cell, the new shape
        /// is in Shapes but not in the lookup.
        /// </summary>
        public override void AddShape(DiagramShape shape, DiagramZOrder zOrder)
        {
            base.AddShape(shape, zOrder);
            var bs = (BoxDiagramShape)shape;
            var key = new Point(bs.Row, bs.Column);

            if (!boxDiagramShapes.ContainsKey(key))
            {
                boxDiagramShapes.Add(key, bs);
            }
        }

        /// <summary>
        /// Rebuilds the whole lookup from Shapes instead of removing one key. That way another
        /// shape sharing the removed shape's cell takes its place in the lookup.
        /// </summary>
        public override void RemoveShape(DiagramShape shape)
        {
            base.RemoveShape(shape);

            this.RebuildShapeLookup();
        }

        /// <summary>
        /// Returns null when no shape is recorded for the cell, which includes every cell outside
        /// the grid.
        /// </summary>
        public BoxDiagramShape GetShapeAt(int row, int column)
        {
            var key = new Point(row, column);

            if (boxDiagramShapes.ContainsKey(key))
            {
                return boxDiagramShapes[key];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Entry point for routing. A line from a shape to one in the same cell gets no segments.
        /// Horizontal mode leaves and enters shapes through their left and right connector points,
        /// and any other mode through top and bottom points. Each call raises lane and
        /// connector-point usage, which shifts the routes chosen by later calls.
        /// </summary>
        public void FillLineSegments(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line, BoxArrowDiagramConnectorMode mode)
        {
            if (fromShape.Row == toShape.Row && fromShape.Column == toShape.Column)
            {
                return;
            }

            if (mode == BoxArrowDiagramConnectorMode.Horizontal)
            {
                this.drawHorizontalLines(fromShape, toShape, line);
            }
            else
            {
                this.drawVerticalLines(fromShape, toShape, line);
            }
        }

        /// <summary>
        /// The order sets the layering: grid first, then connector lines, then whatever the base
        /// class draws, which paints over both.
        /// </summary>
        protected override void DrawAll(Graphics g)
        {
            if (ShowGrid)
            {
                this.DrawGrid(g);
            }

            this.DrawLines(g);
            base.DrawAll(g);
        }

        protected virtual void DrawLines(Graphics g)
        {
            foreach (ConnectorLine line in Lines)
            {
                if (line.IsVisible)
                {
                    line.Render(g);
                }
            }
        }

        /// <summary>
        /// Draws one rectangle per cell, so edges shared by neighbouring cells are drawn twice.
        /// </summary>
        protected virtual void DrawGrid(Graphics g)
        {
            for (int i = 0; i < row; i++)
            {
                int y = cellDim * i;

                for (int j = 0; j < col; j++)
                {
                    int x = cellDim * j;
                    g.DrawRectangle(_gridLinePen, x, y, cellDim, cellDim);
                }
            }
        }

        /// <summary>
        /// Row and column deltas compare the cell under the drag start with the cell under the
        /// mouse now; with cellDim 60, a start y of 70 (row 1) and a current y of 190 (row 3) give
        /// +2. The whole drag is refused if any selected shape would leave the grid or land on an
        /// unselected, non-static shape. Static shapes never block, and selected shapes do not
        /// block each other because they move together.
        /// </summary>
        protected override void OnDragSelectedShapes(DiagramDragEventArgs e)
        {
            e.Handled = true;
            int rd = GetTrackMouseRowDelta();
            int cd = GetTrackMouseColumnDelta();

            foreach (BoxDiagramShape shape in SelectedShapes)
            {
                int nr = shape.Row + rd;
                int nc = shape.Column + cd;

                if (nr < 0 || nc < 0 || nr >= row || nc >= col)
                {
                    e.Effect = DragDropEffects.None;
                    return;
                }

                foreach (BoxDiagramShape s in Shapes)
                {
                    if (!s.IsSelected && s.Row == nr && s.Column == nc && !s.IsStatic)
                    {
                        e.Effect = DragDropEffects.None;
                        return;
                    }
                }
            }

            // ModifierKeys must equal Control exactly, so Control held together with another
            // modifier gives Move, not Copy.
            if (Control.ModifierKeys == Keys.Control)
            {
                e.Effect = DragDropEffects.Copy;
            }
            else
            {
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// Applies the same deltas as the drag check but moves only non-static selected shapes.
        /// Each moved shape is snapped to its cell's box rectangle and gets new connector points.
        /// The lookup is rebuilt afterwards because shapes have changed cells.
        /// </summary>
        protected override void OnDropSelectedShapes(DiagramDragEventArgs e)
        {
            int rd = GetTrackMouseRowDelta();
            int cd = GetTrackMouseColumnDelta();

            foreach (BoxDiagramShape shape in SelectedShapes)
            {
                if (!shape.IsStatic)
                {
                    shape.Row = shape.Row + rd;
                    shape.Column = shape.Column + cd;

                    Rectangle newLocation = this.GetShapeRectangleFromRowCol(shape.Row, shape.Column);
                    shape.SetLocation(newLocation.X, newLocation.Y);
                    shape.CreateConnectorPoints();
                }
            }

            this.RebuildShapeLookup();
            e.Handled = true;
        }

        /// <summary>
        /// The first shape per cell in Shapes order wins, matching the rule in AddShape.
        /// </summary>
        private void RebuildShapeLookup()
        {
            boxDiagramShapes.Clear();

            foreach (BoxDiagramShape shape in Shapes)
            {
                var key = new Point(shape.Row, shape.Column);

                if (!boxDiagramShapes.ContainsKey(key))
                {
                    boxDiagramShapes.Add(key, shape);
                }
            }
        }

        /// <summary>
        /// Uses the same origin as the box inside the cell but is sized to a whole cell; with the
        /// defaults, row 1, column 2 gives (130, 70, 60, 60).
        /// </summary>
        public Rectangle GetBoxRectangleFromRowCol(int row, int column)
        {
            int x = (column * cellDim) + padding;
            int y = (row * cellDim) + padding;
            return new Rectangle(x, y, cellDim, cellDim);
        }

        /// <summary>
        /// Where a box sits: offset by padding within its cell and boxDim square. With the
        /// defaults, row 1, column 2 gives (130, 70, 40, 40).
        /// </summary>
        public Rectangle GetShapeRectangleFromRowCol(int row, int column)
        {
            int x = (column * cellDim) + padding;
            int y = (row * cellDim) + padding;
            return new Rectangle(x, y, boxDim, boxDim);
        }

        /// <summary>
        /// The whole cell with no padding; with the defaults, row 1, column 2 gives (120, 60, 60,
        /// 60).
        /// </summary>
        public Rectangle GetCellRectangleFromRowCol(int row, int column)
        {
            int x = (column * cellDim);
            int y = (row * cellDim);
            return new Rectangle(x, y, cellDim, cellDim);
        }

        /// <summary>
        /// Maps a pixel coordinate to a cell index. C# integer division truncates toward zero, so
        /// adding cellDim first makes a coordinate just before the origin come out as -1 rather
        /// than 0. With cellDim 60, y = 130 gives 190/60 - 1 = 2, and y = -10 gives 50/60 - 1 = -1.
        /// </summary>
        protected int GetCellOffset(int y)
        {
            return ((y + cellDim) / cellDim) - 1;
        }

        /// <summary>
        /// Positive when the first coordinate lies in a later cell than the second.
        /// </summary>
        protected int GetRowDelta(int y1, int y2)
        {
            int r1 = this.GetCellOffset(y1);
            int r2 = this.GetCellOffset(y2);
            return r1 - r2;
        }

        protected int GetColumnDelta(int x1, int x2)
        {
            int c1 = this.GetCellOffset(x1);
            int c2 = this.GetCellOffset(x2);
            return c1 - c2;
        }

        /// <summary>
        /// Current minus start, so dragging down or right gives a positive delta.
        /// </summary>
        protected int GetTrackMouseRowDelta()
        {
            return this.GetRowDelta(CurrentMousePoint.Y, StartMousePoint.Y);
        }

        protected int GetTrackMouseColumnDelta()
        {
            return this.GetColumnDelta(CurrentMousePoint.X, StartMousePoint.X);
        }

        /// <summary>
        /// Three cases. If the shapes share a column with no recorded shape between them, the line
        /// is one straight segment. If the shared column is blocked, the line detours through a
        /// column gap. Otherwise it takes the route for different columns.
        /// </summary>
        private void drawVerticalLines(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line)
        {
            // Vertical lines
            if (this.NoFullRowBlock(fromShape, toShape))
            {
                this.DrawLineBetweenSameColumnShapes(fromShape, toShape, line);
            }
            else if (fromShape.Column == toShape.Column)
            {
                this.DrawAcrossShapesOnSameColumn(fromShape, toShape, line);
            }
            else
            {
                this.drawAcrossShapesOnDifferentColumns(fromShape, toShape, line);
            }
        }

        /// <summary>
        /// Horizontal-mode detour for two shapes in the same row with shapes between them. The line
        /// leaves the facing side of fromShape into the column gap beside it and moves to a lane in
        /// the row gap above fromShape. It then runs across to the column gap beside toShape and
        /// comes back down into toShape's facing side. All three lanes are chosen before any count
        /// is raised.
        /// </summary>
        private void drawAcrossShapesOnSameRow(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line)
        {
            ConnectorPoint fromConnectorPoint = null;
            ConnectorPoint toConnectorPoint = null;

            int vMidPoint = ChooseConnectorPointMidPoint(fromShape, toShape, BoxArrowDiagramConnectorMode.Vertical);

            SelectHorizontalConnectorPoints(fromShape, toShape, ref fromConnectorPoint, ref toConnectorPoint, vMidPoint);

            int fromColLaneMin = 0;
            int fromColLaneMax = 0;
            int rowLaneMin = 0;
            int rowLaneMax = 0;
            int toColLaneMin = 0;
            int toColLaneMax = 0;

            this.rowTopBoundsOffset(fromShape, ref rowLaneMin, ref rowLaneMax);
            int rowLane = this.ChooseInterShapeLane(rowLaneMin, rowLaneMax, this.rowLanesc);

            int fromIntra1Lane;
            int fromIntra2Lane;

            if (fromShape.Column < toShape.Column)
            {
                this.columnRightBoundsOffset(fromShape, ref fromColLaneMin, ref fromColLaneMax);
                fromIntra1Lane = this.ChooseInterShapeLane(fromColLaneMin, fromColLaneMax, this.columnLanesc);
                this.columnLeftBoundsOffset(toShape, ref toColLaneMin, ref toColLaneMax);
                fromIntra2Lane = this.ChooseInterShapeLane(toColLaneMin, toColLaneMax, this.columnLanesc);
            }
            else
            {
                this.columnLeftBoundsOffset(fromShape, ref fromColLaneMin, ref fromColLaneMax);
                fromIntra1Lane = this.ChooseInterShapeLane(fromColLaneMin, fromColLaneMax, this.columnLanesc);
                this.columnRightBoundsOffset(toShape, ref toColLaneMin, ref toColLaneMax);
                fromIntra2Lane = this.ChooseInterShapeLane(toColLaneMin, toColLaneMax, this.columnLanesc);
            }

            // Counts are raised only after every lane is chosen. The keys are present because
            // ChooseInterShapeLane registers each candidate lane and returns only registered ones.
            int tmp1 = this.columnLanesc[fromIntra1Lane];
            this.columnLanesc[fromIntra1Lane] = tmp1 + 1;
            int tmp2 = this.columnLanesc[fromIntra2Lane];
            this.columnLanesc[fromIntra2Lane] = tmp2 + 1;
            int tmp3 = this.rowLanesc[rowLane];
            this.rowLanesc[rowLane] = tmp3 + 1;
            // Five orthogonal segments: horizontally out to the first column lane, vertically to
            // the row lane, across to the second column lane, vertically to the target point's y,
            // then horizontally into the target.
            line.AddLineSegment(fromConnectorPoint.X, fromConnectorPoint.Y, fromIntra1Lane, fromConnectorPoint.Y);
            line.AddLineSegment(fromIntra1Lane, fromConnectorPoint.Y, fromIntra1Lane, rowLane);
            line.AddLineSegment(fromIntra1Lane, rowLane, fromIntra2Lane, rowLane);
            line.AddLineSegment(fromIntra2Lane, rowLane, fromIntra2Lane, toConnectorPoint.Y);
            line.AddLineSegment(fromIntra2Lane, toConnectorPoint.Y, toConnectorPoint.X, toConnectorPoint.Y);
            line.AddArrowSegments(toConnectorPoint.X, toConnectorPoint.Y);
        }

        /// <summary>
        /// Takes points at the same index on both shapes and marks each as used once more. Those
        /// counts steer later ChooseConnectorPointMidPoint calls away from busy points.
        /// </summary>
        private static void SelectVerticalConnectorPoints(BoxDiagramShape fromShape, BoxDiagramShape toShape, ref ConnectorPoint fromConnectorPoint, ref ConnectorPoint toConnectorPoint, int midPoint)
        {
            if (fromShape.Row < toShape.Row)
            {
                // Source shape lower row than target shape... connect bottom of source to top of target
                fromConnectorPoint = fromShape.BottomConnectorPoints[midPoint];
                toConnectorPoint = toShape.TopConnectorPoints[midPoint];
            }
            else if (fromShape.Row == toShape.Row)
            {
                // Source shape is same row as target shape... connection bottom of source to bottom of target
                fromConnectorPoint = fromShape.BottomConnectorPoints[midPoint];
                toConnectorPoint = toShape.BottomConnectorPoints[midPoint];
            }
            else
            {
                // Source shape is higher row than target.. connect top of source to bottom of target
                fromConnectorPoint = fromShape.TopConnectorPoints[midPoint];
                toConnectorPoint = toShape.BottomConnectorPoints[midPoint];
            }

            fromConnectorPoint.Count += 1;
            toConnectorPoint.Count += 1;
        }

        /// <summary>
        /// Picks an index on one side of toShape. In Horizontal mode: its right side when fromShape
        /// is further right, its left side when further left, and within the same column left if
        /// fromShape is above, otherwise right. In Vertical mode: its top when fromShape is above,
        /// otherwise its bottom. The Select helpers then apply the index to both shapes.
        /// </summary>
        private static int ChooseConnectorPointMidPoint(BoxDiagramShape fromShape, BoxDiagramShape toShape, BoxArrowDiagramConnectorMode mode)
        {
            ConnectorPointCollection fromConnectorPoints;

            if (mode == BoxArrowDiagramConnectorMode.Horizontal)
            {
                if (fromShape.Column > toShape.Column)
                {
                    fromConnectorPoints = toShape.RightConnectorPoints;
                }
                else if (fromShape.Column < toShape.Column)
                {
                    fromConnectorPoints = toShape.LeftConnectorPoints;
                }
                else if (fromShape.Row < toShape.Row)
                {
                    fromConnectorPoints = toShape.LeftConnectorPoints;
                }
                else
                {
                    fromConnectorPoints = toShape.RightConnectorPoints;
                }
            }
            else
            {
                if (fromShape.Row < toShape.Row)
                {
                    fromConnectorPoints = toShape.TopConnectorPoints;
                }
                else
                {
                    fromConnectorPoints = toShape.BottomConnectorPoints;
                }
            }

            // Prefers the middle point, e.g. index 2 of 5. If that point is in use, it searches
            // outward one step at a time, testing the lower index before the higher, for a point
            // with no uses.
            int mid = fromConnectorPoints.Count / 2;

            if (fromConnectorPoints[mid].Count == 0)
            {
                return mid;
            }

            int i = mid - 1;
            int j = mid + 1;

            while ((i >= 0) || (j <= fromConnectorPoints.Count))
            {
                if ((i >= 0) && (fromConnectorPoints[i].Count == 0))
                {
                    return i;
                }

                if ((j < fromConnectorPoints.Count) && (fromConnectorPoints[j].Count == 0))
                {
                    return j;
                }

                i -= 1;
                j += 1;
            }

            // If no point is free, it keeps the least-used index on each side of the middle,
            // preferring the one nearest the middle on ties. The middle wins if it is strictly
            // less used than both sides or tied with both. Otherwise the less-used side wins, and
            // when the two sides tie with each other, the higher side wins.
            i = mid - 1;
            j = mid + 1;
            int min1 = Int32.MaxValue;
            int m1 = 0;
            int min2 = Int32.MaxValue;
            int m2 = 0;

            while ((i >= 0) || (j <= fromConnectorPoints.Count))
            {
                if ((i >= 0) && (fromConnectorPoints[i].Count < min1))
                {
                    min1 = fromConnectorPoints[i].Count;
                    m1 = i;
                }

                if ((j < fromConnectorPoints.Count) && (fromConnectorPoints[j].Count < min2))
                {
                    min2 = fromConnectorPoints[j].Count;
                    m2 = j;
                }

                i -= 1;
                j += 1;
            }

            int midCount = fromConnectorPoints[mid].Count;

            if ((midCount < min1) && (midCount < min2))
            {
                return mid;
            }
            else if ((midCount == min2) && (midCount == min1))
            {
                return mid;
            }
            else
            {
                if (min1 < min2)
                {
                    return m1;
                }
                else
                {
                    return m2;
                }
            }
        }

        /// <summary>
        /// Picks a lane coordinate inside the gap band [coordinateBoundsMinor,
        /// coordinateBoundsMajor] and registers every candidate lane in lookupLanes with count 0.
        /// It never raises a count itself; callers do that once a route is settled. Bands narrower
        /// than interCellDim, which are the half gaps at the grid edge, get lanesBetweenShapes/2 +
        /// 1 lanes instead of the full number.
        /// </summary>
        public int ChooseInterShapeLane(int coordinateBoundsMinor, int coordinateBoundsMajor, Dictionary<Int32, Int32> lookupLanes)
        {
            int adjustedLanesBetweenShapes;

            if (coordinateBoundsMajor - coordinateBoundsMinor < interCellDim)
            {
                adjustedLanesBetweenShapes = (lanesBetweenShapes / 2) + 1;
            }
            else
            {
                adjustedLanesBetweenShapes = lanesBetweenShapes;
            }

            // Candidates lie interCellDelta apart around mid. With 5 lanes and a 20-pixel gap
            // (delta 4) from 100 to 120: half = 2, mid = 108, candidates 104, 108 and 112. With 3
            // lanes (delta 6): half = 1, so mid at 106 is the only candidate.
            int half = adjustedLanesBetweenShapes / 2;
            int mid = coordinateBoundsMinor + (interCellDelta * half);
            int min = mid - (Math.Max(half - 1, 0) * interCellDelta);
            int max = mid + (Math.Max(half - 1, 0) * interCellDelta);

            for (int i = min; i <= max; i += interCellDelta)
            {
                if (!lookupLanes.ContainsKey(i))
                {
                    lookupLanes.Add(i, 0);
                }
            }

            // Same search as for connector points: mid if it is unused, otherwise the nearest
            // unused lane going outward, testing the lower coordinate first.
            if (lookupLanes[mid] == 0)
            {
                return mid;
            }

            int m1 = mid - interCellDelta;
            int m2 = mid + interCellDelta;

            while ((m1 >= min) || (m2 <= max))
            {
                if ((m1 >= min) && (lookupLanes[m1] == 0))
                {
                    return m1;
                }

                if ((m2 <= max) && (lookupLanes[m2] == 0))
                {
                    return m2;
                }

                m1 -= interCellDelta;
                m2 += interCellDelta;
            }

            // If every lane is used, the least-used lane on each side (nearest mid on ties)
            // competes with mid under the same tie rules as connector points. Every value returned
            // is a registered key, so callers can index lookupLanes with it.
            m1 = mid - interCellDelta;
            m2 = mid + interCellDelta;
            int min1 = Int32.MaxValue;
            int mm1 = 0;
            int min2 = Int32.MaxValue;
            int mm2 = 0;

            while ((m1 >= min) || (m2 <= max))
            {
                if ((m1 >= min) && (lookupLanes[m1] < min1))
                {
                    min1 = lookupLanes[m1];
                    mm1 = m1;
                }

                if ((m2 <= max) && (lookupLanes[m2] < min2))
                {
                    min2 = lookupLanes[m2];
                    mm2 = m2;
                }

                m1 -= interCellDelta;
                m2 += interCellDelta;
            }

            int midCount = lookupLanes[mid];

            if ((midCount < min1) && (midCount < min2))
            {
                return mid;
            }
            else if ((midCount == min2) && (midCount == min1))
            {
                return mid;
            }
            else
            {
                if (min1 < min2)
                {
                    return mm1;
                }
                else
                {
                    return mm2;
                }
            }
        }

        /// <summary>
        /// Three cases. If the shapes share a row with no recorded shape between them, the line is
        /// one straight segment. If the shared row is blocked, the line detours through a row gap.
        /// Otherwise it takes the route for different rows.
        /// </summary>
        private void drawHorizontalLines(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line)
        {
            // Horizontal Lines
            if (this.NoFullColumnBlock(fromShape, toShape))
            {
                this.drawLineBetweenSameRowShapes(fromShape, toShape, line);
            }
            else if (fromShape.Row == toShape.Row)
            {
                this.drawAcrossShapesOnSameRow(fromShape, toShape, line);
            }
            else
            {
                this.drawAcrossShapesOnDifferentRows(fromShape, toShape, line);
            }
        }

        /// <summary>
        /// One segment from the chosen point on fromShape to the point at the same index on
        /// toShape, plus the arrowhead at the target; no lanes are used or counted.
        /// </summary>
        private void drawLineBetweenSameRowShapes(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line)
        {
            // Simple route along edges between horizontally adjacent shapes
            ConnectorPoint fromConnectorPoint = null;
            ConnectorPoint toConnectorPoint = null;

            int vMidPoint = ChooseConnectorPointMidPoint(fromShape, toShape, BoxArrowDiagramConnectorMode.Vertical);

            SelectHorizontalConnectorPoints(fromShape, toShape, ref fromConnectorPoint, ref toConnectorPoint, vMidPoint);
            line.AddLineSegment(fromConnectorPoint.X, fromConnectorPoint.Y, toConnectorPoint.X, toConnectorPoint.Y);
            line.AddArrowSegments(toConnectorPoint.X, toConnectorPoint.Y);
        }

        /// <summary>
        /// Same as the row case, but between top and bottom connector points.
        /// </summary>
        private void DrawLineBetweenSameColumnShapes(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line)
        {
            // Simple route along edges between vertically adjacent shapes
            ConnectorPoint fromConnectorPoint = null;
            ConnectorPoint toConnectorPoint = null;

            int midColPoint = ChooseConnectorPointMidPoint(fromShape, toShape, BoxArrowDiagramConnectorMode.Horizontal);

            SelectVerticalConnectorPoints(fromShape, toShape, ref fromConnectorPoint, ref toConnectorPoint, midColPoint);
            line.AddLineSegment(fromConnectorPoint.X, fromConnectorPoint.Y, toConnectorPoint.X, toConnectorPoint.Y);
            line.AddArrowSegments(toConnectorPoint.X, toConnectorPoint.Y);
        }

        /// <summary>
        /// Vertical-mode detour for a blocked column. The line leaves the top or bottom of
        /// fromShape into the row gap next to it and moves left into the column gap beside
        /// fromShape. It runs along that lane to the row gap next to toShape, then comes back right
        /// and into toShape. All three lanes are counted once the route is fixed.
        /// </summary>
        private void DrawAcrossShapesOnSameColumn(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line)
        {
            // Between vertical shapes, must route on a lane.
            ConnectorPoint fromConnectorPoint = null;
            ConnectorPoint toConnectorPoint = null;
            int fromIntra1Lane;
            int fromIntra2Lane;
            int midColPoint = ChooseConnectorPointMidPoint(fromShape, toShape, BoxArrowDiagramConnectorMode.Horizontal);

            SelectVerticalConnectorPoints(fromShape, toShape, ref fromConnectorPoint, ref toConnectorPoint, midColPoint);

            int fromRowLaneMin = 0;
            int fromRowLaneMax = 0;
            int colLaneMin = 0;
            int colLaneMax = 0;
            int toRowLaneMin = 0;
            int toRowLaneMax = 0;

            this.columnLeftBoundsOffset(fromShape, ref colLaneMin, ref colLaneMax);
            int colLane = this.ChooseInterShapeLane(colLaneMin, colLaneMax, this.columnLanesc);

            if (fromShape.Row < toShape.Row)
            {
                this.rowBottomBoundsOffset(fromShape, ref fromRowLaneMin, ref fromRowLaneMax);
                fromIntra1Lane = this.ChooseInterShapeLane(fromRowLaneMin, fromRowLaneMax, this.rowLanesc);
                this.rowTopBoundsOffset(toShape, ref toRowLaneMin, ref toRowLaneMax);
                fromIntra2Lane = this.ChooseInterShapeLane(toRowLaneMin, toRowLaneMax, this.rowLanesc);
            }
            else
            {
                this.rowTopBoundsOffset(fromShape, ref fromRowLaneMin, ref fromRowLaneMax);
                fromIntra1Lane = this.ChooseInterShapeLane(fromRowLaneMin, fromRowLaneMax, this.rowLanesc);
                this.rowBottomBoundsOffset(toShape, ref toRowLaneMin, ref toRowLaneMax);
                fromIntra2Lane = this.ChooseInterShapeLane(toRowLaneMin, toRowLaneMax, this.rowLanesc);
            }

            int tmp1 = this.rowLanesc[fromIntra1Lane];
            this.rowLanesc[fromIntra1Lane] = tmp1 + 1;
            int tmp2 = this.rowLanesc[fromIntra2Lane];
            this.rowLanesc[fromIntra2Lane] = tmp2 + 1;
            int tmp3 = this.columnLanesc[colLane];
            this.columnLanesc[colLane] = tmp3 + 1;
            line.AddLineSegment(fromConnectorPoint.X, fromConnectorPoint.Y, fromConnectorPoint.X, fromIntra1Lane);
            line.AddLineSegment(fromConnectorPoint.X, fromIntra1Lane, colLane, fromIntra1Lane);
            line.AddLineSegment(colLane, fromIntra1Lane, colLane, fromIntra2Lane);
            line.AddLineSegment(colLane, fromIntra2Lane, toConnectorPoint.X, fromIntra2Lane);
            line.AddLineSegment(toConnectorPoint.X, fromIntra2Lane, toConnectorPoint.X, toConnectorPoint.Y);
            line.AddArrowSegments(toConnectorPoint.X, toConnectorPoint.Y);
        }

        /// <summary>
        /// Vertical-mode route when the columns differ: a row lane beside fromShape toward toShape,
        /// a column lane in the gap on the side of fromShape facing toShape, then a row lane beside
        /// toShape. When both shapes are in the same row, the gap below fromShape serves as both
        /// row lanes.
        /// </summary>
        private void drawAcrossShapesOnDifferentColumns(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line)
        {
            ConnectorPoint fromConnectorPoint = null;
            ConnectorPoint toConnectorPoint = null;
            int fromIntra1Lane;
            int fromIntra2Lane;

            int midColPoint = ChooseConnectorPointMidPoint(fromShape, toShape, BoxArrowDiagramConnectorMode.Horizontal);

            SelectVerticalConnectorPoints(fromShape, toShape, ref fromConnectorPoint, ref toConnectorPoint, midColPoint);

            int fromRowLaneMin = 0;
            int fromRowLaneMax = 0;
            int colLaneMin = 0;
            int colLaneMax = 0;
            int toRowLaneMin = 0;
            int toRowLaneMax = 0;

            if (fromShape.Row < toShape.Row)
            {
                this.rowBottomBoundsOffset(fromShape, ref fromRowLaneMin, ref fromRowLaneMax);
                fromIntra1Lane = this.ChooseInterShapeLane(fromRowLaneMin, fromRowLaneMax, this.rowLanesc);
                this.rowTopBoundsOffset(toShape, ref toRowLaneMin, ref toRowLaneMax);
                fromIntra2Lane = this.ChooseInterShapeLane(toRowLaneMin, toRowLaneMax, this.rowLanesc);
            }
            else if (fromShape.Row == toShape.Row)
            {
                this.rowBottomBoundsOffset(fromShape, ref fromRowLaneMin, ref fromRowLaneMax);
                fromIntra1Lane = this.ChooseInterShapeLane(fromRowLaneMin, fromRowLaneMax, this.rowLanesc);
                fromIntra2Lane = fromIntra1Lane;
            }
            else
            {
                this.rowTopBoundsOffset(fromShape, ref fromRowLaneMin, ref fromRowLaneMax);
                fromIntra1Lane = this.ChooseInterShapeLane(fromRowLaneMin, fromRowLaneMax, this.rowLanesc);
                this.rowBottomBoundsOffset(toShape, ref toRowLaneMin, ref toRowLaneMax);
                fromIntra2Lane = this.ChooseInterShapeLane(toRowLaneMin, toRowLaneMax, this.rowLanesc);
            }

            int colLane;

            if (fromShape.Column < toShape.Column)
            {
                this.columnRightBoundsOffset(fromShape, ref colLaneMin, ref colLaneMax);
                colLane = this.ChooseInterShapeLane(colLaneMin, colLaneMax, this.columnLanesc);
            }
            else
            {
                this.columnLeftBoundsOffset(fromShape, ref colLaneMin, ref colLaneMax);
                colLane = this.ChooseInterShapeLane(colLaneMin, colLaneMax, this.columnLanesc);
            }

            // The row lanes are equal for the same row and also for adjacent rows. For boxes at
            // their grid rectangles, the gap below one and above the other is the same band, and
            // no count is raised between the two picks; with the defaults, rows 2 and 3 both give
            // 170..190. In that case only the row lane is counted, not the column lane.
            if (fromIntra1Lane == fromIntra2Lane)
            {
                int tmp1 = this.rowLanesc[fromIntra1Lane];
                this.rowLanesc[fromIntra1Lane] = tmp1 + 1;
            }
            else
            {
                int tmp1 = this.rowLanesc[fromIntra1Lane];
                this.rowLanesc[fromIntra1Lane] = tmp1 + 1;
                int tmp2 = this.rowLanesc[fromIntra2Lane];
                this.rowLanesc[fromIntra2Lane] = tmp2 + 1;
                int tmp3 = this.columnLanesc[colLane];
                this.columnLanesc[colLane] = tmp3 + 1;
            }

            // When the row lanes are equal, the middle vertical segment has zero length.
            line.AddLineSegment(fromConnectorPoint.X, fromConnectorPoint.Y, fromConnectorPoint.X, fromIntra1Lane);
            line.AddLineSegment(fromConnectorPoint.X, fromIntra1Lane, colLane, fromIntra1Lane);
            line.AddLineSegment(colLane, fromIntra1Lane, colLane, fromIntra2Lane);
            line.AddLineSegment(colLane, fromIntra2Lane, toConnectorPoint.X, fromIntra2Lane);
            line.AddLineSegment(toConnectorPoint.X, fromIntra2Lane, toConnectorPoint.X, toConnectorPoint.Y);
            line.AddArrowSegments(toConnectorPoint.X, toConnectorPoint.Y);
        }

        /// <summary>
        /// Horizontal-mode route when the rows differ: a column lane beside each shape and a row
        /// lane below or above fromShape toward toShape. For different columns the column lanes are
        /// in the facing gaps; within the same column both are in the left gaps if fromShape is
        /// above, or both in the right gaps if below.
        /// </summary>
        private void drawAcrossShapesOnDifferentRows(BoxDiagramShape fromShape, BoxDiagramShape toShape, ConnectorLine line)
        {
            ConnectorPoint fromConnectorPoint = null;
            ConnectorPoint toConnectorPoint = null;
            int fromIntra1Lane;
            int fromIntra2Lane;
            int vMidPoint = ChooseConnectorPointMidPoint(fromShape, toShape, BoxArrowDiagramConnectorMode.Vertical);

            SelectHorizontalConnectorPoints(fromShape, toShape, ref fromConnectorPoint, ref toConnectorPoint, vMidPoint);

            int fromColLaneMin = 0;
            int fromColLaneMax = 0;
            int rowLaneMin = 0;
            int rowLaneMax = 0;
            int toColLaneMin = 0;
            int toColLaneMax = 0;

            int lane;

            if (fromShape.Row < toShape.Row)
            {
                this.rowBottomBoundsOffset(fromShape, ref rowLaneMin, ref rowLaneMax);
                lane = this.ChooseInterShapeLane(rowLaneMin, rowLaneMax, this.rowLanesc);

                if (fromShape.Column == toShape.Column)
                {
                    this.columnLeftBoundsOffset(fromShape, ref fromColLaneMin, ref fromColLaneMax);
                    fromIntra1Lane = this.ChooseInterShapeLane(fromColLaneMin, fromColLaneMax, this.columnLanesc);
                    this.columnLeftBoundsOffset(toShape, ref toColLaneMin, ref toColLaneMax);
                    fromIntra2Lane = this.ChooseInterShapeLane(toColLaneMin, toColLaneMax, this.columnLanesc);
                }
                else if (fromShape.Column < toShape.Column)
                {
                    this.columnRightBoundsOffset(fromShape, ref fromColLaneMin, ref fromColLaneMax);
                    fromIntra1Lane = this.ChooseInterShapeLane(fromColLaneMin, fromColLaneMax, this.columnLanesc);
                    this.columnLeftBoundsOffset(toShape, ref toColLaneMin, ref toColLaneMax);
                    fromIntra2Lane = this.ChooseInterShapeLane(toColLaneMin, toColLaneMax, this.columnLanesc);
                }
                else
                {
                    this.columnLeftBoundsOffset(fromShape, ref fromColLaneMin, ref fromColLaneMax);
                    fromIntra1Lane = this.ChooseInterShapeLane(fromColLaneMin, fromColLaneMax, this.columnLanesc);
                    this.columnRightBoundsOffset(toShape, ref toColLaneMin, ref toColLaneMax);
                    fromIntra2Lane = this.ChooseInterShapeLane(toColLaneMin, toColLaneMax, this.columnLanesc);
                }
            }
            else
            {
                this.rowTopBoundsOffset(fromShape, ref rowLaneMin, ref rowLaneMax);
                lane = this.ChooseInterShapeLane(rowLaneMin, rowLaneMax, this.rowLanesc);

                if (fromShape.Column == toShape.Column)
                {
                    this.columnRightBoundsOffset(fromShape, ref fromColLaneMin, ref fromColLaneMax);
                    fromIntra1Lane = this.ChooseInterShapeLane(fromColLaneMin, fromColLaneMax, this.columnLanesc);
                    this.columnRightBoundsOffset(toShape, ref toColLaneMin, ref toColLaneMax);
                    fromIntra2Lane = this.ChooseInterShapeLane(toColLaneMin, toColLaneMax, this.columnLanesc);
                }
                else if (fromShape.Column < toShape.Column)
                {
                    this.columnRightBoundsOffset(fromShape, ref fromColLaneMin, ref fromColLaneMax);
                    fromIntra1Lane = this.ChooseInterShapeLane(fromColLaneMin, fromColLaneMax, this.columnLanesc);
                    this.columnLeftBoundsOffset(toShape, ref toColLaneMin, ref toColLaneMax);
                    fromIntra2Lane = this.ChooseInterShapeLane(toColLaneMin, toColLaneMax, this.columnLanesc);
                }
                else
                {
                    this.columnLeftBoundsOffset(fromShape, ref fromColLaneMin, ref fromColLaneMax);
                    fromIntra1Lane = this.ChooseInterShapeLane(fromColLaneMin, fromColLaneMax, this.columnLanesc);
                    this.columnRightBoundsOffset(toShape, ref toColLaneMin, ref toColLaneMax);
                    fromIntra2Lane = this.ChooseInterShapeLane(toColLaneMin, toColLaneMax, this.columnLanesc);
                }
            }

            // The column lanes can coincide, for example for diagonal neighbours whose facing gaps
            // are the same band. In that case only that column lane is counted, not the row lane.
            if (fromIntra1Lane == fromIntra2Lane)
            {
                int tmp1 = this.columnLanesc[fromIntra1Lane];
                this.columnLanesc[fromIntra1Lane] = tmp1 + 1;
            }
            else
            {
                int tmp1 = this.columnLanesc[fromIntra1Lane];
                this.columnLanesc[fromIntra1Lane] = tmp1 + 1;
                int tmp2 = this.columnLanesc[fromIntra2Lane];
                this.columnLanesc[fromIntra2Lane] = tmp2 + 1;
                int tmp3 = this.rowLanesc[lane];
                this.rowLanesc[lane] = tmp3 + 1;
            }

            line.AddLineSegment(fromConnectorPoint.X, fromConnectorPoint.Y, fromIntra1Lane, fromConnectorPoint.Y);
            line.AddLineSegment(fromIntra1Lane, fromConnectorPoint.Y, fromIntra1Lane, lane);
            line.AddLineSegment(fromIntra1Lane, lane, fromIntra2Lane, lane);
            line.AddLineSegment(fromIntra2Lane, lane, fromIntra2Lane, toConnectorPoint.Y);
            line.AddLineSegment(fromIntra2Lane, toConnectorPoint.Y, toConnectorPoint.X, toConnectorPoint.Y);
            line.AddArrowSegments(toConnectorPoint.X, toConnectorPoint.Y);
        }

        /// <summary>
        /// True only for shapes in the same row with every cell strictly between their columns
        /// empty in the lookup; direct neighbours return true at once. For example, columns 2 and 5
        /// check columns 3 and 4. Static shapes in the lookup block as well.
        /// </summary>
        private bool NoFullColumnBlock(BoxDiagramShape d, BoxDiagramShape e)
        {
            if (e.Row != d.Row)
            {
                return false;
            }

            if (Math.Abs(e.Column - d.Column) == 1)
            {
                return true;
            }

            int sgn = ColSgn(d, e);
            int rowVal = d.Row;
            int colVal = d.Column + sgn;

            while (colVal != e.Column)
            {
                if (boxDiagramShapes.ContainsKey(new Point(rowVal, colVal)))
                {
                    return false;
                }

                colVal += sgn;
            }

            return true;
        }

        /// <summary>
        /// Same test along a column for shapes in the same column.
        /// </summary>
        private bool NoFullRowBlock(BoxDiagramShape d, BoxDiagramShape e)
        {
            if (e.Column != d.Column)
            {
                return false;
            }

            if (Math.Abs(e.Row - d.Row) == 1)
            {
                return true;
            }

            int sgn = RowSgn(d, e);
            int colVal = d.Column;
            int rowVal = d.Row + sgn;

            while (rowVal != e.Row)
            {
                if (boxDiagramShapes.ContainsKey(new Point(rowVal, colVal)))
                {
                    return false;
                }

                rowVal += sgn;
            }

            return true;
        }

        /// <summary>
        /// +1 when d comes before e, otherwise -1. The callers reach it only when the two values
        /// differ, so their scan loops always arrive at e.
        /// </summary>
        private static int RowSgn(BoxDiagramShape d, BoxDiagramShape e)
        {
            if (d.Row < e.Row)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        private static int ColSgn(BoxDiagramShape d, BoxDiagramShape e)
        {
            if (d.Column < e.Column)
            {
                return 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Same pattern as SelectVerticalConnectorPoints for left and right sides; raising Count
        /// here is what makes later picks spread out.
        /// </summary>
        private static void SelectHorizontalConnectorPoints(BoxDiagramShape fromShape, BoxDiagramShape toShape, ref ConnectorPoint fromConnectorPoint, ref ConnectorPoint toConnectorPoint, int midPoint)
        {
            if (fromShape.Column < toShape.Column)
            {
                // Column < other column... connect right of source to left of target
                fromConnectorPoint = fromShape.RightConnectorPoints[midPoint];
                toConnectorPoint = toShape.LeftConnectorPoints[midPoint];
            }
            else if (fromShape.Column > toShape.Column)
            {
                // Column > other column... connect left of source to right of target
                fromConnectorPoint = fromShape.LeftConnectorPoints[midPoint];
                toConnectorPoint = toShape.RightConnectorPoints[midPoint];
            }
            else if (fromShape.Row < toShape.Row)
            {
                // Same column, source above target... connect left of source to left of target
                fromConnectorPoint = fromShape.LeftConnectorPoints[midPoint];
                toConnectorPoint = toShape.LeftConnectorPoints[midPoint];
            }
            else
            {
                // Same column, source below target... connect right of source to right of target
                fromConnectorPoint = fromShape.RightConnectorPoints[midPoint];
                toConnectorPoint = toShape.RightConnectorPoints[midPoint];
            }

            fromConnectorPoint.Count += 1;
            toConnectorPoint.Count += 1;
        }

        /// <summary>
        /// Gap band to the right of a box: from its right edge across the full gap. In the last
        /// column it spans only half the gap, since only padding remains before the workspace edge.
        /// For a box at its grid position with the defaults, column 2 gives 170..190 and column 9
        /// gives 590..600.
        /// </summary>
        private void columnRightBoundsOffset(BoxDiagramShape b, ref int bMinX, ref int bMaxX)
        {
            bMinX = b.Bounds.X + b.Bounds.Width;

            if (b.Column == col - 1)
            {
                bMaxX = bMinX + (interCellDim / 2);
            }
            else
            {
                bMaxX = bMinX + interCellDim;
            }
        }

        /// <summary>
        /// Gap band to the left of a box, halved in column 0; with the defaults, column 0 gives
        /// 0..10.
        /// </summary>
        private void columnLeftBoundsOffset(BoxDiagramShape b, ref int bMinX, ref int bMaxX)
        {
            bMaxX = b.Bounds.X;

            if (b.Column == 0)
            {
                bMinX = b.Bounds.X - (interCellDim / 2);
            }
            else
            {
                bMinX = b.Bounds.X - interCellDim;
            }
        }

        /// <summary>
        /// Row version of the same bands: the bottom band is halved in the last row, and the top
        /// band in row 0.
        /// </summary>
        private void rowBottomBoundsOffset(BoxDiagramShape b, ref int bMinY, ref int bMaxY)
        {
            bMinY = b.Bounds.Bottom;

            if (b.Row == row - 1)
            {
                bMaxY = b.Bounds.Bottom + (interCellDim / 2);
            }
            else
            {
                bMaxY = b.Bounds.Bottom + interCellDim;
            }
        }

        private void rowTopBoundsOffset(BoxDiagramShape b, ref int bMinY, ref int bMaxY)
        {
            bMaxY = b.Bounds.Top;

            if (b.Row == 0)
            {
                bMinY = b.Bounds.Top - interCellDim / 2;
            }
            else
            {
                bMinY = b.Bounds.Top - interCellDim;
            }
        }
    }
}
