/*
 * Holds the current course selection for binding: a selected package, a chosen control line, a
 * chosen sector, and two read-only lists of user-defined control lines and sectors. Each setter
 * ignores an assignment that == reports as equal to the current value; otherwise it stores the
 * value and raises PropertyChanged. DisplayCourseName is derived from the package and the control
 * line, so both of those setters also notify it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace BrivoVio.Library.Course
{
    /// <summary>
    ///     MSCamのような使い方を再現するためのクラスです.
    /// </summary>
    public class CourseComposite : INotifyPropertyChanged
    {
        /// <summary>
        /// Both lists start as empty arrays, so readers get an empty list before anything is
        /// assigned.
        /// </summary>
        private IReadOnlyList<CourseControlLine> _nearUserDefinedControlLines = Array.Empty<CourseControlLine>();
        private IReadOnlyList<CourseSector> _nearUserDefinedSectorLines = Array.Empty<CourseSector>();

        public event PropertyChangedEventHandler? PropertyChanged;

        private void RaisePropertyChanged([CallerMemberName] string? propertyName = null) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

        private CoursePackage? _selectedCoursePreset;

        public CoursePackage? SelectedCoursePreset
        {
            get => _selectedCoursePreset;
            set
            {
                if (value == _selectedCoursePreset)
                    return;
                _selectedCoursePreset = value;
                // DisplayCourseName is notified as well, because its value depends on this field.
                RaisePropertyChanged(nameof(SelectedCoursePreset));
                RaisePropertyChanged(nameof(DisplayCourseName));
            }
        }

        private CourseSector? _courseSector;

        public CourseSector? CourseSector
        {
            get => _courseSector;
            set
            {
                if (value == _courseSector)
                    return;
                _courseSector = value;
                RaisePropertyChanged(nameof(CourseSector));
            }
        }

        private CourseControlLine? _courseLine;

        public CourseControlLine? CourseLine
        {
            get => _courseLine;
            set
            {
                if (value == _courseLine)
                    return;
                _courseLine = value;
                RaisePropertyChanged(nameof(CourseLine));
                RaisePropertyChanged(nameof(DisplayCourseName));
            }
        }

        public string DisplayCourseName
        {
            get
            {
                // With neither set, the name is empty, and with only a control line it is that
                // line's Name. Whenever a package is selected, its DisplayCourseName wins, even if
                // a control line is also set.
                if (_selectedCoursePreset == null && _courseLine == null) return string.Empty;
                if (_selectedCoursePreset == null && _courseLine != null) return _courseLine!.Name;
                return _selectedCoursePreset?.DisplayCourseName ?? string.Empty;
            }
        }
        
        public IReadOnlyList<CourseControlLine> NearUserDefinedControlLines
        {
            get => _nearUserDefinedControlLines;
            set
            {
                // The operands are typed as interfaces, so == is a reference comparison: a new
                // list with the same items still notifies.
                if(value == _nearUserDefinedControlLines) return;
                _nearUserDefinedControlLines = value;
                RaisePropertyChanged(nameof(NearUserDefinedControlLines));
            }
        }
        
        public IReadOnlyList<CourseSector> NearUserDefinedSectorLines
        {
            get => _nearUserDefinedSectorLines;
            set
            {
                if(value == _nearUserDefinedSectorLines) return;
                _nearUserDefinedSectorLines = value;
                RaisePropertyChanged(nameof(NearUserDefinedSectorLines));
            }
        }
    }
}
