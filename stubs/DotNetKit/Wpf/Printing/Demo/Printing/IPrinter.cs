/*
 * Declares members only; nothing here prints.
 */
using System.Collections;
using System.Printing;
using System.Windows;

namespace DotNetKit.Wpf.Printing.Demo.Printing;

/// <summary>
/// プリンター
/// </summary>
public interface IPrinter
{
    string Name { get; }

    void Print(IEnumerable pages, Size pageSize, PageOrientation orientation, OutputColor color);
}
