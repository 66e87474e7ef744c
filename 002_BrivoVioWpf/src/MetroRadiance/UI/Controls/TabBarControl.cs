using System.Windows;

namespace MetroRadiance.UI.Controls;

#region 概要 Overview
/// <summary>
/// A tab item on <see cref="TabBarControl"/>
/// </summary>
/// <remarks>
/// このインターフェースを実装した任意の型が、<see cref="TabBarControl"/>の有効な<see cref="FrameworkElement.DataContext"/>となります。<br />
/// <br />
/// This interface defines the type of valid <see cref="FrameworkElement.DataContext"/> for <see cref="TabBarControl"/>.
/// </remarks>
public interface ITabItem
{
	/// <summary>
	/// Tab name.
	/// </summary>
	string Name { get; }

	/// <summary>
	/// Badge content. null if there is no badge at all.
	/// </summary>
	int? Badge { get; }

	/// <summary>
	/// Tell if the instance is currently selected.
	/// This value can be both of input and output.
	/// </summary>
	bool IsSelected { get; set; }
}
#endregion
