/*
 * Turns per-frame GPS log rows into lap ranges, lap segment summaries and G-sensor marker
 * positions for a video overlay. Callers load string[] rows through GpsDataList, then the startLAP
 * and endLAP setters record a lap's first and end row indexes in startGPSData and endGPSData,
 * which the trimming helper copies between. The createGSensorPoint pair turn speed and heading
 * changes between consecutive rows into longitudinal and lateral G, clamp them and place them
 * around GSensorCenter and GSensorDispPos. One pair works on string[] rows and the other on
 * GprmcRow objects, and each stores its list in a field that its private helpers read.
 * AnalyzeLapList and GetcircumferencePoint are static and use no instance state.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using Geodesy;
using BrivoVio;
using SkiaSharp;

namespace BrivoVio.Library.Gps.VideoLink2.Common
{
    /// <summary>
    /// このクラスは、GPSログからコース情報を作成し描画するクラスです。
    /// </summary>
    class GPSGraphDrawData
    {
        #region 定数
		#region 定数＿コースの描画サイズ
		 public const int COURSE_WIDTH		 = 150;
		 public const int COURSE_HEIGHT	 = 150;
		 #endregion

        

//画面内の部品の最大数
 public const int MAXPARTS			= 1000;

// 部品の種類ID。マウス座標から部品の種類を判別するために使われます。
 private int partsID;
 /// <summary>
 /// Part IDs: the number-set groups are spaced 10 apart (0, 10, 20, 30), and the single parts are
 /// numbered upward from 40. PARTS_ID_SINGLE_BASE and PARTS_ID_PERIOD_LAP1 share the value 40.
 /// </summary>
 public const int PARTS_ID_NUMBERSET_SPEED	= 0;
 public const int PARTS_ID_NUMBERSET_LAP1	= 10;
 public const int PARTS_ID_NUMBERSET_LAP2	= 20;
 public const int PARTS_ID_NUMBERSET_DISTANCE	= 30;
 public const int PARTS_ID_SINGLE_BASE	= 40;
 public const int PARTS_ID_PERIOD_LAP1		= 40;
 public const int PARTS_ID_PERIOD_LAP2		= 41;
 public const int PARTS_ID_COLON_LAP1		= 42;
 public const int PARTS_ID_COLON_LAP2		= 43;
 public const int PARTS_ID_PLUS_LAP1		= 44;
 public const int PARTS_ID_PLUS_LAP2		= 45;
 public const int PARTS_ID_MINUS_LAP1		= 46;
 public const int PARTS_ID_MINUS_LAP2		= 47;
 public const int PARTS_ID_COURSE_POINT1	= 48;
 public const int PARTS_ID_COURSE_POINT2	= 49;
 public const int PARTS_ID_GSENSOR_POINT	= 50;
 public const int PARTS_ID_DISTANCE_LABEL	= 51;
 public const int PARTS_ID_GRAPH		= 52;

 // GPSログを補完する最大秒数
 public const int CONS_GPSLOGGERDATA_SUPPLEMENT_MAX_SEC = 7200;

 /// <summary>
 /// Margin in pixels; the start/end and stop marker sizes and the decoration mode strings below are
 /// declared here for trajectory drawing.
 /// </summary>
 public const int CONS_COURCEVIEW_MARGIN_PIXEL = 15;
 private const int CONS_GPSTRAJECTORY_STARTEND_POINT_SIZE = 6;
 private const int CONS_GPSTRAJECTORY_STOP_POINT_SIZE = 6;
 public const string CONS_GPSTRAJECTORY_GPSPOINT_DECOEMODE_START = "start";
 public const string CONS_GPSTRAJECTORY_GPSPOINT_DECOEMODE_END = "end";
 public const string CONS_GPSTRAJECTORY_GPSPOINT_DECOEMODE_STOP = "stop";
 public const string CONS_GPSTRAJECTORY_GPSPOINT_DECOEMODE_LOWSPEED = "lowspeed";
 private const double CONS_GPSTRAJECTORY_LOWSPEED_TMP = 1.07991;

	// 部品の大きさ
  private byte[][] partsArr = new byte[MAXPARTS][];
  /// <summary>
  /// Holds one size array per part slot and has the same MAXPARTS length as partsArr, so a part ID
  /// can index both arrays.
  /// </summary>
  private int[][] partsSizeArr = new int[MAXPARTS][];
 
 // Gセンサーの長さ
 public int distanceFontSize;
 public int pointFontSize = 14;
 /// <summary>
 /// Length in pixels of the G-sensor arm. A clamped G value of ±4 is scaled to ±GSensorLength
 /// around GSensorCenter.
 /// </summary>
 public int GSensorLength;
 public System.Collections.ArrayList coursesList = null;	// 使用しているコース情報

// コース表示を表示するかどうか
 public bool isDispCourse = true;
 // ラップタイム表示を表示するかどうか
 public bool isDispLapTime = true;
 // 距離表示を表示するかどうか
 public bool isDispDistance = true;
 // タイトル表示を表示するかどうか
 public bool isDispTitle = true;
 // スピードメーターを表示するかどうか
 public bool isDispSpeedMeter = true;
 // Gセンサーを表示するかどうか
 public bool isDispGSensor = true;
 // グラフを表示するかどうか
 public bool	isDispGraph = true;

// 画面全体のピクセルサイズ
 public Point frameImageSize = Point.Empty;

 // Gセンサーの表示位置(中心点)
 public Point GSensorDispPos = Point.Empty;
 // Gセンサーの中心座標
 public Point GSensorCenter = Point.Empty;

 // コース画像の表示サイズ
 public int rectCourseDiagramImageSetting = 0;
 // modified by 20110719　ポイント送りトレースを改良
 // コース画像の表示サイズ
 public RectangleF rectCourseDiagramImage = RectangleF.Empty;
 // 距離数値の表示位置
 public Point distanceNumberPos = Point.Empty;
 // 距離パネルの表示位置
 public Point distancePanelPos = Point.Empty;

 // グラフの表示位置
 public Point graphPos = Point.Empty;

 // グラフ枠の最大距離
 public float maxLapDistance;
	// グラフ枠の最高速度
 public float maxSpeed;
 // グラフ描画用データ
 public float[] lapDistanceList1 = new float[0];
 // グラフ描画用データ
 public float[] lapDistanceList2 = new float[0];

	// グラフ枠の表示位置
 public RectangleF rectGraphImage = RectangleF.Empty;
	// コース画像の表示位置
 public Point coursesDispPos = Point.Empty;
 // modified by 20110719　ポイント送りトレースを改良
 // G センサーの指示位置
 public Point GSensorDispPosOfs = Point.Empty;
 // modified by 20110719　ポイント送りトレースを改良
 // G センサーの最大値を判定 true; 4G, false; 2G
 public bool isMax4G = true;
	// GPSデータの記録レート。１秒ごと５の場合は記録レートは"5"
 public int gpsRate = 5;

 // 現在指しているラップ数
 public int totalLapCount;

//　タイム計算のベースとなるはフレーム数(ファイル先頭からの数)
 public int baseTimeFrameNo;

// スタートラインをまたいだ時点でのフレーム
 public int startLapFrameNo;

 // ラップタイムのリスト
 public System.Collections.ArrayList lapDataList1 = new System.Collections.ArrayList();
 public System.Collections.ArrayList lapDataList2 = new System.Collections.ArrayList();

 //今まで一番速かったラップ
 public int bestLapCount;

 // "-1" != こちらが本当のスタート
 private int compareGPSData = -1;
 /// <summary>
 /// startLapCount through lastLapEndFrameNo are public lap bookkeeping values. Nothing in this
 /// class reads them.
 /// </summary>
 public int startLapCount;
 public int startLapCount2;
 public int endLapCount;
 public int existsFormationLAP;	// フォーメーションラップの有無
 public int lastLapEndFrameNo;
 // 2012/01/23　時刻の基準時間を改良
 //  ビデオの基準時間
 public DateTime startTime = default(DateTime);

 // 2012/10/24:コース表示のためのポインタを制御
	// スタートラインを跨いだ時点でのポインタ位置
 public int offsetSectorPointer = 0;
 /// <summary>
 /// When this is non-zero, the endLAP setter adds endLapTimeSec * gpsRate rows past the matched lap
 /// row.
 /// </summary>
 public int endLapTimeSec = 0;

 /// <summary>
 /// The three lists below are shared state. gpsDataList holds string[] rows in which index 7 is the
 /// speed in knots, index 8 is the heading in degrees and index 15 is the lap number as text.
 /// </summary>
 private System.Collections.ArrayList gSensorDelayList = new System.Collections.ArrayList();
 private System.Collections.ArrayList gpsDataList = null;

 // modified by 20110719　ポイント送りトレースを改良
 // GPS新ログファイル GpsData2
 private System.Collections.ArrayList gpsDataList2 = null;

 // GPS View のスケール倍率
 public float magnification = 1;

 // GSensor を算出した時に利用した gpsData のスタートポインタ
 private int startGPSData;
 // GSensor を算出した時に利用した gpsData の終了ポインタ
 private int endGPSData;

 // 利用する gpsData の開始位置を返します。
 public int startGPSDataPosition { get { return startGPSData; } }

 // キャッシュ用の GpsData クラスリスト
 private System.Collections.Generic.IList<GprmcRow> gpsDataClassList = null;

 // 数値の書式に使うカルチャ
 private static CultureInfo Culture { get; } = CultureInfo.InvariantCulture;

#endregion

#region プロパティ
		
		 /// <summary>
		 ///  フレーム毎のGPSデータのリストをセットします
		 /// </summary>
		 public System.Collections.ArrayList GpsDataList { set { gpsDataList = value; } }

		 /// <summary>
		 ///  フレーム毎のGPSデータのリストをセットします
		 /// </summary>
		 public System.Collections.ArrayList GpsDataList2 { set { gpsDataList2 = value; } }

		 /// <summary>
		 /// LAPの開始位置を設定します。
		 /// </summary>
		 public int startLAP
		 {
			 // Finds the first row whose lap field equals value and stores its index in
			 // startGPSData. The match is textual, so a field of "03" does not match 3. If no row
			 // matches, or the list is not loaded, startGPSData keeps its previous value.
			 set
			 {
				 if (gpsDataList != null)
				 {
					 for (int i = 0; i < gpsDataList.Count; i++)
					 {
						 // modified by 20110719　ポイント送りトレースを改良
						 if (((string[])gpsDataList[i])[15].Equals(value.ToString(Culture), StringComparison.InvariantCulture))
						 {
							 startGPSData = i;
							 break;
						 }
					 }
				 }
			 }
		 }

		 /// <summary>
		 /// 所定のLAPの終了位置を設定します。（Lap1のみ使用）
		 /// </summary>
		 public int endLAP
		 {
			 // Searches forward from startGPSData, so startLAP must be set first.
			 set
			 {
				 if (gpsDataList != null)
				 {
					 bool	noEnd	= true;
					 // Starts from startGPSData so that the end position is never before the start
					 // when endLapTimeSec applies.
					 endGPSData = startGPSData;
					 for (int i = startGPSData; i < gpsDataList.Count; i++)
					 {
						 string[] r = (string[])gpsDataList[i];
						 // modified by 20110719　ポイント送りトレースを改良
						 if (endLapTimeSec == 0) {

							 if (r[15].Equals(value.ToString(Culture), StringComparison.InvariantCulture))
							 {
								 endGPSData = i;
								 noEnd = false;
								 break;
							 }
						 }
						 // modified by 20110719　ポイント送りトレースを改良
						 //フォーメーションラップあり
						 else
						 {
							 if (r[15].Equals(value.ToString(Culture), StringComparison.InvariantCulture))
							 {
								 endGPSData = i;
								 noEnd = false;
								 break;
							 }
						 }
					 }
					 // modified by 20110719　ポイント送りトレースを改良
					 // modified by 20130312　グラフバー・ヒストログラム改良
					 if (endLapTimeSec != 0)
					 {
						 // Extends the end by a number of seconds converted to rows. For example,
						 // 3 s at a gpsRate of 5 is 15 rows past the match, clamped to the list's
						 // Count.
						 endGPSData = endGPSData + ((endLapTimeSec) * gpsRate);
						 if (endGPSData > gpsDataList.Count)
						 {
							 endGPSData = gpsDataList.Count;
						 }
						 noEnd = false;
					 }

					 // If no row carries that lap number and no extra time is set, the range runs
					 // to the end of the list.
					 if (noEnd)
					 {
						 endGPSData = gpsDataList.Count;
					 }
				 }
			 }
		 }
		 
		 /// <summary>
		 /// 比較するLAPの開始位置を設定します。
		 /// </summary>
		 public int compareLAP
		 {
			 // Works the same way as startLAP, but writes compareGPSData. That field stays at -1
			 // until a matching row is found.
			 set
			 {
				 if (gpsDataList != null)
				 {
					 for (int i = 0; i < gpsDataList.Count; i++)
					 {
						 // modified by 20110719　ポイント送りトレースを改良
						 if (((string[])gpsDataList[i])[15].Equals(value.ToString(Culture), StringComparison.InvariantCulture))
						 {
							 compareGPSData = i;
							 break;
						 }
					 }
				 }
			 }
		 }

		#endregion

		#region GPSデータ補完関連
		 /// <summary>
		 /// ７２００秒以内のGPSログを補完します
		 /// </summary>
		 /// <param name="causeData">causeData：オリジナルのGPSログデータ</param>
		 /// <returns>補完したデータセット</returns>
		 private System.Collections.ArrayList supplementGPSData(System.Collections.ArrayList causeData)
		 {
			 // Pads the log to one entry per 1/gpsRate-second tick by repeating each row, using
			 // the time gap to the next row taken from field 1.
			 System.Collections.ArrayList rArrayList = new System.Collections.ArrayList();
			 for (int i = 0; i < causeData.Count - 1; i++)
			 {
				 string[]   buf2     = (string[])causeData[i];
				 decimal dfb    = decimal.Parse(((string[])causeData[i + 1])[1], Culture) - decimal.Parse(buf2[1], Culture);
				 // At a gpsRate of 5, a gap of exactly 0.2 s adds the row once. The comparison is
				 // done in decimal so that the 0.2 test is exact.
				 if (decimal.One / (decimal)gpsRate == dfb)
				 {
					 rArrayList.Add(buf2);
				 }
				 else if (dfb < CONS_GPSLOGGERDATA_SUPPLEMENT_MAX_SEC)
				 {
					 // This is the number of ticks in the gap. For example, a 1.0 s gap at rate 5
					 // gives 5, so the row is added five times. A negative gap gives a negative
					 // count and the row is not added.
					 decimal i2 = dfb / (decimal.One / ( decimal)gpsRate );

					 for (int ii = 0; ii < i2; ii++)
					 {
						 rArrayList.Add(buf2);
					 }
				 }
				 else
				 {
					 // Gaps of 7200 s or more are not padded, and the row is kept once. The loop
					 // stops before the last row, which is never appended.
					 rArrayList.Add(buf2);
				 }
			 }
			 return rArrayList;

		 }

		 /// <summary>
		 /// スタートラインから指定されたLAPへの経路のみをトリミングし返す
		 /// </summary>
		 /// <param name="gpsDataList">gpsDataList：GPSのログ</param>
		 /// <returns>トリミングされたGPSログ</returns>
		 private System.Collections.ArrayList getTrimingGPSData(System.Collections.ArrayList gpsDataList)
		 {
			 System.Collections.ArrayList rArrayList = new System.Collections.ArrayList();
			 // The bounds are inclusive on both ends, so endGPSData must be a valid index into
			 // gpsDataList.
			 for (int i = this.startGPSData; i <= this.endGPSData; i++)
			 {
				 rArrayList.Add(gpsDataList[i]);
			 }
			 return rArrayList;
		 }

		 // modified by 20110719　ポイント送りトレースを改良
		 public Point createGSensorPoint2(System.Collections.Generic.IList<GprmcRow> GpsDataList, int gpsPtr, int partsSizeW, int partsSizeH, int pID) {
			 // Caches the list in gpsDataClassList for the getGSensorPoint2 helpers. It replaces
			 // any list set by an earlier call.
			 gpsDataClassList = GpsDataList;

			 if (gpsDataClassList.Count != 0) {
				 Point p2 = getGSensorPoint2(gpsPtr, partsSizeW / 2, partsSizeH / 2);
				 // The cast to short wraps the coordinates into the 16-bit range.
				 int x = (short)(p2.X);
				 int y = (short)(p2.Y);

				 // Smoothing needs both neighbours, so it is skipped for the first and last index.
				 if (gpsPtr > 0 && gpsDataClassList.Count - 1 > gpsPtr) {
					 Point tmpPoint1 = getGSensorPoint2(gpsPtr - 1, partsSizeW / 2, partsSizeH / 2);
					 Point tmpPoint2 = getGSensorPoint2(gpsPtr, partsSizeW / 2, partsSizeH / 2);
					 Point tmpPoint3 = getGSensorPoint2(gpsPtr + 1, partsSizeW / 2, partsSizeH / 2);

					 // バグ - GPSの座標が０基点とした中にあった場合スキップする処理を追加
					 int iOrgX = partsSizeW / 2;
					 int iOrgY = partsSizeH / 2;
					 if (tmpPoint2.X <= iOrgX + 1 || tmpPoint2.X >= iOrgX - 1) {
						 if (tmpPoint2.Y <= iOrgY + 1 || tmpPoint2.Y <= iOrgY - 1) {
							 // The neighbour tests require both adjacent points to lie more than
							 // one pixel from the half-size origin on each axis. The current point
							 // is then replaced by their midpoint; for example, (10,20) and
							 // (14,24) give (12,22).
							 if (tmpPoint1.X < iOrgX - 1 || tmpPoint1.X > iOrgX + 1) {
								 if (tmpPoint1.Y < iOrgY - 1 || tmpPoint1.Y > iOrgY + 1) {
									 if (tmpPoint3.X < iOrgX - 1 || tmpPoint3.X > iOrgX + 1) {
										 if (tmpPoint3.Y < iOrgY - 1 || tmpPoint3.Y > iOrgY + 1) {
											 // 計測の開始・終了時に 0値が入っているので、直近１点で平均を取る
											 x = (tmpPoint1.X + tmpPoint3.X) / 2;
											 y = (tmpPoint1.Y + tmpPoint3.Y) / 2;

										 }
									 }
								 }
							 }
						 }
					 }
				 }

				 return new Point(x, y);
			 }
			 else {
				 return new Point(0, 0);
			 }
		 }

		 private Point getGSensorPoint2(int gpsPtr, int offsetW, int offsetH) {
			 // Requires gpsPtr > 1 because the averaging path reads gpsPtr - 2. Any index outside
			 // the range returns (0,0) instead of throwing.
			 if (gpsDataClassList != null && gpsPtr > 1 && gpsPtr < gpsDataClassList.Count) {
				 // G値の計算
				 Point p = getGSensorPoint2(gpsPtr, gpsDataClassList[gpsPtr], gpsDataClassList[gpsPtr - 1]);
				 // When gpsRate equals 10 (the value of PARTS_ID_NUMBERSET_LAP1), the single-step
				 // result is replaced by the average of this step and the previous step.
				 if (gpsRate == PARTS_ID_NUMBERSET_LAP1) {
					 p = getGPSAve2(gpsPtr, true);
				 }

				 // G値反映後の座標を求める（中心点をオフセットに入れる）
				 int x = p.X;
				 int y = p.Y;
				 // Shifts the computed G point by GSensorDispPos, and the coordinates pass through
				 // short.
				 short x2 = (short)(GSensorDispPos.X + x);
				 int y2 = (short)(GSensorDispPos.Y + y);
				 return new Point((int)x2, y2);
			 }
			 else {
				 return new Point(0, 0);
			 }
		 }

		 /// <summary>
		 /// Works like the string-row overload, but reads Speed and Angle.Degrees from GprmcRow
		 /// instead of parsing text fields.
		 /// </summary>
		 private Point getGSensorPoint2(int frameNo, GprmcRow gpsData, GprmcRow prevGpsData) {
			 double		speed         = (double)gpsData.Speed;		// 現在点の速度
			 double		speedBefore   = (double)prevGpsData.Speed;	// 一つ前の点の速度
			 // modified by 20110719　ポイント送りトレースを改良
			 double	gv             =  ( ( ( speed- speedBefore) * 1.852 * 1000d / 3600 ) * gpsRate) / 9.80665;

			 // modified by 20110719　ポイント送りトレースを改良
			 if (isMax4G == false) {
				 gv *= 2;
			 }

			 // 最大値を超えた分は最大値に
			 double	maxGV=4;
			 if (gv > maxGV) 
			 {
				 gv = maxGV;
			 }
			 else if (gv < -maxGV) 
			 {
				 gv = -maxGV;
			 }
			 int py1 = (int)(( gv/maxGV) * GSensorLength + GSensorCenter.Y);

			 double		angle		   = gpsData.Angle.Degrees;		// 現在点の方位
			 double		angleBefore 	= prevGpsData.Angle.Degrees;	// 一つ前の点の方位
			 double		cornerV		= angle - angleBefore;
			 // Handles heading wrap-around by rotating both headings 180° before subtracting. For
			 // example, going from 350 to 10 gives -340, which becomes 170→190, a turn of 20.
			 if (cornerV > 180 || cornerV < -180)
			 {
				 angle += 180;
				 if (angle > 360)
				 {
					 angle -= 360;
				 }
				 angleBefore += 180;
				 if (angleBefore > 360)
				 {
					 angleBefore -= 360;
				 }
				 cornerV = angle - angleBefore;
			 }
			 cornerV *= -1;

			 // This is the current speed in m/s. The zero check below avoids dividing by a zero
			 // speed.
			 double distanceV= ( ( speed * 1.852 * 1000 ) / 3600 );
			 double		rRound=0;
			 if (distanceV != 0)
			 {
				 // Divides speed by angular rate (cornerV in radians times gpsRate) to get a turn
				 // radius. A zero cornerV makes rRound infinite, so rGV comes out as 0.
				 rRound =  distanceV / ( ( ( 2 * Math.PI ) * cornerV / 360 ) * gpsRate );
			 }
			 double		rGV = 0;
			 double		rMaxGV = 4;
			 if (rGV < 0)
			 {
				 rMaxGV = -rMaxGV;
			 }
			 // ラン＝ｍ・v^2/r
			 // ラン＞ｍ・ｖ^2/ｒ
			 if (rRound != 0)
			 {
				 // Lateral acceleration v²/r in units of g. Its sign follows the direction of the
				 // turn.
				 rGV =  ( ( distanceV * distanceV ) / rRound ) / 9.80665;
			 }

			 // modified by 20110719　ポイント送りトレースを改良
			 if (isMax4G == false) {
				 rGV *= 2;
			 }

			 // 最大値を超えた分は最大値に
			 if (rGV > rMaxGV) 
			 {
				 rGV = rMaxGV;
			 }
			 else if (rGV < -rMaxGV) 
			 {
				 rGV = -rMaxGV;
			 }
			 int px = (int)(( rGV / rMaxGV ) * GSensorLength + GSensorCenter.X) ;

			 double		angle2=0;
			 // When px is zero, the integer py1 is used directly, which avoids dividing by zero in
			 // the atan argument.
			 if (px == 0)
			 {
				 angle2 = Math.Cos( Math.Atan( (py1 / 1 ) ) );
			 }
			 else
			 {
				 angle2 = Math.Cos( Math.Atan( ((double)py1 / px ) ) );
			 }

			 // Scales both axes by the same cosine factor. Because that factor is at most 1, this
			 // pulls the point toward GSensorCenter.
			 px = (int)(( rGV / rMaxGV ) * GSensorLength * angle2 + GSensorCenter.X) ;
			 py1 = (int)(( gv/maxGV) * GSensorLength * angle2 + GSensorCenter.Y);

			 if (px > 250) {
				 px++;
			 }
			 return new Point(px, py1);
		 }

		 /// <summary>
		 /// Averages the points for the steps (gpsPtr-1→gpsPtr) and (gpsPtr-2→gpsPtr-1) to damp
		 /// jitter. This needs gpsPtr ≥ 2.
		 /// </summary>
		 private Point getGPSAve2(int gpsPtr, bool isFitst) {
			 // 開始位置で値がブレるので 平均化する
			 if (isFitst && gpsDataClassList != null) {
				 Point nP1 = getGSensorPoint2(0, gpsDataClassList[gpsPtr], gpsDataClassList[gpsPtr - 1]);
				 Point nP2 = getGSensorPoint2(0, gpsDataClassList[gpsPtr - 1], gpsDataClassList[gpsPtr - 2]);

				 int px = (nP1.X + nP2.X) / 2;
				 int py = (nP1.Y + nP2.Y) / 2;

				 return new Point(px, py);
			 }
			 else {
				 return new Point(0, 0);
			 }
		 }

		 /// <summary>
		 /// GSensorの座標を生成します。
		 /// </summary>
		 /// <param name="GpsDataList">各フレームのLogデータクラスリスト</param>
		 /// <param name="gpsPtr">LogデータクラスリストのInデクス</param>
		 /// <param name="partsSizeW">幅</param>
		 /// <param name="partsSizeH">高さ</param>
		 /// <returns></returns>
		 public Point createGSensorPoint(System.Collections.ArrayList GpsDataList, int gpsPtr, int partsSizeW, int partsSizeH, int pID)
		 {
			 // Overwrites gpsDataList, the same field that the startLAP, endLAP and compareLAP
			 // setters search.
			 gpsDataList	= GpsDataList;

			 if (gpsDataList.Count != 0)
			 {
				 Point p2=getGSensorPoint(gpsPtr, partsSizeW/2, partsSizeH/2);
				 short x =  (short)(p2.X);
				 short y =  (short)(p2.Y);

				 // As in createGSensorPoint2, neighbour smoothing applies only to interior
				 // indexes.
				 if(gpsPtr > 0 && gpsDataList.Count-1 > gpsPtr) {
					 Point tmpPoint1=getGSensorPoint(gpsPtr-1, partsSizeW/2, partsSizeH/2);
					 Point tmpPoint2=getGSensorPoint(gpsPtr, partsSizeW/2, partsSizeH/2);
					 Point tmpPoint3=getGSensorPoint(gpsPtr+1, partsSizeW/2, partsSizeH/2);

					 // バグ - GPSの座標が０基点とした中にあった場合スキップする処理を追加
					 int iOrgX = partsSizeW/2;
					 int iOrgY = partsSizeH/2;
					 if (tmpPoint2.X <= iOrgX+1 || tmpPoint2.X >= iOrgX-1)
					 {
						 if (tmpPoint2.Y <= iOrgY+1 || tmpPoint2.Y <= iOrgY-1)
						 {
							 if (tmpPoint1.X < iOrgX-1 || tmpPoint1.X > iOrgX+1)
							 {
								 if (tmpPoint1.Y < iOrgY-1 || tmpPoint1.Y > iOrgY+1)
								 {
									 if (tmpPoint3.X < iOrgX-1 || tmpPoint3.X > iOrgX+1)
									 {
										 if (tmpPoint3.Y < iOrgY-1 || tmpPoint3.Y > iOrgY+1)
										 {
											 // 計測の開始・終了時に 0値が入っているので、直近１点で平均を取る
											 x=(short)((tmpPoint1.X+tmpPoint3.X)/2);
											 y=(short)((tmpPoint1.Y+tmpPoint3.Y)/2);
                  
										 }
									 }
								 }
							 }
						 }
					 }
				 }

				 return new Point(x, y);
			 }
			 else
			 {
				 return new Point(0,0);  
			 }
		 }
		 
		 private Point getGSensorPoint(int gpsPtr, int offsetW, int offsetH)
		 {
			 // Requires gpsPtr > 1 so that getGPSAve can read gpsPtr - 2. Other indexes return
			 // (0,0).
			 if (gpsPtr > 1 && gpsPtr < gpsDataList.Count)
			 {
				 // G値の計算
				 Point p=getGSensorPoint(gpsPtr, (string[])gpsDataList[gpsPtr], (string[])gpsDataList[gpsPtr - 1]);
				 // When the rate equals 10, the point becomes the two-step average.
				 if (gpsRate == PARTS_ID_NUMBERSET_LAP1)	// modified by 20110719　ポイント送りトレースを改良
				 {
					 p = getGPSAve(gpsPtr, true);
				 }
				 
				 // G値反映後の座標を求める（中心点をオフセットに入れる）
				 int x=p.X; int y=p.Y;
				 short x2 = (short)(GSensorDispPos.X + x) ;
				 int y2 = (short)(GSensorDispPos.Y + y) ;
				 return new Point((int)x2, y2);
			 }
			 else 
			 {
				 return new Point(0,0);
			 }
		 }

		 private Point getGPSAve(int gpsPtr, bool isFitst)
		 {
			 // 開始位置で値がブレるので 平均化する
			 if (isFitst)
			 {
				 // The frameNo argument 0 is passed on but not read by the computation.
				 Point	nP1=getGSensorPoint(0, (string[])gpsDataList[gpsPtr], (string[])gpsDataList[gpsPtr - 1]);
				 Point	nP2=getGSensorPoint(0, (string[])gpsDataList[gpsPtr - 1], (string[])gpsDataList[gpsPtr - 2]);

				 int	px=(nP1.X+nP2.X)/2;
				 int	py=(nP1.Y+nP2.Y)/2;

				 return new Point(px, py);
			 }
			 else 
			 {
				 return new Point(0,0);
			 }
		 }

		 /// <summary>
		 /// G値算出のロジック
		 /// </summary>
		 /// <param name="frameNo"></param>
		 /// <returns>加速度を加味した現在点の座標</returns>
		 private Point getGSensorPoint(int frameNo, string[] gpsData, string[] prevGpsData)
		 {
			 // Fields 7 and 8 are parsed with the invariant culture, so the log must use '.' as
			 // its decimal separator.
			 double		speed=double.Parse(gpsData[7], Culture);			 // 現在点の速度
			 double		speedBefore= double.Parse(prevGpsData[7], Culture);	// 一つ前の点の速度
			 // modified by 20110719　ポイント送りトレースを改良
			 double	gv=   (((speed-speedBefore) * 1.852 * 1000 / 3600 )  *  gpsRate) / 9.80665;

			 // modified by 20110719　ポイント送りトレースを改良
			 if (isMax4G == false) {
				 gv *= 2;
			 }

			 // 最大値を超えた分は最大値に
			 double	maxGV=4;
			 if (gv > maxGV) 
			 {
				 gv = maxGV;
			 }
			 else if (gv < -maxGV) 
			 {
				 gv = -maxGV;
			 }
			 // The clamped longitudinal G is placed on the vertical axis: for example, ±4 G maps
			 // to GSensorCenter.Y ± GSensorLength.
			 int py1 = (int)(( gv/maxGV) * GSensorLength + GSensorCenter.Y);

			 double		angle=double.Parse(gpsData[8], Culture);		// 現在点の方位
			 double		angleBefore= double.Parse(prevGpsData[8], Culture);	// 一つ前の点の方位
			 double		cornerV=angle-angleBefore;
			 // The 180° rotation brings a turn that crosses north back into the range -180..180.
			 if (cornerV > 180 || cornerV < -180)
			 {
				 angle += 180;
				 if (angle > 360)
				 {
					 angle -= 360;
				 }
				 angleBefore += 180;
				 if (angleBefore > 360)
				 {
					 angleBefore -= 360;
				 }
				 cornerV = angle - angleBefore;
			 }
			 cornerV *= -1;

			 double distanceV= ( ( speed * 1.852 * 1000 ) / 3600 );
			 double		rRound=0;
			 if (distanceV != 0)
			 {
				 // The radius is speed divided by the turn rate in rad/s.
				 rRound =  distanceV / ( ( ( 2 * Math.PI ) * cornerV / 360 ) * gpsRate );
			 }
			 double		rGV=0;
			 double		rMaxGV=4;
			 if (rGV < 0)
			 {
				 rMaxGV = -rMaxGV;
			 }
			 // ラン＝ｍ・v^2/r
			 // ラン＞ｍ・ｖ^2/ｒ
			 if (rRound != 0)
			 {
				 rGV =  ( ( distanceV * distanceV ) / rRound ) / 9.80665;
			 }

			 // modified by 20110719　ポイント送りトレースを改良
			 if (isMax4G == false) {
				 rGV *= 2;
			 }

			 // 最大値を超えた分は最大値に
			 if (rGV > rMaxGV) 
			 {
				 rGV = rMaxGV;
			 }
			 else if (rGV < -rMaxGV) 
			 {
				 rGV = -rMaxGV;
			 }
			 // The clamped lateral G is placed on the horizontal axis around GSensorCenter.X.
			 int px = (int)(( rGV / rMaxGV ) * GSensorLength + GSensorCenter.X) ;

			 double		angle2=0;
			 if (px == 0)
			 {
				 angle2 = Math.Cos( Math.Atan( (py1 / 1 ) ) );
			 }
			 else
			 {
				 angle2 = Math.Cos( Math.Atan( ((double)py1 / px ) ) );
			 }

			 px = (int)(( rGV / rMaxGV ) * GSensorLength * angle2 + GSensorCenter.X) ;
			 py1 = (int)(( gv/maxGV) * GSensorLength * angle2 + GSensorCenter.Y);

			 if (px > 250) {
				 px++;
			 }
			 return new Point(px, py1);
		 }

		 #endregion

		 #region コース情報の解析
		 /// <summary>
		 /// GPS情報からコース情報クラスのリストを作成
		 /// </summary>
		 /// <returns></returns>
		 public static System.Collections.ArrayList AnalyzeLapList(System.Collections.ArrayList gpsTargetList, System.Collections.ArrayList lapDataList)
		 {
			 // Each result entry is a double[4] for one run of consecutive rows with the same lap
			 // number: {lap, row count, first row index, sum of speed×1.852}.
			 System.Collections.ArrayList resultList = new System.Collections.ArrayList();

			 if (gpsTargetList == null || gpsTargetList.Count == 0) return resultList;
			 if (lapDataList == null || lapDataList.Count == 0) return resultList;


			 int partCounter = 0;

			 // -2 is a sentinel that no lap number matches, so the first row opens a record
			 // without storing the still-null bufArray.
			 int bufLapCount = -2;
			 double partDistance = 0;

			 if (resultList.Count == 0)
			 {
				 double[] bufArray = null;
				 for (int i = 0; i < gpsTargetList.Count; i++)
				 {
					 string[] bufString = (string[])gpsTargetList[i];
					 int lapCount = short.Parse(bufString[15], Culture);
					 double par_mileage = (double.Parse(bufString[7], Culture) * 1.852);

					 // A change of lap number closes the current record and opens a new one. For
					 // example, the laps 0,0,1,1,1 give {0,2,0,…} and {1,3,2,…}.
					 if (bufLapCount != lapCount)
					 {
						 if ((bufLapCount != -2) || (i - 1 == gpsTargetList.Count))
						 {
							 bufArray[1] = partCounter;
							 bufArray[3] = partDistance;
							 resultList.Add(bufArray);
						 }
						 bufArray = new double[4];
						 bufArray[0] = lapCount;
						 bufArray[2] = i;
						 bufLapCount = lapCount;
						 partCounter = 1;
						 partDistance = par_mileage;
					 }
					 else
					 {
						 partCounter++;
						 partDistance += par_mileage;
						 // Only laps that have a row in lapDataList can end their run early.
						 if (lapCount >= 0 && lapCount < lapDataList.Count)
						 {
							 string[] targetLap = (string[])lapDataList[lapCount];
							 double bestPartLengthInLap;
							 try
							 {
								 // If field 10 of the lap row does not parse, the rest of this
								 // row's processing is skipped. Its count and distance have
								 // already been added.
								 bestPartLengthInLap = int.Parse(targetLap[10], Culture);
							 }
							 catch (Exception) { continue; }

							 // Once the run is longer than field 10 minus field 9 of the lap row,
							 // the inner loop moves i to the first row with a different lap
							 // number. The rest of this lap's rows are then not counted.
							 if (partCounter > bestPartLengthInLap - int.Parse(targetLap[9], Culture))
							 {
								 for (; i < gpsTargetList.Count; i++)
								 {
									 if (short.Parse(((string[])gpsTargetList[i])[15], Culture) != lapCount) break;

								 }
							 }
						 }
					 }
				 }
				 // Closes the last open record, since the loop only stores a record when the lap
				 // number changes.
				 bufArray[1] = partCounter;
				 bufArray[3] = partDistance;
				 resultList.Add(bufArray);
			 }
			 return resultList;
		 }
		 #endregion

		 #region 円周上の点を計算
		 /// <summary>
		 /// 角度から円の外周上の座標を算出します
		 /// </summary>
		 /// <param name="FrontPoint">マーカーの中心座標</param>
		 /// <param name="Angle">マーカーの角度</param>
		 /// <returns>中心座標から円周上にプロットする座標</returns>
		 public static Point GetcircumferencePoint(Point FrontPoint, float Angle,int mode)
		 {

			 Point rPoint;
			 rPoint = new Point(0,0);

			 float Angle2=0;
			 // Mode 1 offsets the angle by 50° and mode 2 by 130°. Any other mode leaves Angle2 at
			 // 0, and the input angle is ignored.
			 switch (mode)
			 {
				 case 1:
					 Angle2 = Angle + 50;
					 break;

				 case 2:
					 Angle2 = Angle + 130;
					 break;

			 }

			 // A single subtraction is enough because Angle + 130 stays below 720 for angles under
			 // 590.
			 if (Angle2 > 360)
			 {
				 // modified by 20110719　ポイント送りトレースを改良
				 Angle2 = Angle2 - 360;
			 }

			 double CicLen_x, CicLen_y, r ,s =0;
				
			 // The point lies 12 pixels from FrontPoint. For example, Angle 0 in mode 1 gives 50°,
			 // an offset of (7,9) after truncation, with Y growing downward on screen.
			 r = 12;

			 s = ((double)Angle2 * Math.PI / 180.0);
				
			 CicLen_x = r * Math.Cos(s);
			 CicLen_y = r * Math.Sin(s);
		
			 rPoint.X = FrontPoint.X + (int)(CicLen_x);
			 rPoint.Y = FrontPoint.Y + (int)(CicLen_y);

			 return rPoint;
		 }

		 #endregion
	}
}
