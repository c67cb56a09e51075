/*
 * Drives the PIN login screen. Picking a user calls TryLogIn, which either logs the user in
 * directly or, when a PIN is required, shows the PIN prompt whose command runs CheckPin with the
 * PasswordBox as parameter. CheckPin either stores a first PIN for a user whose Count is -1 or
 * compares the entry with the stored one. Every successful path sets IsLoggingInOut, assigns
 * LoggedInUser and clears SelectedUser, which in turn sets ClosingForm. Failed attempts add up in
 * a counter that records security events and can offer to reset every user's PIN.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using BRADEVAN;
using Telerik.Windows.Controls;
namespace GARLALIX
{
    class Login2ViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Running total of wrong PINs for this view model instance. The shown code only ever
        /// increments it, so the every-third and every-ninth checks in CheckPin work on the
        /// accumulated count.
        /// </summary>
        private int countLoginAttempts;
        #endregion //Fields
        #region Properties

        public ICommand CheckPinCommand { get; set; }
        public bool ClosingForm { get; set; }
        private ObservableCollection<User> users;
        /// <summary>
        /// Loaded lazily from the repository on first read. The setter raises a change notification
        /// only when a different collection is assigned.
        /// </summary>
        public ObservableCollection<User> Users
        {
            get
            {
                if (users == null)
                    users = Repository.Instance.Users;

                return users;
            }
            set
            {
                if (users == value)
                    return;
                users = value;
                OnPropertyChanged("Users");
            }
        }

        private User selectedUser = null;
        /// <summary>
        /// Selecting a user starts the login at once, and the field is assigned before TryLogIn so
        /// that method can read it. Setting null, which every completed login does, marks the form
        /// for closing instead.
        /// </summary>
        public User SelectedUser
        {
            get
            {
                return selectedUser;
            }
            set
            {
                selectedUser = value;
                if (selectedUser != null)
                {
                    TryLogIn();
                }
                else
                    ClosingForm = true;
                OnPropertyChanged("SelectedUser");
            }
        }

        private bool showPinRequest = false;
        public bool ShowPinRequest
        {
            get { return showPinRequest; }
            set
            {
                if (showPinRequest == value)
                    return;
                showPinRequest = value;
                OnPropertyChanged("ShowPinRequest");
            }
        }

        private string errorMsg;
        public string ErrorMsg
        {
            get { return errorMsg; }
            set
            {
                if (errorMsg != value)
                {
                    errorMsg = value;
                    OnPropertyChanged("ErrorMsg");
                }
            }
        }

        private bool isNewPin = false;
        public bool IsNewPin
        {
            get { return isNewPin; }
            set
            {
                if (isNewPin = value)
                {
                    isNewPin = value;
                    OnPropertyChanged("IsNewPin");
                }
            }
        }
        #endregion   //Properties

        #region Constructors

        public Login2ViewModel()
        {
            CheckPinCommand = new DelegateCommand(CheckPin);
            
        }

        #endregion //Constructors

        #region Methods
        public void TryLogIn()
        {
            // A Count of -1 is the value ResetAllUserPins writes, so after a global reset each
            // user is asked to choose a new PIN. Without a PIN requirement the user is logged in
            // with no prompt.
            if (Repository.Instance.SecuritySettings.RequireSoftwarePin)
            {
                //new user section supports the user import utility
                if (SelectedUser.Count == -1)
                    IsNewPin = true;

                ShowPinRequest = true;                
            }
            else
            {
                Repository.Instance.IsLoggingInOut = true;
                Repository.Instance.LoggedInUser = selectedUser;
                SelectedUser = null;
            }
        }

        public void CheckPin(object param)
        {
            int enteredPin;
            PasswordBox pinBox = param as PasswordBox;

            if (pinBox == null)
                return;

            UiServices.SetBusyState();
            // An empty entry while IsVELTADORAdmin is set logs the selected user in. The flag is
            // then cleared whatever was entered, so it affects only one check.
            if (MainWindow.IsVELTADORAdmin && pinBox.Password.Length < 1)
            {
                Repository.Instance.IsLoggingInOut = true;
                Repository.Instance.LoggedInUser = selectedUser;
                SelectedUser = null;
            }
            MainWindow.IsVELTADORAdmin = false;
            // Entries shorter than four characters stop here; longer ones go on to parsing.
            if (pinBox.Password.Length < 4)
            {
                ErrorMsg = "PIN must be 4 digits.";
                pinBox.Focus();
                return;
            }
            // Non-numeric text fails TryParse, and zero or negative values are rejected too, so
            // "0000" parses to 0 and counts as invalid.
            bool isValid = int.TryParse(pinBox.Password, out enteredPin);
            if (enteredPin <= 0)
                isValid = false;

            // An invalid entry is reported here only while a new PIN is being chosen. For an
            // existing PIN it falls through to the comparison: a failed parse leaves enteredPin at
            // 0, which counts as wrong unless the stored PIN decodes to 0.
            if ((!isValid) && IsNewPin)
            {
                ErrorMsg = "Invalid PIN. Please choose another.";
                enteredPin = 0;
                pinBox.Clear();
                pinBox.Focus();
                return;
            }
            else if (IsNewPin)
            {
                //lets check for duplicates
                if (Repository.Instance.PrivilegedUsers.Any(usr => usr.GetDecodedPin() == enteredPin))
                {
                    ErrorMsg = "Invalid PIN. Please choose another.";
                    enteredPin = 0;
                    pinBox.Clear();
                    pinBox.Focus();
                    return;
                }
                // Reaching here means no privileged user already decodes to this PIN. The encoded
                // value replaces the -1 marker in Count, so later logins compare against it.
                selectedUser.LastPinReset = DateTime.Now;
                selectedUser.Count = selectedUser.EncodePin(enteredPin);
                enteredPin = 0;
                Repository.Instance.TTDatabase.SaveUserPin(selectedUser);
                //make sure pins are updated immediatly including in ppdb if this instance is syncable
                Repository.Instance.SetPinsDirty();

                Repository.Instance.IsLoggingInOut = true;
                Repository.Instance.LoggedInUser = selectedUser;
                SelectedUser = null;
            }
            else if ((!IsNewPin) && enteredPin != selectedUser.GetDecodedPin())
            {
                countLoginAttempts++;
                enteredPin = 0;
                ErrorMsg = "Incorrect User PIN";
                pinBox.Clear();
                pinBox.Focus();
                // Every third failure (3, 6, 9, ...) writes one security event and one trace log
                // entry naming the selected user.
                if (countLoginAttempts > 0 && countLoginAttempts % 3 == 0)
                {
                    var elist = new List<SecurityEvent>();
                    elist.Add(new SecurityEvent(Repository.Instance.GlobalSettings.IsPrepPal ? "Prep-Pal App" : "Temp-Taker App", "-",
                                                DateTime.UtcNow.Ticks, selectedUser.Name, "3 Consecutive Login Failures", true));
                    Repository.Instance.TTDatabase.InsertSecurityEvents(elist);
                    Repository.Instance.SecurityEvents = null; //force reload on next security use
                    App.Logger.Log(NLog.LogLevel.Trace, "3 Consecutive Login Failures as " + SelectedUser.Name + " in " + (Repository.Instance.GlobalSettings.IsPrepPal ? "Prep-Pal" : "Temp-Taker") + " app.");
                }
                // Every ninth failure also offers a reset of all PINs, with No as the default. It
                // then clears the selection without logging in, which marks the form for closing.
                if (countLoginAttempts > 0 && countLoginAttempts % 9 == 0)
                {
                    string contact = selectedUser.AccessLevelID == AccessLevel.Supervisor ? "a supervisor" : "an administrator";
                    if (MyMessageBox.Show("Your attempts to log in have failed. You can ask "
                                             + contact
                                             + " to reset your PIN or you can choose to reset all users' PINs. All users will then be prompted to create a PIN the next time they log in. \n\n"
                                             + "Would you like to reset all users' PINs now?\n(This event will be recorded in the security log.)",
                                            "Login Failed", MessageBoxButton.YesNo, MessageBoxImage.Hand, MessageBoxResult.No) == MessageBoxResult.Yes)
                        ResetAllUserPins();

                    Repository.Instance.IsLoggingInOut = false;
                    SelectedUser = null;
                }

            }
            else
            {
                enteredPin = 0;
                Repository.Instance.IsLoggingInOut = true;
                Repository.Instance.LoggedInUser = selectedUser;
                SelectedUser = null;
            }
        }

        /// <summary>
        /// Writes -1 into each user's Count, saves all users, then logs and records one global
        /// reset event. It reads SelectedUser.Name, so it must run before CheckPin clears the
        /// selection.
        /// </summary>
        private void ResetAllUserPins()
        {
            foreach (var usr in Repository.Instance.Users)
            {
                usr.LastPinReset = DateTime.Now;
                usr.Count = -1;
            }
            Repository.Instance.TTDatabase.SaveUsers(Repository.Instance.Users.ToList());
            App.Logger.Log(NLog.LogLevel.Trace, "All users' PINS reset in " + (Repository.Instance.GlobalSettings.IsPrepPal ? "Prep-Pal" : "Temp-Taker") + " app after multiple login attempts as " + SelectedUser.Name + ".");

            var el = new List<SecurityEvent>();
            el.Add(new SecurityEvent(Repository.Instance.GlobalSettings.IsPrepPal ? "Prep-Pal App" : "Temp-Taker App", "-",
                                               DateTime.UtcNow.Ticks, "ALL USERS", "Global PIN Reset", false));
            Repository.Instance.TTDatabase.InsertSecurityEvents(el);
            Repository.Instance.SecurityEvents = null; //force reload on next security use
        }

        #endregion //Methods
    }
}
