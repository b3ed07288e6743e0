/*
 * Lets the user drag four control points over the picture to mark a perspective correction, draws
 * them, and on confirmation sends the corrected corners to an image command. Points start on an
 * ellipse around the image center. Every render clips them, orders them by angle, can pull them
 * convex, and rotates the list so the point nearest the image origin comes first; a scaled copy
 * that fills the image is recomputed from them. The mouse handlers grab one point, keep it apart
 * from the others and let go of it. Changes on PerspectivePanel trigger a reorder and a redraw;
 * Init subscribes to them and EndInit unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using Photooptimizer.ToolMenuPanels;
using Photooptimizer.Interop.classes;
namespace Photooptimizer.classes
{
	class CPerspectiveEditor : CBaseImageEditor, IOutputEventListener
	{
		/// <summary>
		/// Command id for the perspective operation sent from EndInit.
		/// </summary>
		private const ulong POID_I_PIC_PERSPECTIVE = 1152921504606847108ul;

		private enum toolStates
		{
			stNone,
			stPointMoving
		};

		toolStates m_toolState = toolStates.stNone;

		double m_pointRadius;
		Point m_mouseGrabOffset;
		/// <summary>
		/// -1 means no point is grabbed; OrderPoints and SortPoints adjust it so it keeps following
		/// the same point when the list is reordered.
		/// </summary>
		int m_selectedPointIndex = -1;

		List<Point> m_points = new List<Point>();
		/// <summary>
		/// Copy of m_points scaled about its bounding-box center; rebuilt by
		/// GenerateMaximizedPoints in OnRender and EndInit.
		/// </summary>
		List<Point> m_pointsMaximized = new List<Point>();

		public CPerspectiveEditor(IPictureView pictureView, IInputElement inputElement) : base(pictureView, inputElement)
		{
		}

		~CPerspectiveEditor()
		{
			PerspectivePanel.PropertyChanged -= PerspectivePanel_PropertyChanged;
		}

		public void Init()
		{
			// Hit radius in unscaled units; OnLeftMouseDown multiplies it by the view scale
			// factor.
			m_pointRadius = 13;

			m_toolState = toolStates.stNone;
			// Four points at -45°, 45°, 135° and 225°; for a 1000x800 image the first is about
			// (889, 89).
			CreatePointsCircle(4);
			m_PictureView.doInvalidateVisual();

			// Removing first keeps a repeated Init from subscribing twice.
			PerspectivePanel.PropertyChanged -= PerspectivePanel_PropertyChanged;
			PerspectivePanel.PropertyChanged += PerspectivePanel_PropertyChanged;
		}

		private void PerspectivePanel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			OrderPoints();
			SortPoints();
			m_PictureView.doInvalidateVisual();
		}

		public int EndInit(bool bBreak)
		{
			PerspectivePanel.PropertyChanged -= PerspectivePanel_PropertyChanged;

			// bBreak set means cancel, so no command is sent.
			if (!bBreak)
			{
				try
				{
					GenerateMaximizedPoints(m_points);
					float w = (float)m_PictureView.getImageWidth();
					float h = (float)m_PictureView.getImageHeight();
					// After the border flag, the border mode and two zeros come the four corners,
					// each divided by the image width or height to give relative coordinates; x
					// 500 in a 1000-wide image becomes 0.5.
					MainWindow.Instance.HandleDoCommand4i8fEndlessProgress(POID_I_PIC_PERSPECTIVE, 12,
						PerspectivePanel.extendBorder ? 1 : 0, (int)PerspectivePanel.borderMode,0,0,
						(float)m_pointsMaximized[0].X / w, (float)m_pointsMaximized[0].Y / h, 
						(float)m_pointsMaximized[1].X / w, (float)m_pointsMaximized[1].Y / h, 
						(float)m_pointsMaximized[2].X / w, (float)m_pointsMaximized[2].Y / h, 
						(float)m_pointsMaximized[3].X / w, (float)m_pointsMaximized[3].Y / h);


				}
				catch (Exception ex) { log.Exception(ex); }
			}



			return 0;
		}

		public void ExecuteShortCut(string sCommand)
		{
			if (sCommand == "F1")
			{
				MainWindow.Instance.ShowHelp(Globals.HelpIDPerspective);
			}

		}
		/// <summary>
		/// Arguments go to Atan2 as (x, y). Negative results are shifted by 2π, giving the range
		/// [0, 2π); -π/2 becomes 3π/2.
		/// </summary>
		private static double AngleRotation(double x, double y)
		{
			double angle = Math.Atan2(x, y);

			if (angle < 0)
				angle = -(-angle - Math.PI) + Math.PI;

			return angle;
		}

		/// <summary>
		/// Clamps the points at indices 0 through Count-2 into the pixel range [0, size-1].
		/// </summary>
		private void ClipPoints()
		{
			for (int i = 0; i < m_points.Count() - 1; i++)
			{
				if (m_points[i].X < 0) m_points[i] = new Point(0, m_points[i].Y);
				if (m_points[i].Y < 0) m_points[i] = new Point(m_points[i].X, 0);
				if (m_points[i].X >= m_PictureView.getImageWidth()) m_points[i] = new Point(m_PictureView.getImageWidth() - 1, m_points[i].Y);
				if (m_points[i].Y >= m_PictureView.getImageHeight()) m_points[i] = new Point(m_points[i].X, m_PictureView.getImageHeight() - 1);
			}
		}

		/// <summary>
		/// Sorts the points by angle around a pivot next to point 0. It swaps the first
		/// out-of-order neighbours, then restarts, and stops after 100 swaps. The selected index
		/// follows a swapped point.
		/// </summary>
		private void OrderPoints()
		{
			bool todo = true;
			int numIter = 0;

			while (todo && numIter < 100)
			{
				// The pivot sits 0.1 left of point 0, so point 0's own direction is (1, 0) and
				// never a zero vector.
				Vector vOrigin = new Vector(m_points[0].X - 0.1, m_points[0].Y);
				todo = false;
				for (int i = 0; i < m_points.Count() - 1; i++)
				{
					Vector v0 = Vector.Subtract(new Vector(m_points[i].X, m_points[i].Y), vOrigin);
					Vector v1 = Vector.Subtract(new Vector(m_points[i + 1].X, m_points[i + 1].Y), vOrigin);
					v0.Normalize();
					v1.Normalize();
					double a0 = AngleRotation(v0.X, v0.Y);
					double a1 = AngleRotation(v1.X, v1.Y);

					if (a0 > a1)
					{
						Point tmp = m_points[i];
						m_points[i] = m_points[i + 1];
						m_points[i + 1] = tmp;

						if (m_selectedPointIndex == i)
							m_selectedPointIndex = i + 1;
						else if (m_selectedPointIndex == i + 1)
							m_selectedPointIndex = i;

						numIter++;
						todo = true;
						break;
					}
				}
			}
		}

		/// <summary>
		/// For each point it takes the cross product of (prev - next) and (cur - next). Above 0.1,
		/// cur is moved onto the chord from next toward prev. Example: prev (0,0), next (10,0) and
		/// cur (5,-3) give cross 30 and t = 50/100 = 0.5, so cur moves to (5,0). With cur (5,3) the
		/// cross is -30 and it stays.
		/// </summary>
		private void MakeConvex()
		{
			for (int i = 0; i < m_points.Count(); i++)
			{
				int i0 = i == 0 ? m_points.Count() - 1 : i - 1;
				int i1 = i;
				int i2 = (i + 1) % m_points.Count();

				Vector v0 = new Vector(m_points[i0].X, m_points[i0].Y);
				Vector v1 = new Vector(m_points[i1].X, m_points[i1].Y);
				Vector v2 = new Vector(m_points[i2].X, m_points[i2].Y);

				Vector a = Vector.Subtract(v0, v2);
				Vector b = Vector.Subtract(v1, v2);

				if (a.X * b.Y - a.Y * b.X > 0.1)
				{
					double dot = a.X * b.X + a.Y * b.Y;
					double aLen2 = a.X * a.X + a.Y * a.Y;

					// Clamping the fraction to [0.2, 0.8] keeps the moved point in the middle of
					// the chord, away from both neighbours.
					if (dot < aLen2 * 0.2) dot = aLen2 * 0.2;
					if (dot > aLen2 * 0.8) dot = aLen2 * 0.8;

					Vector proj = new Vector(v0.X + dot * a.X / aLen2, v0.Y + dot * a.Y / aLen2);

					m_points[i1] = new Point(proj.X + v2.X - v0.X, proj.Y + v2.Y - v0.Y);
				}
			}
		}

		/// <summary>
		/// Rotates the list so the point closest to (0,0) comes first, keeping the cyclic order.
		/// Example: with four points, start 2 and selected 1, the selected index becomes 1 - 2 + 4
		/// = 3, where old point 1 now lies.
		/// </summary>
		private void SortPoints()
		{


			int startIndex = 0;
			double bestLen = 1e9f;

			for (int i = 0; i < m_points.Count(); i++)
			{
				Vector v = new Vector(m_points[i].X, m_points[i].Y);

				double l = v.Length;

				if (l < bestLen)
				{
					bestLen = l;
					startIndex = i;
				}
			}



			if (m_selectedPointIndex != -1)
			{
				m_selectedPointIndex -= startIndex;
				if (m_selectedPointIndex < 0)
					m_selectedPointIndex += m_points.Count();
			}

			// A copy is needed because m_points is overwritten in place below.
			List<Point> pointsCopy = m_points.Select(point => new Point(point.X, point.Y)).ToList();

			for (int i = 0; i < m_points.Count(); i++)
			{
				int index = startIndex++ % m_points.Count();
				m_points[i] = new Point(pointsCopy[index].X, pointsCopy[index].Y);
			}
		}

		/// <summary>
		/// Starts from ±1e9, so an empty list leaves those values.
		/// </summary>
		private void ComputeBoundingBox(List<Point> points, ref Point min, ref Point max)
		{
			min.X = 1e9;
			min.Y = 1e9;
			max.X = -1e9;
			max.Y = -1e9;
			for (int i = 0; i < points.Count(); i++)
			{
				min.X = Math.Min(points[i].X, min.X);
				min.Y = Math.Min(points[i].Y, min.Y);
				max.X = Math.Max(points[i].X, max.X);
				max.Y = Math.Max(points[i].Y, max.Y);
			}
		}

		/// <summary>
		/// Squares off the quad by mode, then scales it about its bounding-box center by the
		/// smaller of width/boxWidth and height/boxHeight, times addScale, so it fits the image and
		/// keeps its aspect.
		/// </summary>
		private void GenerateMaximizedPoints(List<Point> points, double addScale = 1)
		{
			List<Point> result = points.Select(point => new Point(point.X, point.Y)).ToList();

			if (PerspectivePanel.mode == PerspectivePanel.PERSPECTIVE_MODE.VERTICAL)
			{
				// Edges 0-1 and 3-2 are the side lines. Each end shifts in x by its edge's
				// unit-direction x times its vertical distance, so 0 and 3 share minY and 1 and 2
				// share maxY.
				Point v0 = new Point(result[0].X - result[1].X, result[0].Y - result[1].Y);
				double l0 = Math.Sqrt(v0.X * v0.X + v0.Y * v0.Y);

				v0.X /= l0;
				v0.Y /= l0;

				Point v1 = new Point(result[3].X - result[2].X, result[3].Y - result[2].Y);
				double l1 = Math.Sqrt(v1.X * v1.X + v1.Y * v1.Y);

				v1.X /= l1;
				v1.Y /= l1;

				double minY = Math.Min(result[0].Y, result[3].Y);
				double maxY = Math.Max(result[1].Y, result[2].Y);
				double dx0 = v0.X;
				double dx1 = v1.X;
				double d0 = Math.Abs(result[0].Y - minY);
				double d1 = Math.Abs(result[3].Y - minY);
				double d2 = Math.Abs(result[1].Y - maxY);
				double d3 = Math.Abs(result[2].Y - maxY);

				result[0] = new Point(result[0].X + dx0 * d0, minY);
				result[3] = new Point(result[3].X + dx1 * d1, minY);
				result[1] = new Point(result[1].X - dx0 * d2, maxY);
				result[2] = new Point(result[2].X - dx1 * d3, maxY);
			}

			// Same idea with edges 0-3 and 1-2: 0 and 1 move to minX, 3 and 2 to maxX, each y
			// shifted by the edge's unit-direction y times the horizontal distance.
			if (PerspectivePanel.mode == PerspectivePanel.PERSPECTIVE_MODE.HORIZONTAL)
			{
				Point v0 = new Point(result[0].X - result[3].X, result[0].Y - result[3].Y);
				double l0 = Math.Sqrt(v0.X * v0.X + v0.Y * v0.Y);

				v0.X /= l0;
				v0.Y /= l0;

				Point v1 = new Point(result[1].X - result[2].X, result[1].Y - result[2].Y);
				double l1 = Math.Sqrt(v1.X * v1.X + v1.Y * v1.Y);

				v1.X /= l1;
				v1.Y /= l1;

				double minX = Math.Min(result[0].X, result[1].X);
				double maxX = Math.Max(result[3].X, result[2].X);
				double dy0 = v0.Y;
				double dy1 = v1.Y;
				double d0 = Math.Abs(result[0].X - minX);
				double d1 = Math.Abs(result[1].X - minX);
				double d2 = Math.Abs(result[3].X - maxX);
				double d3 = Math.Abs(result[2].X - maxX);

				result[0] = new Point(minX, result[0].Y + dy0 * d0);
				result[1] = new Point(minX, result[1].Y + dy1 * d1);
				result[3] = new Point(maxX, result[3].Y - dy0 * d2);
				result[2] = new Point(maxX, result[2].Y - dy1 * d3);
			}

			Point minExtend = new Point(), maxExtend = new Point();

			ComputeBoundingBox(result, ref minExtend, ref maxExtend);


			double width = m_PictureView.getImageWidth();
			double height = m_PictureView.getImageHeight();

			Point center = new Point((minExtend.X + maxExtend.X) * 0.5, (minExtend.Y + maxExtend.Y) * 0.5);

			// Example: a 1000x800 image and an 800x500 box give s0 1.25 and s1 1.6. With s = 1.25
			// the box becomes 1000x625 around the same center.
			double s0 = width / (maxExtend.X - minExtend.X);
			double s1 = height / (maxExtend.Y - minExtend.Y);
			double s;


			if (PerspectivePanel.extendBorder)
			{
				s = Math.Min(s0, s1);
			}
			else
			{
				s = Math.Min(s0, s1);
			}

			s0 = s;
			s1 = s;

			m_pointsMaximized = result.Select(point => new Point(point.X, point.Y)).ToList();
			for (int i = 0; i < m_pointsMaximized.Count(); i++)
			{
				m_pointsMaximized[i] = new Point((result[i].X - center.X) * s0 * addScale + center.X, (result[i].Y - center.Y) * s1 * addScale + center.Y);
			}


		}

		/// <summary>
		/// A negative X marks a point that OnRender does not draw a marker for.
		/// </summary>
		private bool IsPtValid(Point point)
		{
			return (point.X >= 0);
		}

		private void CreatePointsCircle(int numPoints)
		{

			// With no image size the old points are kept.
			if (m_PictureView.getImageWidth() <= 0 || m_PictureView.getImageHeight() <= 0)
				return;

			double width = m_PictureView.getImageWidth();
			double height = m_PictureView.getImageHeight();
			m_points.Clear();
			double r0 = -45 / 180.0 * Math.PI;
			double dt = 2 * Math.PI / numPoints;
			for (int i = 0; i < numPoints; i++)
			{
				m_points.Add(new Point(width * 0.5 + width * 0.55 * Math.Cos(r0 + dt * i), height * 0.5 + height * 0.55 * Math.Sin(r0 + dt * i)));
			}
		}

		public override void OnLeftMouseDown(object sender, MouseButtonEventArgs e)
		{
			Point pos = e.GetPosition(m_InputElement);

			// Grabbing only starts on the picture with nothing already grabbed. The loop does not
			// stop at a hit, so when several points are in range the last one wins.
			if (isPointOnPicture(pos) && m_selectedPointIndex == -1)
			{
				for (int i = 0; i < m_points.Count(); i++)
				{
					if (Geometric.PointIsNear(pos, m_points[i], m_pointRadius * m_PictureView.getScaleFactor()))
					{
						m_toolState = toolStates.stPointMoving;
						m_selectedPointIndex = i;
						// The grab offset keeps the point from jumping to the cursor.
						m_mouseGrabOffset.X = pos.X - m_points[i].X;
						m_mouseGrabOffset.Y = pos.Y - m_points[i].Y;
					}
				}
			}
			else
			{
				base.OnLeftMouseDown(sender, e);
			}

			// Capturing the mouse keeps move and up events coming while dragging outside the
			// element.
			if (m_toolState != toolStates.stNone)
				m_PictureView.HandleCaptureMouse();
			m_PictureView.doInvalidateVisual();
		}

		public override void OnLeftMouseUp(object sender, MouseButtonEventArgs e)
		{
			m_PictureView.HandleReleaseMouse();
			// Releasing always ends the drag, even if no point was grabbed.
			m_selectedPointIndex = -1;
			m_toolState = toolStates.stNone;
			m_PictureView.doInvalidateVisual();
		}

		/// <summary>
		/// Clamps the target to [0, size], then makes up to 100 passes pushing it to exactly the
		/// threshold distance from any point that is too close. The point only moves if a pass
		/// finds no conflict; otherwise it stays where it was.
		/// </summary>
		public override void OnMouseMove(object sender, MouseEventArgs e)
		{
			Point pos = e.GetPosition(m_InputElement);

			if (m_toolState == toolStates.stPointMoving)
			{
				double newx = pos.X - m_mouseGrabOffset.X;
				double newy = pos.Y - m_mouseGrabOffset.Y;

				newx = Math.Min(Math.Max(0, newx), m_PictureView.getImageWidth());
				newy = Math.Min(Math.Max(0, newy), m_PictureView.getImageHeight());

				bool valid = true;

				for (int numIter = 0; numIter < 100; numIter++)
				{
					valid = true;
					for (int i = 0; i < m_points.Count(); i++)
					{
						if (i != m_selectedPointIndex)
						{

							//separate too close points
							double dx = newx - m_points[i].X;
							double dy = newy - m_points[i].Y;
							double d = Math.Sqrt(dx * dx + dy * dy);

							// One fifth of the smaller image side; for 1000x800 it is 160, so a
							// target 100 px right of another point is pushed to 160 px right.
							double threshold = Math.Min(m_PictureView.getImageWidth(), m_PictureView.getImageHeight()) * 0.2;

							if (d < threshold)
							{
								double nx = dx / d * threshold;
								double ny = dy / d * threshold;

								newx = m_points[i].X + nx;
								newy = m_points[i].Y + ny;

								newx = Math.Min(Math.Max(0, newx), m_PictureView.getImageWidth());
								newy = Math.Min(Math.Max(0, newy), m_PictureView.getImageHeight());

								valid = false;
							}
						}
					}

					if (valid)
						break;


				}

				if (valid)
					m_points[m_selectedPointIndex] = new Point(newx, newy);

			}

			m_PictureView.doInvalidateVisual();
		}

		public void OnRender(DrawingContext dc, Size renderSize)
		{
			// Normalizes the points every frame: clip, angle order, optional convex pull, then
			// rotate so index 0 is nearest the origin. The mode-specific edges below depend on
			// that fixed start.
			ClipPoints();
			OrderPoints();
			if (PerspectivePanel.mode == PerspectivePanel.PERSPECTIVE_MODE.RECTANGLE)
			{
				MakeConvex();
			}
			SortPoints();
			GenerateMaximizedPoints(m_points);
			if (m_PictureView.Image() != null)
			{
				dc.DrawImage(m_PictureView.Image(), new Rect(0, 0, m_PictureView.getImageWidth(), m_PictureView.getImageHeight()));
			}

			double dScaleFactor = m_PictureView.getScaleFactor();
			// A 2-unit white line under a 1-unit black one stays visible on any background; both
			// are scaled by the view factor.
			Pen pen0 = new Pen(Brushes.White, 2.0 * dScaleFactor);
			Pen pen1 = new Pen(Brushes.Black, 1.0 * dScaleFactor);

			switch (PerspectivePanel.mode)
			{
				case PerspectivePanel.PERSPECTIVE_MODE.RECTANGLE:
				{
					for (int i = 0; i < m_points.Count(); i++)
					{
						int i0 = (i + 1) % m_points.Count();

						dc.DrawLine(pen0, m_points[i], m_points[i0]);
						dc.DrawLine(pen1, m_points[i], m_points[i0]);
					}
					break;

				}

				// Vertical mode draws only the two side edges, 0-1 and 2-3; horizontal mode draws
				// 1-2 and 3-0.
				case PerspectivePanel.PERSPECTIVE_MODE.VERTICAL:
				{
					dc.DrawLine(pen0, m_points[0], m_points[1]);
					dc.DrawLine(pen1, m_points[0], m_points[1]);
					dc.DrawLine(pen0, m_points[2], m_points[3]);
					dc.DrawLine(pen1, m_points[2], m_points[3]);
					break;
				}

				case PerspectivePanel.PERSPECTIVE_MODE.HORIZONTAL:
				{
					dc.DrawLine(pen0, m_points[1], m_points[2]);
					dc.DrawLine(pen1, m_points[1], m_points[2]);
					dc.DrawLine(pen0, m_points[3], m_points[0]);
					dc.DrawLine(pen1, m_points[3], m_points[0]);
					break;
				}
			}

			for (int i = 0; i < m_points.Count(); i++)
			{
				if (IsPtValid(m_points[i]))
				{
					// The grabbed point gets the hover marker; each marker is offset and sized by
					// its drawing rectangle times the scale factor.
					ImageDrawing drawing = (ImageDrawing)MainWindow.Instance.loadResource("cutAndScaleMouseMarker");

					if (m_toolState == toolStates.stPointMoving && m_selectedPointIndex == i)
					{
						drawing = (ImageDrawing)MainWindow.Instance.loadResource("cutAndScaleMouseMarkerHover");
					}

					dc.DrawImage(drawing.ImageSource, new Rect(m_points[i].X + drawing.Rect.X * dScaleFactor, m_points[i].Y + drawing.Rect.Y * dScaleFactor, drawing.Rect.Width * dScaleFactor, drawing.Rect.Height * dScaleFactor));
				}
			}
		}
		private static readonly Common.Logging.Interfaces.ILog log = Common.Logging.Classes.LogfileManager.Instance.GetCurrentClassLogger();
	}
}
