/*
 * Describes a named cooling option with a directive, a description and a flag for whether a super
 * PIN is required, raising PropertyChanged for binding and reporting a blank Name through
 * IDataErrorInfo. The PIN flag is held twice, as a bool and as a Choice, and setting the Choice
 * also sets the bool.
 */
namespace BRADEVAN
{
    using System;
    using System.ComponentModel;

    [Serializable]
    public class CoolingOption : INotifyPropertyChanged, ITrackSmallID, IDataErrorInfo
    {
        #region Constructors

        public CoolingOption(short smallId, string name, bool requirePin, string directive, string function)
        {
            this.SmallID = smallId;
            this.Name = name;
            this.RequireSuperPin = requirePin;
            // The bool converts to byte 0 or 1 and is cast to Choice, so both forms start in step;
            // RequireSuperPin is set first, so the Choice setter then finds the same bool value
            // and raises no second change for it.
            this.RequireSuperPinChoice = (Choice)Convert.ToByte(requirePin);
            this.Directive = directive;
            this.Description = function;
        }

        /// <summary>Used by Telerik during table creation</summary>
        public CoolingOption()
        {
        }
        #endregion

        #region Properties
        public short SmallID { get; set; }

        public string Name
        {
            get { return name; }

            set
            {
                if (name == value)
                {
                    return;
                }

                name = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Name"));
            }
        }

        private string name;

        /// <summary>
        /// Private auto-properties serve as the backing stores for RequireSuperPin, Directive and
        /// Description.
        /// </summary>
        private bool requireSuperPin { get; set; }

        public bool RequireSuperPin
        {
            get
            {
                return requireSuperPin;
            }

            set
            {
                if (requireSuperPin == value)
                {
                    return;
                }

                requireSuperPin = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("RequireSuperPin"));
            }
        }

        private Choice requireSuperPinChoice;

        public Choice RequireSuperPinChoice
        {
            get
            {
                return requireSuperPinChoice;
            }

            set
            {
                if (requireSuperPinChoice == value)
                {
                    return;
                }

                requireSuperPinChoice = value;
                // Any nonzero byte value of the Choice becomes true and zero becomes false;
                // setting RequireSuperPin directly does not update this Choice, so the two agree
                // only when changes come through this property or the constructor.
                RequireSuperPin = Convert.ToBoolean((byte)RequireSuperPinChoice);
                this.OnPropertyChanged(new PropertyChangedEventArgs("RequireSuperPinChoice"));
            }
        }

        private string directive { get; set; }

        public string Directive
        {
            get
            {
                return directive;
            }

            set
            {
                if (directive == value)
                {
                    return;
                }

                directive = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Directive"));
            }
        }

        private string description { get; set; }

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                if (description == value)
                {
                    return;
                }

                description = value;
                this.OnPropertyChanged(new PropertyChangedEventArgs("Description"));
            }
        }
        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Public, so callers can raise notifications on this object; the given event args are
        /// passed to handlers unchanged.
        /// </summary>
        public void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            PropertyChangedEventHandler handler = this.PropertyChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion

        #region IDataErrorInfo Members

        /// <summary>
        /// Only Name is checked; any other property name, including an unknown one, yields null,
        /// meaning no error.
        /// </summary>
        public string this[string propertyName]
        {
            get
            {
                // Validate any properties as needed when properties are set.
                if (propertyName == "Name" && string.IsNullOrWhiteSpace(Name))
                {
                    return "Cooling Option name cannot be blank.";
                }
                return null;
            }
        }

        /// <summary>
        /// The object-level error is always null, so validation errors surface only through the
        /// per-property indexer.
        /// </summary>
        public string Error
        {
            get { return null; }
        }
        #endregion
    }
}
