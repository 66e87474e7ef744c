/*
 * Turns GPS positions into frozen WPF geometries for drawing course outlines, driving
 * trajectories, start and finish markers and stop markers. Each position goes through
 * ConvertGlobalCoordinateToPoint, which projects it with the shared GlobalMercatorProjection and
 * negates Y. Most builders first scan all points for a bounding box. They then shift every point
 * by that box's minimum so the geometry starts near the origin, and they return the minimum, or a
 * Rect, separately for placement. The trajectory builders skip rows by a step derived from the GPS
 * rate and the requested hz, which thins how many points are drawn.
 */
using Geodesy;
using BrivoVio.Library.Gps;
using BrivoVio.Wpf.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace BrivoVio.Wpf.Helper;

public class CoordinateRenderingHelper
{
	/// <summary>
	/// Shared projection used for every conversion in both directions, so all geometries from one
	/// instance live in the same plane.
	/// </summary>
	private GlobalMercatorProjection Calculator { get; }

	public CoordinateRenderingHelper(GlobalMercatorProjection mercatorProjection)
	{
		Calculator = mercatorProjection;
	}

	/// <summary>
	/// Builds one closed figure per inner list and returns the group with its bounding box. Points
	/// stay in absolute projected coordinates and are not shifted by the minimum. Every inner list
	/// needs at least one point, because its first element is read.
	/// </summary>
	public ClippingGeometryGroup ConvertGlobalCoordinatesToPlane(List<List<GlobalCoordinates>>? globalCoordinates)
	{
		if (globalCoordinates == null || globalCoordinates.Count == 0)
		{
			var emptyGroup = new GeometryGroup();
			emptyGroup.Freeze();

			// Null or empty input gives an empty frozen group with a zero-size box at the origin
			// instead of an exception.
			return new ClippingGeometryGroup(emptyGroup, new Point(0, 0), 0, 0);
		}

		var geometries = new GeometryCollection();

		// 多角形全体のサイズを記録
		var min = new Point(double.MaxValue, double.MaxValue);
		var max = new Point(double.MinValue, double.MinValue);

		foreach (var positions in globalCoordinates)
		{
			var points = positions.Select(coordinate => ConvertGlobalCoordinateToPoint(coordinate)).ToList();

			// All points after the first become control and end points of one smooth Bezier
			// segment, and the figure closes back to the first point.
			PolyBezierSegment[] segments = [
			new PolyBezierSegment
			{
				IsSmoothJoin = true, IsStroked = true,
				Points = new PointCollection(points.Skip(1))
			}
			];

			var figure = new PathFigure(points[0], segments, closed: true);
			geometries.Add(new PathGeometry([figure]));

			min.X = Math.Min(min.X, points.Min(x => x.X));
			min.Y = Math.Min(min.Y, points.Min(x => x.Y));
			max.X = Math.Max(max.X, points.Max(x => x.X));
			max.Y = Math.Max(max.Y, points.Max(x => x.Y));
		}

		var geometryGroup = new GeometryGroup { Children = geometries };
		geometryGroup.Freeze();

		// Width and height come from the extreme X and Y over all lists, so the box covers every
		// polygon in the group.
		return new ClippingGeometryGroup(geometryGroup, min, Math.Abs(max.X - min.X), Math.Abs(max.Y - min.Y));
	}

	/// <summary>
	/// Builds open, unfilled polylines, one figure per inner list, with points shifted so the box
	/// minimum sits at the origin. The minimum and size are returned for placing the stroke back in
	/// the projected plane.
	/// </summary>
	public ClippingGeometryGroup ConvertGlobalCoordinatesToStroke(List<List<GlobalCoordinates>>? globalCoordinates)
	{
		if (globalCoordinates == null || globalCoordinates.Count == 0)
		{
			var group = new GeometryGroup();
			group.Freeze();

			return new ClippingGeometryGroup(group, new Point(0, 0), 0, 0);
		}

		var geometriesAsPoints =
			globalCoordinates.Select(coordinates => coordinates.Select(coordinate => ConvertGlobalCoordinateToPoint(coordinate)).ToList()).ToList();
		var flattenPoints = geometriesAsPoints.SelectMany(x => x).ToList();

		// Min and Max throw if every inner list is empty, so at least one point overall is
		// required.
		var min = new Point(flattenPoints.Min(p => p.X), flattenPoints.Min(p => p.Y));
		var max = new Point(flattenPoints.Max(p => p.X), flattenPoints.Max(p => p.Y));

		// The flattened copy is only needed for the box, so its storage is released before the
		// geometry is built.
		flattenPoints.Clear();
		flattenPoints.TrimExcess();
		var geometry = new StreamGeometry();

		using(var context = geometry.Open())
		{
			foreach (var geometryasPoint in geometriesAsPoints)
			{
				var firstPoint = new Point(geometryasPoint[0].X - min.X, geometryasPoint[0].Y - min.Y);
				context.BeginFigure(firstPoint, false, false);

				// The loop starts again at the first point, so each figure begins with a
				// zero-length segment from that point to itself.
				foreach (var point in geometryasPoint)
				{
					var point2 = new Point(point.X - min.X, point.Y - min.Y);

					context.LineTo(point2, true, true);
				}
			}
		}

		geometry.Freeze();
		return new ClippingGeometryGroup(geometry, min, Math.Abs(max.X - min.X), Math.Abs(max.Y - min.Y));
	}

	public Point ConvertGlobalCoordinateToPoint(GlobalCoordinates globalCoordinates)
	{
		// Y is negated because WPF's Y axis grows downward. ConvertPointToGlobalCoordinate negates
		// it back before calling the projection.
		var x = Calculator.LongitudeToX(globalCoordinates.Longitude);
		var y = -Calculator.LatitudeToY(globalCoordinates.Latitude);

		return new Point(x, y);
	}

	public GlobalCoordinates ConvertPointToGlobalCoordinate(Point point)
	{
		return Calculator.XyToGlobalCoordinates(point.X, -point.Y);
	}

	/// <summary>
	/// Draws the whole trajectory as one open polyline shifted by its bounding-box minimum. With hz
	/// at or below zero it throws. With no more rows than hz it returns an empty group.
	/// </summary>
	public Geometry ConvertTrajectoryToGeometry(IList<GprmcRow> gprmcRows, int gpsRate, int hz)
	{
		if (hz <= 0)
			throw new ArgumentOutOfRangeException(nameof(hz));
		else if (gprmcRows.Count <= hz)
			return new GeometryGroup();

		var min = new Point(double.MaxValue, double.MaxValue);
		var max = new Point(double.MinValue, double.MinValue);

		foreach (var row in gprmcRows)
		{
			var point = ConvertGlobalCoordinateToPoint(row.Position);

			min.X = Math.Min(point.X, min.X);
			min.Y = Math.Min(point.Y, min.Y);
			max.X = Math.Max(point.X, max.X);
			max.Y = Math.Max(point.Y, max.Y);
		}

		// Step between sampled rows: gpsRate 10 and hz 5 give 2, so every second row is drawn.
		// gpsRate 5 and hz 10 give 5, the rate itself.
		var rate = gpsRate > hz ? gpsRate / hz : gpsRate;

		var geometry = new StreamGeometry();

		using (var context = geometry.Open())
		{
			var firstGps = ConvertGlobalCoordinateToPoint(gprmcRows[0].Position);
			var firstPoint = new Point(firstGps.X - min.X, firstGps.Y - min.Y);
			context.BeginFigure(firstPoint, false, false);

			for (var i = 0; i < gprmcRows.Count; i += rate)
			{
				var gps = ConvertGlobalCoordinateToPoint(gprmcRows[i].Position);
				var point = new Point(gps.X - min.X, gps.Y - min.Y);

				context.LineTo(point, true, true);
			}
		}

		geometry.Freeze();

		return geometry;
	}

	/// <summary>
	/// Uses the collection's own Rate as the GPS rate.
	/// </summary>
	public Geometry ConvertTrajectoryToGeometry(GprmcCollection gprmcRows, int hz)
		=> ConvertTrajectoryToGeometry(gprmcRows, gprmcRows.Rate, hz);

	/// <summary>
	/// 入力された GPMRC 行のコレクションから、スピード付きのジオメトリ コレクションを出力します。
	/// ここで出力されるコレクションは2つの要素から構成され、それぞれ減速・加速時のラインを表します。
	/// 帰ってくるコレクションは必ず2つの要素から構成されるものです。
	/// </summary>
	/// <param name="gprmcRows"></param>
	/// <param name="gpsRate"></param>
	/// <param name="hz"></param>
	/// <returns>
	/// 減速・加速時の2つのライン データ(Item1)・AABB(Item3) が格納された <see cref="IReadOnlyList{T}"/>・減速時であるか(Item2)。
	/// </returns>
	/// <exception cref="ArgumentOutOfRangeException"></exception>
	public IEnumerable<(Geometry dataLine, bool isSlowDown, Rect aabb)> ConvertTrajectoryToGeometryWithSpeed(IList<GprmcRow> gprmcRows, int gpsRate, int hz)
	{
		if (hz <= 0)
			throw new ArgumentOutOfRangeException(nameof(hz));
		else if (gprmcRows.Count <= hz)
			return [];

		// Unlike the other builders this uses >=, so with gpsRate 10 and hz 10 the step is 1 here
		// but 10 in ConvertTrajectoryToGeometry.
		var rate = gpsRate >= hz ? gpsRate / hz : gpsRate;
		var ret = new List<(Geometry dataLine, bool isSlowDown, Rect aabb)>();
		var index = 0;

		var geometrySlowDown = new StreamGeometry();
		var geometrySpeedUp = new StreamGeometry();

		var min = new Point(double.MaxValue, double.MaxValue);
		var max = new Point(double.MinValue, double.MinValue);

		foreach (var row in gprmcRows)
		{
			var point = ConvertGlobalCoordinateToPoint(row.Position);

			min.X = Math.Min(point.X, min.X);
			min.Y = Math.Min(point.Y, min.Y);
			max.X = Math.Max(point.X, max.X);
			max.Y = Math.Max(point.Y, max.Y);
		}

		using (var ctxSlowDown = geometrySlowDown.Open())
		{
			using (var ctxSpeedUp = geometrySpeedUp.Open())
			{
				Nullable<bool> isPrevSlowDown = null;

				while (index < gprmcRows.Count)
				{
					// A row counts as slowing down when its speed is at least the speed one step
					// ahead, clamped to the last row. With step 2, row 4 is compared with row 6.
					var slowDown = gprmcRows[index].Speed >= gprmcRows[Math.Min(index + rate, gprmcRows.Count - 1)].Speed;
					var ctx = slowDown ? ctxSlowDown : ctxSpeedUp;

					// On the first row and on every switch between slowing and speeding up, a new
					// figure opens in the matching geometry. It opens at the row one step back,
					// clamped to row 0, so consecutive pieces of the line connect.
					if (isPrevSlowDown != slowDown)
					{
						var prevGps = gprmcRows[Math.Max(index - rate, 0)].Position;
						var prevPoint = ConvertGlobalCoordinateToPoint(prevGps);
						var prevCoord = new Point(prevPoint.X - min.X, prevPoint.Y - min.Y);

						ctx.BeginFigure(prevCoord, false, false);
						ctx.LineTo(prevCoord, true, true);

						isPrevSlowDown = slowDown;
					}

					// Every row is added to the current figure; the step only decides which row is
					// compared for speed and where a new figure starts.
					var gprmc = gprmcRows[index++];
					var point = ConvertGlobalCoordinateToPoint(gprmc.Position);
					var coord = new Point(point.X - min.X, point.Y - min.Y);

					ctx.LineTo(coord, true, true);
				}

				// Both entries carry the unshifted projected bounding box, while the line points
				// themselves are shifted by its minimum.
				ret.Add((geometrySlowDown, true, new Rect(min, max)));
				ret.Add((geometrySpeedUp, false, new Rect(min, max)));
			}
		}

		geometrySlowDown.Freeze();
		geometrySpeedUp.Freeze();

		return ret.AsReadOnly();
	}

	/// <summary>
	/// Returns a null pair when there are two rows or fewer or when the collection has no LeftTop
	/// or RightBottom. Otherwise it places a circle of the given radius at the projected first and
	/// last positions.
	/// </summary>
	public (RenderableGeometry StartGeometry, RenderableGeometry FinishGeometry) ConvertTrajectoryEdgeToGeometry(GprmcCollection gprmcRows, Rect courseRect, double radius)
	{
		if (gprmcRows.Count <= 2 || !gprmcRows.LeftTop.HasValue || !gprmcRows.RightBottom.HasValue)
			return (null!, null!);

		// GPSポイント表示の円ジオメトリ
		var firstGeometry = new GeometryGroup();
		var lastGeometry = new GeometryGroup();
		firstGeometry.Children.Add(new EllipseGeometry(new Point(0, 0), radius, radius));
		lastGeometry.Children.Add(new EllipseGeometry(new Point(0, 0), radius, radius));
		firstGeometry.Freeze();
		lastGeometry.Freeze();

		var location1 = ConvertGlobalCoordinateToPoint(gprmcRows[0].Position);

		// Moves the placement rectangle's corner up and left by half the radius; the rectangle
		// itself is radius by radius.
		location1.Offset(-radius / 2, -radius / 2);

		var renderable1 = new RenderableGeometry(firstGeometry,
			courseRect,
			new Rect(location1,
				new Size(radius, radius)),
			Colors.Black);

		var location2 = ConvertGlobalCoordinateToPoint(gprmcRows[^1].Position);

		location2.Offset(-radius / 2, -radius / 2);

		var renderable2 = new RenderableGeometry(firstGeometry,
			courseRect,
			new Rect(location2,
				new Size(radius, radius)),
			Colors.Black);

		return (renderable1, renderable2);
	}

	/// <summary>
	/// Walks sampled rows with a small state machine. A speed of 1.0 or less enters the stopping
	/// state, and the first later sample above 1.0 adds a triangle at that sample's projected
	/// position, then leaves the state. For sampled speeds 3, 0.5, 0.8 and 2, one triangle is
	/// added, at the fourth sample. A stop that never resumes adds nothing.
	/// </summary>
	public RenderableGeometry ConvertTrajectoryStopToGeometry(GprmcCollection gprmcRows, Rect courseRect, int hz)
	{
		if (gprmcRows.Count <= 2 || !gprmcRows.LeftTop.HasValue || !gprmcRows.RightBottom.HasValue)
			return null!;

		var rate = gprmcRows.Rate > hz ? gprmcRows.Rate / hz : gprmcRows.Rate;

		var coordinateMin = new Point(double.MaxValue, double.MaxValue);
		var coordinateMax = new Point(double.MinValue, double.MinValue);

		var streamGeometry = new StreamGeometry();

		using(var contextStreamGeometry = streamGeometry.Open())
		{
			var stopping = false;

			for (var i = 0; i < gprmcRows.Count; i += rate)
			{
				var nts = gprmcRows[i].Speed <= 1.0f;

				if (nts) // nts = Not Trust Stopping
				{
					if (stopping) // nts + stopping
						continue;
					else if (!stopping) // nts + !stopping
					{
						stopping = true;
					}
				}
				else if (!nts)
				{
					if (!stopping) // !nts + !stopping
						continue;
					else if (stopping) // !nts + stopping
					{
						var location = ConvertGlobalCoordinateToPoint(gprmcRows[i].Position);

						var location1 = location;
						var location2 = location;
						var location3 = location;

						// Triangle corners relative to the position: apex 5 units up, base corners
						// 5 left and 5 right at 5 down.
						location1.Offset(0, -5);
						location2.Offset(-5, 5);
						location3.Offset(5, 5);

						contextStreamGeometry
							.BeginFigure(location1, true, true);
						contextStreamGeometry
							.PolyLineTo([location2, location3], true, true);

						// 範囲ボックスを記録
						if (coordinateMin.X > location2.X)
							coordinateMin.X = location2.X;
						if (coordinateMin.Y > location1.Y)
							coordinateMin.Y = location1.Y;
						if (coordinateMax.X < location3.X)
							coordinateMax.X = location3.X;
						if (coordinateMax.Y < location3.Y)
							coordinateMax.Y = location3.Y;

						stopping = false;
					}
				}
			}
		}

		streamGeometry.Freeze();

		return new RenderableGeometry(streamGeometry, courseRect, new Rect(coordinateMin, coordinateMax), Colors.Black);
	}

	/// <summary>
	/// Same stop detection as ConvertTrajectoryStopToGeometry, but each stop yields its own
	/// renderable. As an iterator, nothing runs, not even the early guard, until the result is
	/// enumerated.
	/// </summary>
	public IEnumerable<RenderableGeometry> ConvertTrajectoryStopToGeometries(GprmcCollection gprmcRows, Rect courseRect, int hz)
	{
		if (gprmcRows.Count <= 2 || !gprmcRows.LeftTop.HasValue || !gprmcRows.RightBottom.HasValue)
			yield break;

		var incrementIndex = gprmcRows.Rate > hz ? gprmcRows.Rate / hz : gprmcRows.Rate;

		var isStopping = false;

		for (var i = 0; i < gprmcRows.Count; i += incrementIndex)
		{
			var isTrustStopping = gprmcRows[i].Speed <= 1.0f;

			// ほぼ停止 + 停止中 = 何もしない
			if (isTrustStopping && isStopping)
				continue;

			// ほぼ停止 + !停止中 = 停止中に変更
			else if (isTrustStopping && !isStopping)
				isStopping = true;

			// !ほぼ停止 + !停止中 = 何もしない
			// !ほぼ停止 + 停止中 = 滞留判定ポイントを出力 + !停止中に変更
			else if (!isTrustStopping && isStopping)
			{
				var geometry = new StreamGeometry();

				using (var context = geometry.Open())
				{
					var location = ConvertGlobalCoordinateToPoint(gprmcRows[i].Position);

					var emptyPoint = new Point(0, 0);

					var location1 = emptyPoint;
					var location2 = emptyPoint;
					var location3 = emptyPoint;

					// The triangle is drawn in local coordinates inside a 10 by 10 box, with its
					// apex at (5,0) and its base from (0,10) to (10,10).
					location1.Offset(5, 0);
					location2.Offset(0, 10);
					location3.Offset(10, 10);

					context.BeginFigure(location1, true, true);
					context.PolyLineTo([location2, location3], true, true);

					isStopping = false;

					geometry.Freeze();
					// The placement rectangle is 10 by 10 and centred on the projected position: a
					// point at (100,200) gives a rectangle starting at (95,195).
					yield return new RenderableGeometry(geometry, courseRect,
						new Rect(location.X - location3.X / 2,
							location.Y - location3.Y / 2,
							location3.X,
							location3.Y),
						Colors.Black);
				}
			}
		}
	}

	/// <summary>
	/// Delegates to the projection's scale factor at the given position.
	/// </summary>
	public double GetScaleFactor(GlobalCoordinates globalCoordinates)
	{
		return Calculator.ScaleFactor(globalCoordinates);
	}
}
