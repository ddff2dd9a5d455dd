using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace DorroVik
{
    [Obfuscation(ApplyToMembers = true, Feature = "renaming")]
    public class LoginInformation : INotifyPropertyChanged
    {
        #region Private Attributes

        /// <summary>
        /// So this.PropertyChanged does not have to be called when any information is loaded.
        /// e.g. Database.getInfo(prop);
        /// </summary>
        private bool _propChanged;
        private string _userName;
        private string _name;
        private string _address;
        private string _phone;
        private string _occupation;
        private byte[] _avatar;
        private DateTime _creationDate;

        #endregion

        #region Properties

        /// <summary>
        /// The flag raises its notification with false, so setting it does not call back into its
        /// own setter.
        /// </summary>
        public bool PropertiesChanged
        {
            get { return _propChanged; }
            set
            {
                _propChanged = value;
                this.OnPropertyChanged("PropertiesChanged", false);
            }
        }

        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                this.OnPropertyChanged("UserName");
            }
        }

        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.OnPropertyChanged("Name");
            }
        }

        public string Address
        {
            get { return _address; }
            set
            {
                _address = value;
                this.OnPropertyChanged("Address");
            }
        }

        public string Phone
        {
            get { return _phone; }
            set
            {
                _phone = value;
                this.OnPropertyChanged("Phone");
            }
        }

        public string Occupation
        {
            get { return _occupation; }
            set
            {
                _occupation = value;
                this.OnPropertyChanged("Occupation");
            }
        }

        public byte[] Avatar
        {
            get { return _avatar; }
            set
            {
                _avatar = value;
                this.OnPropertyChanged("Avatar");
            }
        }
        
        public DateTime CreationDate
        {
            get { return _creationDate; }
            set
            {
                _creationDate = value;
                this.OnPropertyChanged("CreationDate");
            }
        }

        #endregion

        #region Event Handlers

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Merely a method that takes care of calling the event handlers for a PropertyChanged event.
        /// </summary>
        /// <param name="name">The name of the property that changed.</param>
        /// <param name="propChanged">Whether the Properties Changed flag should be set to true or not. 
        /// Pass false when loading information from a database for instance.</param>
        protected void OnPropertyChanged(string name, bool propChanged = true)
        {
            // Every other setter marks the object as changed even when the new value equals the
            // old one, because no equality check is made.
            if (propChanged)
                this.PropertiesChanged = propChanged;

            // The handler is copied first, so an unsubscribe between the null test and the call
            // cannot leave a null delegate.
            PropertyChangedEventHandler handler = this.PropertyChanged;

            if (handler != null)
                handler(this, new PropertyChangedEventArgs(name));
        }

        #endregion
    }
}
