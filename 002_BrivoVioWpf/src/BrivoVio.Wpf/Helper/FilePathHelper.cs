/*
 * Composes folder and file path strings used by the application without touching the disk.
 * Install-relative folders hang off the application base directory: plugins, predefined data,
 * external libraries and media assets. Custom course data lives under a BrivoVio folder in the
 * user's roaming application data. Public getters combine these private roots with a
 * caller-supplied name.
 */
using System;
using System.IO;

namespace BrivoVio.Wpf.Helper;

public class FilePathHelper
{
	public string Frei0rPluginProgramPath
	{
		get
		{
			// If BaseDirectory were null, the empty fallback would make every install-relative
			// path relative to the current directory.
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Frei0r\");
		}
	}

	public string AppStoragePath
	{
		get
		{
			// Resolves to the user's roaming application data folder plus BrivoVio, the root for
			// user-created data.
			return Path.Combine(AppDataPath, @"BrivoVio");
		}
	}

	/// <summary>
	/// プログラム内に保存された定義済みデータを保存するディレクトリのパスを取得します。
	/// </summary>
	public string PreDefinedPath
	{
		get
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Defines\");
		}
	}

	private string AppDataPath
	{
		get
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		}
	}

	public string ExternalLibraryPath
	{
		get
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", "ex-lib\\");
		}
	}

	public string CourseFolderPath
	{
		get
		{
			// Built-in course files sit under the predefined data folder, in
			// Courses\compat-course.
			return Path.Combine(PreDefinedPath, @"Courses\compat-course\");
		}
	}

	public string CustomCourseFolderPath
	{
		get
		{
			// The trailing backslash marks a folder, so Combine calls further down append inside
			// it.
			return Path.Combine(AppStoragePath, @"Courses\Custom\");
		}
	}

	private string CustomControlLineFolderPath
	{
		get
		{
			return Path.Combine(CustomCourseFolderPath, @"Control\");
		}
	}

	private string CustomSectorLineFolderPath
	{
		get
		{
			return Path.Combine(CustomCourseFolderPath, @"Sector\");
		}
	}

	private string SpeedMeterFolderPath
	{
		get
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Media\SpeedMeter\");
		}
	}

	private string AccelerometerFolderPath
	{
		get
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Media\Accelerometer\");
		}
	}

	private string LapFolderPath
	{
		get
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Media\Lap\");
		}
	}

	private string CornerSpeedFolderPath
	{
		get
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Media\CornerSpeed\");
		}
	}

	private string TripFolderPath
	{
		get
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Media\Trip\");
		}
	}

	private string SectorFolderPath
	{
		get
		{
			return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Media\Sector\");
		}
	}


	public string GetPlaceHolderPath(string fileName)
	{
		// The file name is concatenated before Combine, so it always lands inside
		// Media\Placeholder, even if it starts with a separator.
		return Path.Combine(AppDomain.CurrentDomain.BaseDirectory ?? "", @"Media\Placeholder\" + fileName);
	}

	public Uri GetPlaceHolderUri(string fileName)
	{
		// RelativeOrAbsolute keeps a relative Uri when the base directory fallback produced a
		// relative path, instead of throwing.
		return new Uri(GetPlaceHolderPath(fileName), UriKind.RelativeOrAbsolute);
	}

	public Uri ToAbsoluteUri(string path)
	{
		// The Absolute kind makes this throw for a relative path instead of returning a relative
		// Uri.
		return new Uri(path, UriKind.Absolute);
	}

	public string GetSpeedMeterFolderPath(string meterName)
	{
		// Path.Combine returns the second argument unchanged when it is rooted, so an absolute
		// meterName replaces the media folder entirely; the same holds for the other name-based
		// getters.
		return Path.Combine(SpeedMeterFolderPath, meterName);
	}

	public string GetAccelerometerFolderPath(string meterName)
	{
		return Path.Combine(AccelerometerFolderPath, meterName);
	}

	public string GetLapIndicatorFolderPath(string lapIndicatorName)
	{
		return Path.Combine(LapFolderPath, lapIndicatorName);
	}

	public string GetCornerSpeedFolderPath(string hudName)
	{
		return Path.Combine(CornerSpeedFolderPath, hudName);
	}

	public string GetTripFolderPath(string hudName)
	{
		return Path.Combine(TripFolderPath, hudName);
	}

	public string GetSectorFolderPath(string hudName)
	{
		return Path.Combine(SectorFolderPath, hudName);
	}

	public string GetExternalLibraryFilePath(string fileName)
	{
		return Path.Combine(ExternalLibraryPath, fileName);
	}

	public string GetFfmpegSharedDllFolderPath()
	{
		// Resolves to the ex-lib\shared\ folder under the base directory.
		return GetExternalLibraryFilePath(@"shared\");
	}

	[Obsolete("リーダ/エクスポータへの移動が必要")]
	public string GetCustomControlLineFolderPath(string courseName)
	{
		// The result is the roaming BrivoVio folder plus Courses\Custom\Control\ and then the
		// course name.
		return Path.Combine(CustomControlLineFolderPath, courseName);
	}

	[Obsolete("リーダ/エクスポータへの移動が必要")]
	public string GetCustomControlLineFilePath(string courseName, string fileName)
	{
		return Path.Combine(GetCustomControlLineFolderPath(courseName), fileName);
	}

	[Obsolete("リーダ/エクスポータへの移動が必要")]
	public string GetCustomSectorLineFolderPath(string courseName)
	{
		// Same layout as the control-line folder, with Sector in place of Control.
		return Path.Combine(CustomSectorLineFolderPath, courseName);
	}

	[Obsolete("リーダ/エクスポータへの移動が必要")]
	public string GetCustomSectorLineFilePath(string courseName, string fileName)
	{
		return Path.Combine(GetCustomSectorLineFolderPath(courseName), fileName);
	}
}
