/*
 * Declares members only, with no behavior.
 */
namespace DotNetKit.Windows.Controls;

/// <summary>
/// 印刷可能なデータグリッド
/// </summary>
public interface IPrintableDataGrid
{
    double ItemMeasure(int index);

    double ActualMeasure { get; }
}

/// <summary>
/// 印刷可能なデータグリッドを持つコンテナ
/// </summary>
public interface IPrintableDataGridContainer
{
    IPrintableDataGrid DataGrid { get; }
}
