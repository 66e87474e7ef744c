using System.Windows;

namespace BrivoVio.Wpf.Helper;

/// <summary>
/// フォントサイズ指定
/// </summary>
public enum CustomFontSize
{
    /// <summary>
    /// デフォルト
    /// </summary>
    Default,

    /// <summary>
    /// 小サイズ
    /// </summary>
    Small,

    /// <summary>
    /// ミディアムサイズ
    /// </summary>
    Medium,

    /// <summary>
    /// 大サイズ
    /// </summary>
    Large,
}
