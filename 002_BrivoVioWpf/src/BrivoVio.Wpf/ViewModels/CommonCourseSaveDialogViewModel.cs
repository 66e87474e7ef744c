/*
 * Shows a dialog that saves a control line or sector line object, passed in by the caller, as a
 * named JSON file in the course's custom folder. OnDialogOpened reads "courseName", "LineCategory"
 * and the matching line object, sets the title and lists existing file names as suggestions.
 * SaveCommand runs Save. Save rejects a blank name, asks before overwriting, checks the name's
 * characters and creates the folder. It then stamps the name on the object and writes it as JSON.
 * An IOException or ArgumentException shows an error and keeps the dialog open; success closes it
 * with OK and no parameters.
 */
using System.IO;
using System;
using System.ComponentModel.DataAnnotations;
using System.Globalization;
using System.Linq;
using System.Reactive.Disposables;
using Newtonsoft.Json;
using Prism.Dialogs;
using Livet.Messaging;
using Prism.Mvvm;
using Reactive.Bindings;
using Reactive.Bindings.Extensions;
using BrivoVio.Library.Course;
using BrivoVio.Library.Extension;
using BrivoVio.Wpf.Helper;
using BrivoVio.Wpf.Properties;
using System.Collections.Generic;
using BrivoVio.Wpf.Model;

namespace BrivoVio.Wpf.ViewModels
{
    public class CommonCourseSaveDialogViewModel : BindableBase, IDialogAware, IDisposable
    {
        /// <summary>
        /// Both command subscriptions go into Disposable, so OnDialogClosed releases them through
        /// Dispose.
        /// </summary>
        public CommonCourseSaveDialogViewModel(FilePathHelper filePathHelper)
        {
            _filePathHelper = filePathHelper;
            MessageBoxMessenger = new InteractionMessenger();

            SaveCommand.Subscribe(Save).AddTo(Disposable);

            CancelCommand.Subscribe(() =>
            {
                RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
            }).AddTo(Disposable);

        }

        private readonly FilePathHelper _filePathHelper;

        /// <summary>
        /// Any value other than ControlLine is handled as a sector line, both when opening and when
        /// choosing the path in Save.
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
        /// Save checks for an empty name itself before it writes anything.
        /// </summary>
        [MinLength(1)]
        public ReactiveProperty<string> SaveName { get; } = new ReactiveProperty<string>(string.Empty);
        /// <summary>
        /// Existing file names without extension, which lets the user pick one to overwrite.
        /// </summary>
        public ReactivePropertySlim<IReadOnlyList<string>> SuggestNames { get; } = new ReactivePropertySlim<IReadOnlyList<string>>(Array.Empty<string>());

        public ReactiveCommand SaveCommand { get; } = new ReactiveCommand();
        public ReactiveCommand CancelCommand { get; } = new ReactiveCommand();

        private CompositeDisposable Disposable { get; } = new CompositeDisposable();

        public DialogCloseListener RequestClose { get; }
        public bool CanCloseDialog()
        {
            return true;
        }
        public void OnDialogClosed()
        {
            Dispose();
        }

        /// <summary>
        /// Read only when the category is ControlLine; Save changes its Name and IsPreset before
        /// writing.
        /// </summary>
        private CourseControlLine courseControlLine;

        /// <summary>
        /// Read only for a non-ControlLine category, and changed by Save in the same way as
        /// courseControlLine.
        /// </summary>
        private CourseSector courseSector;

        /// <summary>
        /// Set by OnDialogOpened and used by Save to build the target path, so the dialog must be
        /// opened before saving.
        /// </summary>
        private string courseName = string.Empty;
        public void OnDialogOpened(IDialogParameters parameters)
        {
            courseName = parameters.GetValue<string>("courseName");
            lineCategory = parameters.GetValue<LineCategory>("LineCategory");

            string folderPath;
            if (lineCategory == LineCategory.ControlLine)
            {
                Title = Resources.SaveControlLine;
                folderPath = _filePathHelper.GetCustomControlLineFolderPath(courseName);
                // Only the object matching the category is read; the other field keeps its
                // previous value.
                courseControlLine = parameters.GetValue<CourseControlLine>("CourseControlLine");
            }
            else
            {
                Title = Resources.SaveSectorLine;
                folderPath = _filePathHelper.GetCustomSectorLineFolderPath(courseName);
                courseSector = parameters.GetValue<CourseSector>("CourseSector");
            }

            if (Directory.Exists(folderPath))
            {
                // Every file in the folder is listed whatever its extension.
                SuggestNames.Value = Directory.EnumerateFiles(folderPath).Select(x => Path.GetFileNameWithoutExtension(x)).ToList();
            }
            else
            {
                SuggestNames.Value = Array.Empty<string>();
            }
        }

        private void Save()
        {
            // Null or empty stops here; a whitespace-only name passes this check and is left to
            // ValidateFileName.
            if (string.IsNullOrEmpty(SaveName.Value))
            {
                var m = new InformationMessage(
                    string.Format(CultureInfo.InvariantCulture, Resources.Cannot_be_blank_),
                    Title,
                    System.Windows.MessageBoxImage.Error,
                    "ErrorMessage");
                MessageBoxMessenger.Raise(m);
                return;
            }

            string filePath;
            // For example, the name "Lap1" becomes "Lap1.json" in the control line folder of the
            // course.
            if (lineCategory == LineCategory.ControlLine)
            {
                filePath = _filePathHelper.GetCustomControlLineFilePath(courseName, SaveName.Value + ".json");
            }
            else
            {
                filePath = _filePathHelper.GetCustomSectorLineFilePath(courseName, SaveName.Value + ".json");
            }

            // When the file exists, the user must confirm. Response is read right after Raise;
            // anything other than true, including null when no answer was given, returns without
            // writing and keeps the dialog open.
            if (File.Exists(filePath))
            {
                var m = new ConfirmationMessage(
                    string.Format(CultureInfo.InvariantCulture, Resources._0__exists_already__Overwrite_, SaveName.Value),
                    Title,
                    System.Windows.MessageBoxImage.Warning,
                    System.Windows.MessageBoxButton.YesNo,
                    "ConfirmationMessage");

                MessageBoxMessenger.Raise(m);

                bool? result = m.Response;
                if (result != true)
                {
                    return;
                }
            }
            // Validation and folder creation sit inside the try, so their IOException or
            // ArgumentException gives the same save-failed message as a failed write.
            try
            {
                // A name rejected by ValidateFileName is thrown as an IOException, so it appears
                // as a save failure with the illegal-character text in parentheses.
                if (!SaveName.Value.ValidateFileName())
                {
                    throw new IOException(Resources.The_characters___________________________________are_not_legal_in_a_name_);
                }
                // File.WriteAllText does not create folders, so a missing course folder is created
                // first.
                if (!Directory.Exists(Path.GetDirectoryName(filePath)))
                {
                    string dir = Path.GetDirectoryName(filePath);
                    if (string.IsNullOrWhiteSpace(dir))
                    {
                        throw new InvalidOperationException();
                    }
                    Directory.CreateDirectory(dir);
                }

                // With Ignore, Json.NET skips a property that would loop back into an object
                // already being serialized, instead of throwing a self-referencing loop exception.
                var jsonSerializerSettings = new JsonSerializerSettings()
                {
                    ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                };
                // The save name is written into the object before serializing, and IsPreset is set
                // to false. The file therefore records its own name and is marked as user-made.
                if (lineCategory == LineCategory.ControlLine && courseControlLine is not null)
                {
                    courseControlLine.Name = SaveName.Value;
                    courseControlLine.IsPreset = false;

                    // jsonファイルへ書出し
                    File.WriteAllText(
                        filePath,
                        JsonConvert.SerializeObject(courseControlLine, jsonSerializerSettings));
                }
                else if (courseSector is not null)
                {
                    // Same as the control line branch: the sector gets the save name and IsPreset
                    // false before it is serialized to the file.
                    courseSector.Name = SaveName.Value;
                    courseSector.IsPreset = false;

                    // jsonファイルへ書出し
                    File.WriteAllText(
                        filePath,
                        JsonConvert.SerializeObject(courseSector, jsonSerializerSettings));
                }
            }
            catch (Exception ee) when (ee is IOException or ArgumentException)
            {
                // The resource text is followed by the exception message in parentheses, and the
                // dialog stays open for another try.
                var m = new InformationMessage(
                    Resources.Failed_to_save_ + "(" + ee.Message + ")",
                    Title,
                    System.Windows.MessageBoxImage.Error,
                    "ErrorMessage");
                MessageBoxMessenger.Raise(m);
                return;
            }

            // No parameters are returned; the result of a successful save is the file on disk.
            RequestClose.Invoke(new DialogResult(ButtonResult.OK));
        }



        #region IDisposable Support
        /// <summary>
        /// disposedValue makes sure Disposable is disposed at most once.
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
