/*
 * Describes a named group of programs with its load scope, unit list and sort position. Every
 * property setter goes through Set, which stores the value and raises PropertyChanged with the
 * property's name. Name carries validation attributes for a blank or repeated name.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Runtime.CompilerServices;

namespace BRADEVAN
{
    [Serializable]
    public class ProgramGroup : INotifyPropertyChanged, ITrackSmallID
    {
        private short smallId;
        private string name;
        /// <summary>
        /// Defaults to true, so a group built with the parameterless constructor loads on all
        /// units.
        /// </summary>
        private bool loadOnAllUnits = true;
        private string unitSerialNums;
        private short sortOrder;

        public ProgramGroup(short smallId, string name, bool loadOnAllUnits = true, string unitSerialNums = null, short sortOrder = 0)
        {
            SmallID = smallId;
            Name = name;
            LoadOnAllUnits = loadOnAllUnits;
            UnitSerialNums = unitSerialNums;
            SortOrder = sortOrder;
        }

        public ProgramGroup()
        {
        }

        public short SmallID { get => smallId; set => Set(ref smallId, value); }

        /// <summary>
        /// A DataAnnotations validator reads these attributes; assigning Name does not check them.
        /// </summary>
        [Required(AllowEmptyStrings = false, ErrorMessage = "Program Group name cannot be blank.")]
        [UniqueProgramGroup(ErrorMessage = "Program Group name already exists.")]
        public string Name { get => name; set => Set(ref name, value); }

        public bool LoadOnAllUnits { get => loadOnAllUnits; set => Set(ref loadOnAllUnits, value); }

        // Serial numbers of the units that load this group, separated by ", ".
        public string UnitSerialNums { get => unitSerialNums; set => Set(ref unitSerialNums, value); }

        public short SortOrder { get => sortOrder; set => Set(ref sortOrder, value); }

        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Raises even when the new value equals the old one. CallerMemberName fills in the calling
        /// property, so setting SortOrder raises "SortOrder".
        /// </summary>
        private void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }
}
