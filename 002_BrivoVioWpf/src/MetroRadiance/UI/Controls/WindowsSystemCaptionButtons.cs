namespace MetroRadiance.UI.Controls;

#region 概要 Overview
/// <summary>
/// The type of caption button.
/// </summary>
public enum CaptionButtonMode
{
	/// <summary>
	/// An ordinary button.
	/// </summary>
	Normal,

	/// <summary>
	/// A toggle button.
	/// </summary>
	Toggle
}

/// <summary>
/// Specify what will be occurred when the button got clicked.
/// </summary>
public enum WindowAction
{
	/// <summary>
	/// Nothing.
	/// </summary>
	None,

	/// <summary>
	/// Active the window.
	/// </summary>
	Active,

	/// <summary>
	/// Close the window.
	/// </summary>
	Close,

	/// <summary>
	/// Normalize the window.
	/// </summary>
	Normalize,

	/// <summary>
	/// Maximize the window.
	/// </summary>
	Maximize,

	/// <summary>
	/// Minimize the window.
	/// </summary>
	Minimize,

	/// <summary>
	/// Display system menu.
	/// </summary>
	OpenSystemMenu
}
#endregion
