/*
 * Declares IScalable, which exposes a reactive MapScale of type double, and RequestAction, whose
 * first value, None, is its default.
 */
using System.Reactive.Linq;
using BrivoVio.Wpf.Model;
using DotNetKit.Windows.Documents;
using Livet.Messaging;
using BrivoVio.Wpf.Helper;
using Prism.Ioc;
using MessageBox = System.Windows.MessageBox;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;

namespace BrivoVio.Wpf.ViewModels;

internal interface IScalable
{
    ReactivePropertySlim<double> MapScale { get; }
}

/// <summary>
/// ViewCommandを送るアクション
/// </summary>
public enum RequestAction
{
    None,
    ShowCourseEditDialog,
}
