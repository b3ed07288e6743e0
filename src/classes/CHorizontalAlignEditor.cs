/*
 * Lets the user place two handles on the picture that mark its horizon, and turns the line between
 * them into a rotation angle plus the largest centred crop of the picture's aspect ratio that
 * stays inside the picture after rotating by that angle. Mouse down, move and up change the handle
 * positions; every change runs through updateIntersectionPoints, which recomputes the angle, the
 * shrink factor, the four crop corners, the guide lines and the shading figure. OnRender only
 * draws from those shared fields. EndInit reads the same fields through CalcRotatedCuttingArea and
 * sends the result as a command, so Init must run before any of the other members are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Common.Logging.Classes;
using Common.Logging.Interfaces;
using Photooptimizer.classes.utils;

namespace Photooptimizer.classes
{
    /// <summary>
    /// Drawing and input editor for the horizon tool; the mouse handlers override the base editor,
    /// while Init, EndInit, ExecuteShortCut and OnRender are called directly by the owner.
    /// </summary>
    class CHorizontalAlignEditor : CBaseImageEditor, IOutputEventListener
    {
        #region private members

        private static readonly ILog log = LogfileManager.Instance.GetCurrentClassLogger();

        /// <summary>
        /// Drag state: which handle, if any, follows the mouse between a left button down and the
        /// matching up.
        /// </summary>
        private enum toolStates
        {
            stNone,
            stFirstPointMoving,
            stSecondPointMoving,
        }

        /// <summary>
        /// Gets the image rectangle in Init and clips the guide lines through the handles against
        /// it.
        /// </summary>
        private RectangleIntersectionHelper m_IntersectCalculator = new RectangleIntersectionHelper();

        /// <summary>
        /// Guide line end points, stored in pairs; each pair is one line, and OnRender draws them
        /// two at a time.
        /// </summary>
        private List<Point> m_GridLinePts = new List<Point>();
        /// <summary>
        /// Either empty or exactly four crop corners in drawing order; CalcRotatedCuttingArea
        /// treats any other count as "no crop".
        /// </summary>
        private List<Point> m_CuttingPts = new List<Point>();
        private toolStates m_ActualState;
        private Point m_MouseDownPoint;
        private Point m_MouseMovePoint;
        /// <summary>
        /// Grab radius in screen units; it is multiplied by the view scale factor wherever a hit
        /// test is done, matching the scaled marker size.
        /// </summary>
        private double m_ConnectRadiusToPoint;
        // Achse die den Ausgangspunkt enthaelt // "axis which contains the starting point"
        private Point m_FirstPointOnHorizont;
        // Achse die den Zielpunkt enthaelt // "axis which contains the target point"
        private Point m_SecondPointOnHorizont;
        // Vektor der vom Ausgangspunkt zum Zielpunkt laeuft // "vector which starts at vertex and ends at target"
        private Vector m_HorizontVector;
        // normaler Vektor // "normal vektor"
        private Vector m_VerticalVector;
        /// <summary>
        /// Shrink factor for the crop: the crop is image width / factor by image height / factor,
        /// so 1 means no shrinking, and larger tilts give larger values.
        /// </summary>
        private double m_ActualDividingFactor = 1;
        /// <summary>
        /// Shading figure around the crop; it stays null until the first updateIntersectionPoints
        /// call, and OnRender skips it until then.
        /// </summary>
        private PathFigure m_pf;

        /// <summary>
        /// Horizon angle in radians as returned by VectorGetAngleOnPictureY, not folded, so a
        /// downward tilt keeps its value above π here and reaches EndInit that way.
        /// </summary>
        private double m_fActualAngleRad;

        /// <summary>
        /// Hover flags from the last mouse move while not dragging; they select the highlighted
        /// marker in OnRender.
        /// </summary>
        private bool m_bNearFirstPoint;
        private bool m_bNearSecondPoint;

        /// <summary>
        /// Index 0 is the normal handle marker and index 1 is the hover or drag marker; OnRender
        /// relies on this order.
        /// </summary>
        private List<ImageDrawing> m_MouseMarkers = new List<ImageDrawing>();

        #endregion



        #region life circle

        public CHorizontalAlignEditor(IPictureView pictureView, IInputElement inputElement) 
            : base(pictureView, inputElement)
        {
        }

        /// <summary>
        /// Resets all tool state for the current picture and places default handles on a level
        /// line, so a fresh tool shows no tilt and EndInit would send nothing until a handle is
        /// moved.
        /// </summary>
        public void Init()
        {
            m_ConnectRadiusToPoint = 13;
            m_GridLinePts.Clear();
            m_CuttingPts.Clear();
            m_pf = null;
            m_ActualDividingFactor = 1;
            m_fActualAngleRad = 0;

            m_bNearFirstPoint = false;
            m_bNearSecondPoint = false;

            m_MouseMarkers.Clear();
            // Adds the two markers in a fixed order: normal first, then hover.
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("cutAndScaleMouseMarker"));
            m_MouseMarkers.Add((ImageDrawing)MainWindow.Instance.loadResource("cutAndScaleMouseMarkerHover"));

            // A negative X is the "unset" mark used throughout by IsPtValid.
            m_MouseDownPoint.X = -1;
            m_MouseMovePoint.X = -1;

            // Sets a default direction pair before any handle exists, so the guide lines have
            // valid vectors even if the picture has no size yet.
            initHorizontalVectors();

            m_ActualState = toolStates.stNone;
            m_IntersectCalculator.Init();
            // The intersection helper must know the image bounds before calcInitialPoints asks it
            // for guide lines.
            m_IntersectCalculator.SetRectangle(m_PictureView.getImageWidth(), m_PictureView.getImageHeight());

            // If the picture reports a zero size, this leaves both handles unset, and the first
            // click on the picture then places them.
            calcInitialPoints();

            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Applies the tool when bBreak is false and a tilted crop exists; on cancel, or with no
        /// usable crop, nothing is sent. It returns 0 in every case.
        /// </summary>
        public int EndInit(bool bBreak)
        {
            if (!bBreak)
            {
                double fRotationAngleDeg, CutAreaX1, CutAreaX2, CutAreaY1, CutAreaY2;
                // The angle is in degrees, and the crop bounds are in image coordinates of the
                // rotated picture; a level horizon makes this return false.
                if (CalcRotatedCuttingArea(out fRotationAngleDeg, out CutAreaX1, out CutAreaX2, out CutAreaY1, out CutAreaY2))
                {
                    try
                    {
                        // Values are scaled to integers before sending: the angle by 10000 and the
                        // crop bounds by 100. For example, 315.5° is sent as 3155000 and x1 =
                        // 12.34 as 1234.
                        MainWindow.Instance.HandleDoCommand6iEndlessProgress(
                            (ulong)MainCommands.alignhorizont, 5, (int)(fRotationAngleDeg * 10000), (int)(CutAreaX1 * 100),
                            (int)(CutAreaX2 * 100), (int)(CutAreaY1 * 100), (int)(CutAreaY2 * 100), 0);
                    }
                    catch (Exception ex)
                    {
                        log.Exception(ex);
                    }
                }
            }
            // Exceptions from the command are only logged, so the caller still sees 0.
            return 0;
        }


        /// <summary>
        /// Only F1, which opens the help page, and F5, which refreshes the main view, do anything;
        /// every other listed key is accepted and ignored.
        /// </summary>
        public void ExecuteShortCut(string sCommand)
        {
            switch (sCommand)
            {
                case "A":
                    break;
                case "S":
                    break;
                case "F1":
                    MainWindow.Instance.ShowHelp(Globals.HelpIDCutAndScale);
                    break;
                case "F5":
                    MainWindow.Instance.HandleMainCommands(MainCommands.refresh, false);
                    break;
                case "Right":
                    break;
                case "Left":
                    break;
                case "Plus":
                    break;
                case "Minus":
                    break;
                case "Delete":
                    break;
                case "OpenFile":
                    break;
            }
        }
        #endregion



        #region private functions

        // initialise the horizontal
        private void initHorizontalVectors()
        {
            // A temporary first point 10 units left of a second point gives the direction (1,0)
            // and the normal (0,1). Both handles are then marked unset again.
            m_FirstPointOnHorizont.X = 10; 
            m_FirstPointOnHorizont.Y = 10;

            // initialise horizontal
            updateHorizontalVectors(new Point(20, 10)); 
            // From here on, both handles count as unset until calcInitialPoints or a click sets
            // them.
            m_FirstPointOnHorizont.X = -1;
            m_SecondPointOnHorizont.X = -1;
            m_ActualDividingFactor = 1;
            m_fActualAngleRad = 0;
        }
        // update the vector which is parrallel to the horizont, or the target vector (m_HorizontVector) and the vector, which is orthogonal to the
        // m_HorizontVector

        private void updateHorizontalVectors(Point secondPoint)
        {
            // If both points coincide, the length is 0, so the last direction is kept.
            if (secondPoint == m_FirstPointOnHorizont)
            {
                return;
            }
            // Unit direction from the first handle to the given point; the guard above keeps this
            // from dividing by a zero length.
            m_HorizontVector = secondPoint - m_FirstPointOnHorizont;
            m_HorizontVector /= m_HorizontVector.Length;

            // The normal is the direction rotated by a quarter turn with the standard rotation
            // matrix. For example, (1,0) gives about (0,1), with a tiny floating error in X.
            double fPhi = Math.PI / 2;
            m_VerticalVector.X = m_HorizontVector.X * Math.Cos(fPhi) + m_HorizontVector.Y * -Math.Sin(fPhi);
            m_VerticalVector.Y = m_HorizontVector.X * Math.Sin(fPhi) + m_HorizontVector.Y * Math.Cos(fPhi);
        }

        /// <summary>
        /// Returns the tilt of v as an angle in radians, the same for both orderings of the two
        /// handles. First v is turned to point right. Then the angle to (1,0) is kept as it is when
        /// the vector tilts upward on screen, or subtracted from 2π when it tilts downward, which
        /// is tested on the y-mirrored vector because screen Y grows downward. For example, a
        /// vector of (1,-1) gives π/4, and a vector of (1,1) gives 7π/4.
        /// </summary>
        private double VectorGetAngleOnPictureY(Vector v)
        {
            Vector vReference = new Vector(1, 0);
            // A negative dot product with (1,0) means v points left; negating it makes dragging
            // either handle past the other give the same horizon line.
            if (vReference * v < 0)
            {
                v = new Vector(-v.X, -v.Y);
            }
            double fAngleAc = Geometric.VectorGetDifferenceAngle(v, vReference);
            // The angle to (0,1) exceeds π/2 only when the mirrored Y is negative, which means the
            // original vector points down on screen.
            if (Geometric.VectorGetDifferenceAngle(new Vector(v.X, -v.Y), new Vector(0, 1)) > Math.PI / 2)
            {
                return 2 * Math.PI - fAngleAc;
            }
            return fAngleAc;
        }


        private void updateIntersectionPoints(Point staticPoint, Point movingPoint)
        {
            // Rebuilds the direction pair from the current handles first, because everything below
            // depends on it.
            if (IsPtValid(m_SecondPointOnHorizont))
            {
                updateHorizontalVectors(m_SecondPointOnHorizont);
            }
            m_GridLinePts.Clear();
            // A new figure replaces the old one on every call, so segments never pile up across
            // mouse moves.
            m_pf = new PathFigure();

            // Three guide lines are built: the horizon through the first handle, and a normal
            // through each handle. Each one adds its clipped end points as a pair.
            m_IntersectCalculator.CalcIntersections(m_FirstPointOnHorizont, m_HorizontVector, m_GridLinePts);
            m_IntersectCalculator.CalcIntersections(m_FirstPointOnHorizont, m_VerticalVector, m_GridLinePts);

            if (IsPtValid(m_SecondPointOnHorizont))
            {
                m_IntersectCalculator.CalcIntersections(m_SecondPointOnHorizont, m_VerticalVector, m_GridLinePts);
            }
            m_CuttingPts.Clear();

            // Without a second point, or with both points coinciding, only the grid is drawn. The
            // crop stays empty, so CalcRotatedCuttingArea refuses.
            if (!IsPtValid(m_SecondPointOnHorizont) || m_SecondPointOnHorizont == m_FirstPointOnHorizont)
            {
                return;
            }

            // Only the direction of movingPoint - staticPoint matters here; callers pass the
            // handle that is not being dragged as staticPoint.
            double fAngleAc = VectorGetAngleOnPictureY(movingPoint - staticPoint);
            
            m_fActualAngleRad = fAngleAc;

            // HorizontVector Points Downside
            bool isHorizontPointsDownSide = fAngleAc > Math.PI;
            // A downward tilt is folded onto the same tilt magnitude, so the crop formulas below
            // only see angles from 0 to π/2. The branches differ only in which way the corners
            // lean.
            if (isHorizontPointsDownSide)
            {
                fAngleAc = 2 * Math.PI - fAngleAc;
            }

            // For a portrait image, the crop must fit the image width. For landscape or square
            // images, it must fit the height. The factor solves that tight fit for a crop of the
            // image's own aspect ratio rotated by fAngleAc.
            if (m_PictureView.getImageHeight() > m_PictureView.getImageWidth())
            {
                // Output is portrait
                m_ActualDividingFactor = Math.Cos(fAngleAc) + (m_PictureView.getImageHeight() / m_PictureView.getImageWidth()) * Math.Sin(fAngleAc);
                // These four values are the horizontal and vertical projections of the crop's
                // sides: the H/f side gives fRotImWidth vertically and fRotImHeight horizontally,
                // and the W/f side gives fRotDx horizontally and fRotDy vertically.
                double fRotImWidth = m_PictureView.getImageHeight() / m_ActualDividingFactor * Math.Cos(fAngleAc);
                double fRotImHeight = m_PictureView.getImageHeight() / m_ActualDividingFactor * Math.Sin(fAngleAc);
                double fRotDx = m_PictureView.getImageWidth() / m_ActualDividingFactor * Math.Cos(fAngleAc);
                double fRotDy = m_PictureView.getImageWidth() / m_ActualDividingFactor * Math.Sin(fAngleAc);

                // For a downward tilt, one crop corner touches the right border; for an upward
                // tilt, it touches the left border. The start Y centres the rotated crop
                // vertically.
                if (isHorizontPointsDownSide)
                {
                    // point at right border
                    Point ptStart = new Point(m_PictureView.getImageWidth(), (m_PictureView.getImageHeight() - fRotImWidth + fRotDy) / 2);
                    m_CuttingPts.Add(new Point(m_PictureView.getImageWidth() - fRotImHeight, ptStart.Y + fRotImWidth));
                    m_CuttingPts.Add(ptStart);
                    m_CuttingPts.Add(new Point(m_PictureView.getImageWidth() - fRotDx, ptStart.Y - fRotDy));
                    m_CuttingPts.Add(new Point(0, ptStart.Y + fRotImWidth - fRotDy));

                    // output
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[1], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[2], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[3], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[1], false));
                    // After closing the crop outline, the figure walks the image border in the
                    // opposite turning direction and returns to the crop. When filled, this leaves
                    // the crop uncovered and shades only the area around it. All segments are
                    // unstroked, so the connecting lines never show.
                    m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), m_PictureView.getImageHeight()), false));
                    m_pf.Segments.Add(new LineSegment(new Point(0, m_PictureView.getImageHeight()), false));
                    m_pf.Segments.Add(new LineSegment(new Point(0, 0), false));
                    m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), 0), false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[1], false));
                }
                else
                {
                    // point at left border
                    Point ptStart = new Point(0, (m_PictureView.getImageHeight() - fRotImWidth + fRotDy) / 2);
                    m_CuttingPts.Add(ptStart);
                    m_CuttingPts.Add(new Point(fRotDx, ptStart.Y - fRotDy));
                    m_CuttingPts.Add(new Point(m_PictureView.getImageWidth(), ptStart.Y + fRotImWidth - fRotDy));
                    m_CuttingPts.Add(new Point(fRotImHeight, ptStart.Y + fRotImWidth));

                    // output
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[1], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[2], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[3], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                    m_pf.Segments.Add(new LineSegment(new Point(0, m_PictureView.getImageHeight()), false));
                    m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), m_PictureView.getImageHeight()), false));
                    m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), 0), false));
                    m_pf.Segments.Add(new LineSegment(new Point(0, 0), false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                }
            }
            else
            {
                // Output is on LandScape
                m_ActualDividingFactor = Math.Cos(fAngleAc) + (m_PictureView.getImageWidth() / m_PictureView.getImageHeight()) * Math.Sin(fAngleAc);
                // For a landscape image, the factor makes the rotated crop exactly as tall as the
                // image: fRotDy + fRotImWidth equals the image height. For example, with W=400,
                // H=300 and a tilt of 0.1 rad, f ≈ 0.995 + 1.333·0.0998 ≈ 1.128, which gives a
                // crop of about 354.6 by 265.9.
                double fRotImWidth = m_PictureView.getImageHeight() / m_ActualDividingFactor * Math.Cos(fAngleAc);
                double fRotImHeight = m_PictureView.getImageHeight() / m_ActualDividingFactor * Math.Sin(fAngleAc);
                double fRotDx = m_PictureView.getImageWidth() / m_ActualDividingFactor * Math.Cos(fAngleAc);
                double fRotDy = m_PictureView.getImageWidth() / m_ActualDividingFactor * Math.Sin(fAngleAc);

                if (isHorizontPointsDownSide)
                {
                    // The first corner sits on the top border, placed so that the crop's
                    // horizontal extent, fRotDx + fRotImHeight, is centred in the image width. The
                    // opposite corner lands on the bottom border.
                    Point ptLeftBottom = new Point((m_PictureView.getImageWidth() - fRotDx - fRotImHeight) / 2 + fRotImHeight, 0);
                    m_CuttingPts.Add(ptLeftBottom);
                    m_CuttingPts.Add(new Point(ptLeftBottom.X + fRotDx, fRotDy));
                    m_CuttingPts.Add(new Point(ptLeftBottom.X + fRotDx - fRotImHeight, m_PictureView.getImageHeight()));
                    m_CuttingPts.Add(new Point(ptLeftBottom.X - fRotImHeight, fRotImWidth));

                    // output
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[1], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[2], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[3], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                    m_pf.Segments.Add(new LineSegment(new Point(0, 0), false));
                    m_pf.Segments.Add(new LineSegment(new Point(0, m_PictureView.getImageHeight()), false));
                    m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), m_PictureView.getImageHeight()), false));
                    m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), 0), false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                }
                else
                {
                    // This is the mirror of the downward case: the top corner is shifted so the
                    // crop leans the other way, still centred horizontally and touching both the
                    // top and bottom borders.
                    Point ptLeftBottom = new Point((m_PictureView.getImageWidth() - fRotDx - fRotImHeight) / 2 + fRotDx, 0);
                    m_CuttingPts.Add(ptLeftBottom);
                    m_CuttingPts.Add(new Point(ptLeftBottom.X - fRotDx, m_PictureView.getImageHeight() - fRotImWidth));
                    m_CuttingPts.Add(new Point(ptLeftBottom.X + fRotImHeight - fRotDx, m_PictureView.getImageHeight()));
                    m_CuttingPts.Add(new Point(ptLeftBottom.X + fRotImHeight, fRotImWidth));

                    // output
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[1], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[2], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[3], false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                    m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), 0), false));
                    m_pf.Segments.Add(new LineSegment(new Point(m_PictureView.getImageWidth(), m_PictureView.getImageHeight()), false));
                    m_pf.Segments.Add(new LineSegment(new Point(0, m_PictureView.getImageHeight()), false));
                    m_pf.Segments.Add(new LineSegment(new Point(0, 0), false));
                    m_pf.Segments.Add(new LineSegment(m_CuttingPts[0], false));
                }
            }
        }

        /// <summary>
        /// Converts the current crop into the values EndInit sends: the unfolded angle in degrees,
        /// and an axis-aligned rectangle of size W/f by H/f centred in the image. It returns false
        /// with all outputs at 0 when no tilted crop exists.
        /// </summary>
        private bool CalcRotatedCuttingArea(out double fAngleDeg, out double x1, out double x2, out double y1, out double y2)
        {
            fAngleDeg = x1 = x2 = y1 = y2 = 0;
            // Fewer or more than four corners means updateIntersectionPoints returned early, so
            // there is no crop.
            if (m_CuttingPts.Count() != 4)
            {
                return false;
            }
            fAngleDeg = m_fActualAngleRad / Math.PI * 180;
            // Angles within 1e-05° of 0 or 360 are treated as level, and nothing is applied.
            if (Math.Abs(fAngleDeg) < 1e-05 || Math.Abs(fAngleDeg - 360) < 1e-05)
            {
                return false;
            }
            // A factor below 1 would make the crop larger than the image.
            if (m_ActualDividingFactor < 1)
            {
                return false;
            }
            // For example, W=400, H=300 and f=1.128 give a width of about 354.6 and x1 about 22.7,
            // so x2 is about 377.3.
            double fCutWidth = m_PictureView.getImageWidth() / m_ActualDividingFactor;
            double fCutHeight = m_PictureView.getImageHeight() / m_ActualDividingFactor;
            x1 = (m_PictureView.getImageWidth() - fCutWidth) / 2.0;
            x2 = x1 + fCutWidth;
            y1 = (m_PictureView.getImageHeight() - fCutHeight) / 2;
            y2 = y1 + fCutHeight;
            return true;
        }

        /// <summary>
        /// Only a negative X marks a handle as unset; Y is not checked.
        /// </summary>
        private bool IsPtValid(Point point)
        {
            return point.X >= 0;
        }

        /// <summary>
        /// Keeps a dragged handle within 45° of the other handle, because |dy| may not exceed |dx|,
        /// and then inside the image. For example, with reference (100,100) and a point at
        /// (130,200), dx is 30, so Y is cut to 130. With no valid reference, only the image clamp
        /// applies.
        /// </summary>
        private Point correctPointToMaximumValues(Point p1, Point pRef)
        {
            Point ptCorrected = p1;
            if (IsPtValid(pRef))
            {
                // When the X distance is 0, Y is forced onto the reference Y, so the two handles
                // can coincide; updateHorizontalVectors and updateIntersectionPoints both handle
                // that case.
                double fDistanceFromReferencePoint = Math.Abs(pRef.X - ptCorrected.X);
                ptCorrected.Y = utils.graphics.cutdoubleValueToRange(ptCorrected.Y,
                    pRef.Y - fDistanceFromReferencePoint,
                    pRef.Y + fDistanceFromReferencePoint);
            }
            // The image clamp runs after the slope clamp, so the final point always lies inside
            // the image.
            utils.graphics.cutPointToRect(ref ptCorrected, 0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight());
            return ptCorrected;
        }

        /// <summary>
        /// Default handles: the first at one fifth of the width and three quarters of the height,
        /// and the second on the same row. A picture without a positive size leaves both handles
        /// unset.
        /// </summary>
        private void calcInitialPoints()
        {
            if (m_PictureView.getImageWidth() <= 0 || m_PictureView.getImageHeight() <= 0)
            {
                return;
            }
            m_FirstPointOnHorizont.X = m_PictureView.getImageWidth() / 5;
            m_FirstPointOnHorizont.Y = m_PictureView.getImageHeight() / 4 * 3;

            CalcInitialSecondPoint();

            // The second handle is passed as the static point; the two handles are level, so the
            // angle comes out as 0 and no crop is applied yet.
            updateIntersectionPoints(m_SecondPointOnHorizont, m_FirstPointOnHorizont);
        }

        /// <summary>
        /// Places the second handle on the first handle's row, at an X chosen by which third or
        /// half of the width the first handle is in. For W=900: a first X of 100 gives 800, 400
        /// gives 650, 500 gives 250, and 700 gives 200.
        /// </summary>
        private void CalcInitialSecondPoint()
        {
            m_SecondPointOnHorizont.Y = m_FirstPointOnHorizont.Y;
            // The branches are tested in order, so each one applies only when all earlier ones
            // failed.
            if (m_FirstPointOnHorizont.X < m_PictureView.getImageWidth() / 3)
            {
                m_SecondPointOnHorizont.X = m_PictureView.getImageWidth() - m_FirstPointOnHorizont.X;
            }
            else
                if (m_FirstPointOnHorizont.X < m_PictureView.getImageWidth() / 2)
                {
                    m_SecondPointOnHorizont.X = m_FirstPointOnHorizont.X + (m_PictureView.getImageWidth() - m_FirstPointOnHorizont.X) / 2;
                }
                else
                    if (m_FirstPointOnHorizont.X < m_PictureView.getImageWidth() * 2 / 3)
                    {
                        m_SecondPointOnHorizont.X = m_FirstPointOnHorizont.X / 2;
                    }
                    else
                    {
                        m_SecondPointOnHorizont.X = m_PictureView.getImageWidth() - m_FirstPointOnHorizont.X;
                    }
        }

        #endregion


        #region CBaseImageEditor

        // handle the mouse down event
        public override void OnLeftMouseDown(Object sender, MouseButtonEventArgs e)
        {
            // Clicks outside the picture go to the base editor. Clicks on the picture either place
            // the first handle or pick one to drag.
            m_MouseDownPoint = e.GetPosition(m_InputElement);
            if (isPointOnPicture(m_MouseDownPoint))
            {
                // With no handle placed yet, the click sets the first handle, derives the second
                // from it, and starts dragging the first one right away.
                if (!IsPtValid(m_FirstPointOnHorizont))
                {
                    m_FirstPointOnHorizont = m_MouseDownPoint;
                    CalcInitialSecondPoint();
                    m_ActualState = toolStates.stFirstPointMoving;
                }
                else if (Geometric.PointIsNear(m_MouseDownPoint, m_FirstPointOnHorizont, m_ConnectRadiusToPoint * m_PictureView.getScaleFactor()))
                {
                    // When both handles lie within the grab radius, the first handle wins, because
                    // it is tested first.
                    m_ActualState = toolStates.stFirstPointMoving;
                }
                else if (Geometric.PointIsNear(m_MouseDownPoint, m_SecondPointOnHorizont, m_ConnectRadiusToPoint * m_PictureView.getScaleFactor()))
                {
                    m_ActualState = toolStates.stSecondPointMoving;
                }
            }
            else
            {
                base.OnLeftMouseDown(sender, e);
            }
            m_PictureView.doInvalidateVisual();
        }

        public override void OnLeftMouseUp(Object sender, MouseButtonEventArgs e)
        {
            // The release position is applied exactly as during a move, so the final state matches
            // what the last drag frame showed.
            var ptMouseUp = e.GetPosition(m_InputElement);
            if (m_ActualState == toolStates.stFirstPointMoving)
            {
                m_FirstPointOnHorizont = correctPointToMaximumValues(ptMouseUp, m_SecondPointOnHorizont);
                updateIntersectionPoints(m_SecondPointOnHorizont, m_FirstPointOnHorizont);
                m_ActualState = toolStates.stNone;
            }
            // This is a separate if, not an else-if, but the block above has already reset the
            // state to stNone, so only one branch can run per release.
            if (m_ActualState == toolStates.stSecondPointMoving)
            {
                m_SecondPointOnHorizont = correctPointToMaximumValues(ptMouseUp, m_FirstPointOnHorizont);
                updateIntersectionPoints(m_FirstPointOnHorizont, m_SecondPointOnHorizont);
                m_ActualState = toolStates.stNone;
            }
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// While dragging, each move clamps the dragged handle and rebuilds the crop. Otherwise it
        /// only updates the hover flags and cursor.
        /// </summary>
        public override void OnMouseMove(Object sender, MouseEventArgs e)
        {
            m_MouseMovePoint = e.GetPosition(m_InputElement);
            if (m_ActualState == toolStates.stFirstPointMoving)
            {
                m_FirstPointOnHorizont = correctPointToMaximumValues(m_MouseMovePoint, m_SecondPointOnHorizont);
                updateIntersectionPoints(m_SecondPointOnHorizont, m_FirstPointOnHorizont);
            }
            else if (m_ActualState == toolStates.stSecondPointMoving)
            {
                m_SecondPointOnHorizont = correctPointToMaximumValues(m_MouseMovePoint, m_FirstPointOnHorizont);
                updateIntersectionPoints(m_FirstPointOnHorizont, m_SecondPointOnHorizont);
            }
            else
            {
                // The hover test uses the same scaled radius as OnLeftMouseDown, so the cursor
                // changes exactly where a click would grab a handle.
                double fScaleFactor = m_PictureView.getScaleFactor();
                m_bNearFirstPoint = Geometric.PointIsNear(m_MouseMovePoint, m_FirstPointOnHorizont, m_ConnectRadiusToPoint * fScaleFactor);
                m_bNearSecondPoint = Geometric.PointIsNear(m_MouseMovePoint, m_SecondPointOnHorizont, m_ConnectRadiusToPoint * fScaleFactor);
                ((FrameworkElement)m_PictureView).Cursor = m_bNearFirstPoint || m_bNearSecondPoint ? Cursors.SizeAll : Cursors.Arrow;
            }
            m_PictureView.doInvalidateVisual();
        }

        /// <summary>
        /// Draws in image coordinates: the picture first, then the shading, crop outline, guide
        /// lines and handle markers on top, all from fields that updateIntersectionPoints has
        /// already filled.
        /// </summary>
        public void OnRender(DrawingContext dc, Size renderSize)
        {
            var imgPicture = m_PictureView.Image();
            if (imgPicture != null)
            {
                double fScaleFactor = m_PictureView.getScaleFactor();

                // The picture is drawn at its own pixel size at the origin, the same frame in
                // which the handles and crop corners are stored.
                dc.DrawImage(imgPicture, new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));

                #region output visualisation

                // Before the first update the figure is null, and only the lines and markers are
                // drawn.
                if (m_pf != null)
                {
                    PathGeometry pGeom = new PathGeometry();
                    pGeom.Figures.Add(m_pf);
                    dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(180, 0, 0, 0)), new Pen(), pGeom);
                }

                // The modulo closes the outline by joining the last corner back to the first; with
                // no corners, the loop does not run.
                for (int i = 0; i < m_CuttingPts.Count(); i++)
                {
                    var penCutting = new Pen(Brushes.White, 1 * fScaleFactor);
                    dc.DrawLine(penCutting, m_CuttingPts[i], m_CuttingPts[(i + 1) % m_CuttingPts.Count()]);
                }

                // The guide points are consumed in pairs; an odd leftover point would be skipped
                // by the integer division.
                for (int i = 0; i < m_GridLinePts.Count() / 2; i++)
                {
                    var penGrid = new Pen(Brushes.Black, 1 * fScaleFactor);
                    dc.DrawLine(penGrid, m_GridLinePts[i * 2], m_GridLinePts[i * 2 + 1]);
                }

                #endregion

                #region mouse Markers
                if (IsPtValid(m_FirstPointOnHorizont))
                {
                    // Marker 1 shows while this handle is being dragged or hovered, and marker 0
                    // shows otherwise.
                    int indexMarker = 0;
                    if (m_ActualState == toolStates.stFirstPointMoving ||  m_bNearFirstPoint)
                    {
                        indexMarker = 1;
                    }
                    // The marker's own rectangle offset and size are scaled by the view factor and
                    // placed relative to the handle, so the marker keeps the size that matches the
                    // scaled grab radius.
                    dc.DrawImage(m_MouseMarkers[indexMarker].ImageSource,
                        new Rect(
                            m_FirstPointOnHorizont.X + m_MouseMarkers[indexMarker].Rect.X * fScaleFactor,
                            m_FirstPointOnHorizont.Y + m_MouseMarkers[indexMarker].Rect.Y * fScaleFactor,
                            m_MouseMarkers[indexMarker].Rect.Width * fScaleFactor,
                            m_MouseMarkers[indexMarker].Rect.Height * fScaleFactor));
                }
                if (IsPtValid(m_SecondPointOnHorizont))
                {
                    int indexMarker = 0;
                    if (m_ActualState == toolStates.stSecondPointMoving || m_bNearSecondPoint)
                    {
                        indexMarker = 1;
                    }
                    dc.DrawImage(m_MouseMarkers[indexMarker].ImageSource,
                        new Rect(
                            m_SecondPointOnHorizont.X + m_MouseMarkers[indexMarker].Rect.X * fScaleFactor,
                            m_SecondPointOnHorizont.Y + m_MouseMarkers[indexMarker].Rect.Y * fScaleFactor,
                            m_MouseMarkers[indexMarker].Rect.Width * fScaleFactor,
                            m_MouseMarkers[indexMarker].Rect.Height * fScaleFactor));
                }
                #endregion
            }
        }
        #endregion
    }
}
