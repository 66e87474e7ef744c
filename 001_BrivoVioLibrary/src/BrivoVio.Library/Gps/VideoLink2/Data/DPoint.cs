using Geodesy;
using System;

namespace BrivoVio.Library.Gps.VideoLink2.Data
{
    /// <summary>
    /// 点情報
    /// </summary>
    internal class DPoint
    {
        /// <summary>
        /// X座標
        /// </summary>
        public Double X;

        /// <summary>
        /// Y座標
        /// </summary>
        public Double Y;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public DPoint()
        {
            this.X = 0.0;
            this.Y = 0.0;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="x">X座標</param>
        /// <param name="y">Y座標</param>
        public DPoint(Double x, Double y)
        {
            this.X = x;
            this.Y = y;
        }

        /// <summary>
        /// 同一かどうか
        /// </summary>
        /// <param name="ptr">比較する点情報</param>
        /// <returns>true:同一</returns>
        public bool isEquals(DPoint ptr)
        {
            // Compares with exact floating-point equality, with no tolerance. A null ptr throws
            // NullReferenceException.
            if (this.X == ptr.X
            && this.Y == ptr.Y) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 複製
        /// </summary>
        /// <returns></returns>
        public DPoint copy()
        {
            return new DPoint(this.X, this.Y);
        }

        /// <summary>
        /// X holds longitude and Y latitude, so they are swapped into GlobalCoordinates, which
        /// takes latitude first.
        /// </summary>
        public GlobalCoordinates ToGlobalCoordinates()
        {
            // 注: 経緯度を取り違えが原因で設定画面の表示も地図上に反映されない問題が起こった
            return new GlobalCoordinates(Y, X);
        }

        // GlobalCoordinatesからDPointへ変換する関数を追加
        public static DPoint FromGlobalCoordinates(GlobalCoordinates coordinates)
        {
            // Inverse of ToGlobalCoordinates: longitude goes to X and latitude to Y.
            return new DPoint(coordinates.Longitude.Degrees, coordinates.Latitude.Degrees);
        }

    }
}
