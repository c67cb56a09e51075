/*
 * Models one user as a bindable, serializable record holding an ID, a name, an access level, an
 * encoded PIN with its reset time, and an avatar colour. Setters skip equal values and raise
 * PropertyChanged. The PIN is stored in Count after being scaled by the day of LastPinReset, so
 * EncodePin and GetDecodedPin agree only while that date stays the same.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace BRADEVAN
{
	using System.Windows.Media;

	[Serializable]
	public class User
		: INotifyPropertyChanged, ITrackSmallID, IDataErrorInfo, IReplicableItem
	{
		public int ID { get; set; }

		public short SmallID { get; set; }

		private string userName;
		[Required(AllowEmptyStrings = false, ErrorMessage = "User name cannot be blank.")]
		[UniqueUser(ErrorMessage = "User name already exists.")]
		public string Name
		{
			get { return this.userName; }
			set {
				if (this.userName == value)
					return;

				this.userName = value;
				OnPropertyChanged(new PropertyChangedEventArgs("Name"));
			}
		}

		private AccessLevel accessLevelID;
		public AccessLevel AccessLevelID
		{
			get { return this.accessLevelID; }
			set {
				if (this.accessLevelID == value)
					return;

				this.accessLevelID = value;
				this.OnPropertyChanged(new PropertyChangedEventArgs("AccessLevelID"));
			}
		}

		// This count property is used to store the current count of a user's PIN.
		private int count = -1;
		/// <summary>
		/// A value of -1 means no PIN is set, and both PinResetDisplayDate and IsPinSet read it
		/// that way.
		/// </summary>
		public int Count
		{
			get { return this.count; }
			set {
				if (this.count == value)
					return;

				this.count = value;
				OnPropertyChanged(new PropertyChangedEventArgs("Count"));
			}
		}

		// This property holds the date of when a user's PIN gets refreshed.
		private DateTime lastPinReset = DateTime.Now;
		public DateTime LastPinReset
		{
			get { return this.lastPinReset; }
			set {
				if (this.lastPinReset == value)
					return;

				this.lastPinReset = value;
				OnPropertyChanged(new PropertyChangedEventArgs("LastPinReset"));
				OnPropertyChanged(new PropertyChangedEventArgs("PinResetDisplayDate"));
                OnPropertyChanged(new PropertyChangedEventArgs("IsPinSet"));
            }
        }

		public string PinResetDisplayDate {
			get {
				if (this.Count == -1)
					return "-";

				return this.LastPinReset.ToString();
			}
		}

        public bool IsPinSet
        {
            get
            {
                return this.Count != -1;
            }
        }

		[field: NonSerialized]
		private Color avatarColor;
		public Color AvatarColor
		{
			get { return this.avatarColor; }
			set
			{
				if (this.avatarColor != value)
				{
					this.avatarColor = value;
					// Kept in step with the colour because serialization skips the Color field, so
					// the colour is saved as this plain int.
					this.ColorInt = ConvertColorToInt(this.avatarColor);
					OnPropertyChanged(new PropertyChangedEventArgs("AvatarColor"));
				}
			}
		}
		public int ColorInt { get; set; }


		public User(int id, short smallId, string name, AccessLevel level, int pin, DateTime reset, int colorCode)
		{
			ID = id;
			SmallID = smallId;
			Name = name;
			AccessLevelID = level;
			Count = pin;
			LastPinReset = reset;
			AvatarColor = ConvertColorFromInt(colorCode);
		}

		public User()
		{
			AvatarColor = Colors.LightGray;
		}

		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;
		public void OnPropertyChanged(PropertyChangedEventArgs e)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, e);
			}
		}

		/// <summary>
		/// Report no validation errors for any property.
		/// </summary>
		public string this[string propertyName] { get { return null; } }
		public string Error { get { return null; } }

		/// <summary>
		/// Copies only the name, access level and colour, so the copy keeps the default Count of -1
		/// and has no PIN.
		/// </summary>
		public object Replicate()
		{
			return new User
			{
				Name = Name + "(2)",
				AccessLevelID = AccessLevelID,
				AvatarColor = AvatarColor
			};
		}

		/// <summary>
		/// Multiplies the PIN by the day of the month of LastPinReset and adds one, and leaves -1
		/// unchanged as the no-PIN marker; for example, PIN 1234 with a reset on the 5th gives 1234
		/// * 5 + 1 = 6171.
		/// </summary>
		public int EncodePin(int plainPin)
		{
			if (plainPin == -1)
				return -1;
			// These codes are used to store a user's pin before the current day. (Basically an encryption method that is VERY easily decodable)
			var key = this.LastPinReset.Day;
			return (plainPin * key) + 1;
		}

		public short GetDecodedPin()
		{
			if (this.Count == -1)
				return -1;
			var key = Convert.ToInt32(this.LastPinReset.Day);
			// Reverses EncodePin with the same day key, so (6171 - 1) / 5 = 1234; if LastPinReset
			// changes after encoding, the key differs and the result is wrong.
			return (short)((this.Count - 1) / key);
		}

		public Color ConvertColorFromInt(int colorCode)
		{
			// A zero code is replaced by a fixed fallback, so a stored zero never becomes fully
			// transparent black.
			if (colorCode == 0)
				colorCode = -2894893;

			// Bytes follow the platform's byte order, which matches ConvertColorToInt, so the two
			// methods reverse each other.
			var c = BitConverter.GetBytes(colorCode);
			return new Color { B = c[0], G = c[1], R = c[2], A = c[3] };
		}

		public int ConvertColorToInt(Color color)
		{
			return BitConverter.ToInt32(new byte[4] { color.B, color.G, color.R, color.A }, 0);
		}
	}
}
