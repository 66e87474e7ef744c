/*
 * Static text helpers for times and numbers. GetExactTime pads a time written as seconds,
 * minutes:seconds or hours:minutes:seconds, with an optional fraction, into HH:mm:ss.fff. ToInt
 * and ToFloat parse with the current culture and turn any exception into 0.
 */
using Geodesy;
using BrivoVio.Library.Course;
using BrivoVio.Library.Gps.VideoLink2.Data;
using System;

namespace BrivoVio.Library.Gps.VideoLink2.Common;

public static class GPSCommon
{
    #region CodeReview対応

    public static string GetExactTime(string time)
    {
        // Without a dot the whole string is read as seconds, so "5" gives "00:00:05.000". A colon
        // without a dot makes int.Parse throw.
        string[] spTime = time.Split('.');               //　時分秒とミリ秒を切り離し

        if (spTime.Length <= 1)                         // 整数時間のみの場合
        {
            return "00:00:" + int.Parse(spTime[0]).ToString("00") + ".000";
        }

        string[] sTime = spTime[0].Split(':');           // 時分秒で格納される文字列

        if (sTime.Length <= 1)
        {
            // The fraction is read as an integer and zero-padded, so "12.5" gives "00:00:12.005"
            // while "12.250" gives "00:00:12.250".
            return "00:00:" + int.Parse(sTime[0]).ToString("00") +
                  "." + int.Parse(spTime[1]).ToString("000");
        }

        string ret = "";

        // Four or more colon-separated parts match no case and return an empty string.
        switch (sTime.Length)
        {
            case 2:
                ret = ("00:" + int.Parse(sTime[0]).ToString("00") + ":" + int.Parse(sTime[1]).ToString("00") +
                                "." + int.Parse(spTime[1]).ToString("000"));
                break;

            case 3:
                ret = (int.Parse(sTime[0]).ToString("00") + ":" + int.Parse(sTime[1]).ToString("00") + ":" + int.Parse(sTime[2]).ToString("00") +
                                        "." + int.Parse(spTime[1]).ToString("000"));
                break;
        }
        return ret;
    }

    /// <summary>
    /// 文字列を数値(int)に変換して返す
    /// <para>変換できない場合はゼロを返す</para>
    /// </summary>
    /// <param name="val">対象文字列</param>
    /// <returns>数値</returns>
    public static int ToInt(string val)
    {
        // Null, malformed or overflowing text all return 0, which cannot be told apart from a real
        // 0.
        int ret = 0;
        try
        {
            ret = int.Parse(val);
        }
        catch (Exception)
        {
        }

        return ret;
    }

    /// <summary>
    /// 文字列を数値(float)に変換して返す
    /// <para>変換できない場合はゼロを返す</para>
    /// </summary>
    /// <param name="val">対象文字列</param>
    /// <returns>数値</returns>
    public static float ToFloat(string val)
    {
        float ret = 0;
        try
        {
            // The decimal separator follows the current thread culture.
            ret = float.Parse(val);
        }
        catch (Exception)
        {
        }

        return ret;
    }

    #endregion //CodeReview対応
}
