/*
 * Lists line files found on disk as checkable items in two lists, control lines and sector lines,
 * and deletes the files whose items the user has unchecked. OnDialogOpened scans the user-defined
 * folders and the preset-dependent folders and fills ControlLines and SectorLines. Every item
 * starts checked, so leaving everything checked deletes nothing. OkCommand runs SaveClicked, which
 * asks for Yes/No confirmation through MessageBoxMessenger before deleting. CancelCommand closes
 * the dialog with Cancel, and closing the dialog disposes the view model.
 */
using System.Globalization;
using System.IO;
using System.Reactive.Disposables;
using Livet.Messaging;
using Prism.Dialogs;
using Prism.Mvvm;
using Reactive.Bindings;
namespace BrivoVio.Wpf.ViewModels
{
    public class LinesManagerDialogViewModel : BindableBase, IDialogAware, IDisposable
    {
        public ReactiveCommand OkCommand { get; } = new();

        public ReactiveCommand CancelCommand { get; } = new();

        public ReactivePropertySlim<IEnumerable<LinesManagerItem>> ControlLines { get; } = new(Array.Empty<LinesManagerItem>());
        public ReactivePropertySlim<IEnumerable<LinesManagerItem>> SectorLines { get; } = new(Array.Empty<LinesManagerItem>());

        public ReactivePropertySlim<LinesManagerItem> SelectedControlLineItem { get; } = new();

        public ReactivePropertySlim<LinesManagerItem> SelectedSectorLineItem { get; } = new();

        private CompositeDisposable Disposable { get; } = new();

        public LinesManagerDialogViewModel(BrivoVio.Library.Course.CourseCompatibleRepositoryOptions repositoryOptions)
        {
            _repositoryOptions = repositoryOptions;
            this.MessageBoxMessenger = new InteractionMessenger();

            this.CancelCommand.Subscribe(_ => this.RequestClose.Invoke(new DialogResult(ButtonResult.Cancel)));
            this.OkCommand.Subscribe(this.SaveClicked);
        }

        private void SaveClicked()
        {
            // Collects the unchecked items from both lists; these are the files to delete, and
            // their combined count feeds the confirmation text.
            var lines = this.ControlLines.Value.Where(x => !x.IsChecked.Value).Concat(this.SectorLines.Value.Where(x => !x.IsChecked.Value )).ToList();
            // With nothing unchecked, the dialog closes with OK without asking or touching any
            // file.
            if (!lines.Any())
            {
                this.RequestClose.Invoke(new DialogResult(ButtonResult.OK));
                return;
            }
            // The count is formatted with the invariant culture; for example, two unchecked
            // control lines and one unchecked sector line give a count of 3 in the warning.
            var confirmationMessage = new ConfirmationMessage(
                string.Format(CultureInfo.InvariantCulture, Properties.Resources.Attempting_to_delete__0__item_s___This_action_cannot_be_undone__Are_you_sure_, lines.Count),
                this.Title, System.Windows.MessageBoxImage.Warning, System.Windows.MessageBoxButton.YesNo, "ConfirmationMessage");
            this.MessageBoxMessenger.Raise(confirmationMessage);
            // Response is a nullable bool: a No answer aborts, and a null response also aborts
            // because the negated null falls back to true.
            if (!confirmationMessage.Response ?? true)
            {
                return;
            }
            try
            {
                // Files are deleted one by one in list order. If one deletion throws, the files
                // before it stay deleted, the rest are left in place, and the dialog stays open
                // showing the error.
                foreach (var line in lines)
                {
                    File.Delete(line.Path);
                }
                this.RequestClose.Invoke(new DialogResult(ButtonResult.OK));
            }
            catch (Exception ex)
            {
                // The exception message is appended in parentheses to the localized failure text.
                InformationMessage informationMessage = new InformationMessage(Properties.Resources.Failed_to_save_ + "(" + ex.Message + ")", this.Title, System.Windows.MessageBoxImage.Error, "ErrorMessage");
                this.MessageBoxMessenger.Raise(informationMessage);
            }
        }
        public string Title
        {
            get
            {
                return Properties.Resources.Saved_lines_Manager;
            }
        }

        public DialogCloseListener RequestClose { get; }

        public InteractionMessenger MessageBoxMessenger { get; set; }

        public bool CanCloseDialog()
        {
            return true;
        }

        public void OnDialogClosed()
        {
            this.Dispose();
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // User-defined control lines are the files directly in that folder, each with an empty
            // course name; a missing folder gives an empty list rather than an exception.
            IEnumerable<LinesManagerItem> controlLines = !Directory.Exists(_repositoryOptions.UserDefinedControlLineFolder()) ?
                Array.Empty<LinesManagerItem>() :
                Directory.GetFiles(_repositoryOptions.UserDefinedControlLineFolder())
                .Select(x => new LinesManagerItem(true, string.Empty, Path.GetFileNameWithoutExtension(x), x))
                .OrderBy(item => item.Name);
            IEnumerable<LinesManagerItem> sectorLines = !Directory.Exists(_repositoryOptions.UserDefinedSectorLineFolder()) ?
                Array.Empty<LinesManagerItem>():
                Directory.GetFiles(_repositoryOptions.UserDefinedSectorLineFolder())
                .Select(x => new LinesManagerItem(true, string.Empty, Path.GetFileNameWithoutExtension(x), x))
                .OrderBy(item => item.Name);
            // Preset files sit two directory levels below the root: each first-level folder, then
            // each course folder inside it. The folder holding the file becomes the course name,
            // and these control presets are ordered by name only.
            IEnumerable<LinesManagerItem> presetControlLines = !Directory.Exists(_repositoryOptions.PresetDependControlLineFolder()) ?
                Array.Empty<LinesManagerItem>() :
                Directory.GetDirectories(_repositoryOptions.PresetDependControlLineFolder())
                .SelectMany(country => Directory.GetDirectories(country)
                    .SelectMany(coursePath => Directory.GetFiles(coursePath))
                    .Select(x => new LinesManagerItem(true, Path.GetFileName(Path.GetDirectoryName(x) ?? ""), Path.GetFileNameWithoutExtension(x), x)))
                .OrderBy(item => item.Name);
            // Sector presets, unlike control presets, are ordered by course name and then by name.
            IEnumerable<LinesManagerItem> presetSectorLines = !Directory.Exists(_repositoryOptions.PresetDependSectorLineFolder()) ?
                Array.Empty<LinesManagerItem>() :
                Directory.GetDirectories(_repositoryOptions.PresetDependSectorLineFolder())
                .SelectMany(country => Directory.GetDirectories(country)
                    .SelectMany(coursePath => Directory.GetFiles(coursePath))
                    .Select(x => new LinesManagerItem(true, Path.GetFileName(Path.GetDirectoryName(x) ?? ""), Path.GetFileNameWithoutExtension(x), x)))
                .OrderBy(item => item.CourseName)
                .ThenBy(item => item.Name); ;

            // ToList runs the queries here, so the directories are read once when the dialog
            // opens; user-defined items come before preset items in each list.
            this.ControlLines.Value = controlLines.Concat(presetControlLines).ToList();
            this.SectorLines.Value = sectorLines.Concat(presetSectorLines).ToList();
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                if (disposing)
                {
                    Disposable.Dispose();
                }

                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        private readonly BrivoVio.Library.Course.CourseCompatibleRepositoryOptions _repositoryOptions;
        private bool disposedValue;
    }
}
