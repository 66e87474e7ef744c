/*
 * Shows a dialog for picking one of a course's saved custom line files and hands the deserialized
 * line back to the caller. OnDialogOpened reads the "courseName" and "LineCategory" parameters,
 * sets the title and lists the matching folder's file names as suggestions. LoadCommand runs Load,
 * which builds the path from the chosen name plus ".json", reads it through ReadLineFile, and
 * closes with OK carrying the object under "CourseControlLine" or "CourseSector". Any failure
 * shows an error through MessageBoxMessenger and leaves the dialog open. Closing the dialog
 * disposes the command subscriptions.
 */
using System.IO;
using System;
using System.Linq;
using System.Reactive.Disposables;
using Newtonsoft.Json;
using Prism.Dialogs;
using Livet.Messaging;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using BrivoVio.Library.Course;
using BrivoVio.Wpf.Helper;
using System.Collections.Generic;
using BrivoVio.Wpf.Model;
using BrivoVio.Wpf.Properties;

namespace BrivoVio.Wpf.ViewModels
{
    public class CommonCourseLoadDialogViewModel : BindableBase, IDialogAware, IDisposable
    {
        /// <summary>
        /// Both command subscriptions are added to Disposable, so OnDialogClosed releases them
        /// through Dispose.
        /// </summary>
        public CommonCourseLoadDialogViewModel(FilePathHelper filePathHelper)
        {
            _filePathHelper = filePathHelper;
            MessageBoxMessenger = new InteractionMessenger();

            LoadCommand.Subscribe(Load).AddTo(Disposable);

            CancelCommand.Subscribe(() =>
            {
                RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
            }).AddTo(Disposable);

        }

        private readonly FilePathHelper _filePathHelper;

        /// <summary>
        /// Set in OnDialogOpened; in both OnDialogOpened and Load, any value other than ControlLine
        /// is handled as a sector line.
        /// </summary>
        private LineCategory lineCategory;

        private bool disposedValue;

        /// <summary>
        /// ダイアログの表題
        /// </summary>
        private string _title = string.Empty;
        public string Title
        {
            get
            {
                return _title;
            }
            set
            {
                _title = value;
                RaisePropertyChanged(nameof(Title));
            }
        }

        public InteractionMessenger MessageBoxMessenger { get; set; }

        /// <summary>
        /// Bound selection; an empty value means nothing is chosen, and Load rejects it.
        /// </summary>
        public ReactivePropertySlim<string> SelectedName { get; } = new ReactivePropertySlim<string>(string.Empty);
        /// <summary>
        /// File names without extension, for example "Lap1" for "Lap1.json".
        /// </summary>
        public ReactivePropertySlim<IReadOnlyList<string>> SuggestNames { get; } = new ReactivePropertySlim<IReadOnlyList<string>>(Array.Empty<string>());

        public ReactiveCommand LoadCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        private CompositeDisposable Disposable { get; } = new CompositeDisposable();

        public DialogCloseListener RequestClose { get; }
        /// <summary>
        /// Always true, so the dialog can close at any time.
        /// </summary>
        public bool CanCloseDialog()
        {
            return true;
        }
        /// <summary>
        /// Disposing here ends the command subscriptions, so the view model cannot handle commands
        /// after the dialog closes.
        /// </summary>
        public void OnDialogClosed()
        {
            Dispose();
        }

        /// <summary>
        /// Filled by OnDialogOpened; Load builds its file paths from it, so Load depends on the
        /// dialog having been opened first.
        /// </summary>
        private string courseName = string.Empty;
        public void OnDialogOpened(IDialogParameters parameters)
        {
            courseName = parameters.GetValue<string>("courseName");
            lineCategory = parameters.GetValue<LineCategory>("LineCategory");

            string folderPath;
            if (lineCategory == LineCategory.ControlLine)
            {
                Title = Resources.LoadControlLine;
                folderPath = _filePathHelper.GetCustomControlLineFolderPath(courseName);
            }
            else
            {
                Title = Resources.LoadSectorLine;
                folderPath = _filePathHelper.GetCustomSectorLineFolderPath(courseName);
            }

            // A missing folder gives an empty suggestion list rather than an exception from
            // EnumerateFiles.
            if (Directory.Exists(folderPath))
            {
                // Every file in the folder is listed whatever its extension, so "A.json" and
                // "A.txt" both appear as "A".
                SuggestNames.Value = Directory.EnumerateFiles(folderPath).Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
            }
            else
            {
                SuggestNames.Value = Array.Empty<string>();
            }
        }

        public void Load()
        {
            // Null or empty shows an error and returns without closing, so the user can pick
            // again.
            if (string.IsNullOrEmpty(SelectedName.Value))
            {
                var m = new InformationMessage(
                    Resources.Please_select_a_item_,
                    Title,
                    System.Windows.MessageBoxImage.Error,
                    "ErrorMessage");
                MessageBoxMessenger.Raise(m);
                return;
            }

            if (lineCategory == LineCategory.ControlLine)
            {
                CourseControlLine? courseLine;

                // ファイル読込
                string path = _filePathHelper.GetCustomControlLineFilePath(courseName, SelectedName.Value + ".json");
                // The name gets ".json" appended; for example, "Lap1" reads "Lap1.json" from the
                // course's control line folder.
                courseLine = ReadLineFile<CourseControlLine>(path);
                // Null means ReadLineFile has already shown the error, so the dialog stays open.
                if (courseLine == null)
                {
                    return;
                }

                var parameters = new DialogParameters();
                // The caller reads the loaded line from the OK result under this key.
                parameters.Add("CourseControlLine", courseLine);

                RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = parameters });
            }
            else
            {
                CourseSector? courseSector;

                // ファイル読込
                string path = _filePathHelper.GetCustomSectorLineFilePath(courseName, SelectedName.Value + ".json");
                // Same flow as the control line branch, using the sector folder and the result key
                // "CourseSector".
                courseSector = ReadLineFile<CourseSector>(path);
                if (courseSector == null)
                {
                    return;
                }

                var parameters = new DialogParameters();
                parameters.Add("CourseSector", courseSector);

                RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = parameters });
            }
        }

        /// <summary>
        /// 線ファイルを読込む。読めなければメッセージを出して null を返す
        /// </summary>
        private T? ReadLineFile<T>(string path) where T : class
        {
            // IOException and JsonException are swallowed, so they reach the same null check as
            // JSON that deserializes to null, such as a file containing only "null". Other
            // exception types propagate to the caller.
            T? line = null;
            try
            {
                string jsonStr = File.ReadAllText(path);
                line = JsonConvert.DeserializeObject<T>(jsonStr);
            }
            catch (Exception ex) when (ex is IOException || ex is JsonException)
            {
            }
            // A single error message covers a missing file, an unreadable file, bad JSON and a
            // null result.
            if (line == null)
            {
                MessageBoxMessenger.Raise(new InformationMessage(Resources.Failed_to_Load__Please_select_correct_file_, Title, System.Windows.MessageBoxImage.Error, "ErrorMessage"));
            }
            return line;
        }

        #region IDisposable Support
        /// <summary>
        /// disposedValue makes sure Disposable is disposed at most once, even if Dispose is called
        /// again.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    Disposable.Dispose();
                }

                disposedValue = true;
            }
        }

        // このコードは、破棄可能なパターンを正しく実装できるように追加されました。
        public void Dispose()
        {
            // このコードを変更しないでください。クリーンアップ コードを上の Dispose(bool disposing) に記述します。
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }
}
