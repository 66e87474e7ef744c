/*
 * Holds one line file for the manager lists: its course folder name, display name and full path,
 * plus a checked flag that ClickCommand toggles. The dialog deletes the file when the flag is
 * false on OK.
 */
using Prism.Mvvm;
using Reactive.Bindings;

namespace BrivoVio.Wpf.ViewModels
{
    public class LinesManagerItem : BindableBase
    {
        public ReactivePropertySlim<bool> IsChecked { get; } = new ReactivePropertySlim<bool>(false);

        public string CourseName { get; set; } = string.Empty;

        public string Name { get; set; } = string.Empty;

        public string Path { get; set; } = string.Empty;

        public LinesManagerItem(bool isChecked, string courseName, string name, string path)
        {
            this.IsChecked.Value = isChecked;
            this.CourseName = courseName;
            this.Name = name;
            this.Path = path;
            ClickCommand = new ReactiveCommand();

            // Each click flips the flag, so two clicks restore the original state.
            ClickCommand.Subscribe(_ =>
            {
                this.IsChecked.Value = !this.IsChecked.Value;
            });
        }

        public ReactiveCommand ClickCommand { get; }
    }
}
