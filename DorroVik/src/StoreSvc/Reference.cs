#pragma warning disable 1591

namespace DorroVik.StoreSvc {
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="StoreInformation", Namespace="http://schemas.datacontract.org/2004/07/StoreContracts")]
    [global::System.SerializableAttribute()]
    public partial class StoreInformation : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Marked NonSerialized, so binary serialization through SerializableAttribute skips it.
        /// Only the data contract serializer fills and writes it.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// OptionalField lets older serialized data without this member still deserialize, leaving
        /// the field at its default.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StoreDescriptionField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int StoreIDField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string StoreNameField;
        
        /// <summary>
        /// Browsable(false) hides the extension data from property grids and designers. It is meant
        /// for the serializer rather than for display.
        /// </summary>
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        /// <summary>
        /// With no Name on DataMember, the wire name is the property name, so renaming the property
        /// changes the contract.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string StoreDescription {
            get {
                return this.StoreDescriptionField;
            }
            set {
                // Strings are compared by reference. Assigning a different instance with the same
                // text still raises PropertyChanged, while assigning null over null does not.
                if ((object.ReferenceEquals(this.StoreDescriptionField, value) != true)) {
                    this.StoreDescriptionField = value;
                    this.RaisePropertyChanged("StoreDescription");
                }
            }
        }
        
        /// <summary>
        /// Value members use Equals instead, so setting the same number again raises nothing.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int StoreID {
            get {
                return this.StoreIDField;
            }
            set {
                if ((this.StoreIDField.Equals(value) != true)) {
                    this.StoreIDField = value;
                    this.RaisePropertyChanged("StoreID");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string StoreName {
            get {
                return this.StoreNameField;
            }
            set {
                if ((object.ReferenceEquals(this.StoreNameField, value) != true)) {
                    this.StoreNameField = value;
                    this.RaisePropertyChanged("StoreName");
                }
            }
        }
        
        /// <summary>
        /// Raised from the property setters. Deserialization writes the backing fields directly, so
        /// no event fires while an object is being read in.
        /// </summary>
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Copies the handler to a local before the null check, so a concurrent unsubscribe cannot
        /// cause a call on null.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
    
    [global::System.Diagnostics.DebuggerStepThroughAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [global::System.Runtime.Serialization.DataContractAttribute(Name="StoreItem", Namespace="http://schemas.datacontract.org/2004/07/StoreContracts")]
    [global::System.SerializableAttribute()]
    public partial class StoreItem : object, global::System.Runtime.Serialization.IExtensibleDataObject, global::System.ComponentModel.INotifyPropertyChanged {
        
        /// <summary>
        /// Serves the same round-trip role as in StoreInformation: members unknown to this contract
        /// are kept here.
        /// </summary>
        [global::System.NonSerializedAttribute()]
        private global::System.Runtime.Serialization.ExtensionDataObject extensionDataField;
        
        /// <summary>
        /// An enum member. Its Equals compares the underlying values, so only a different value
        /// raises PropertyChanged.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private DorroVik.StoreSvc.AcquisitionMethod AcquisitionMethodField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ClientPathField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string DescriptionField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int IDField;
        
        /// <summary>
        /// Byte arrays are compared by reference, so changing the bytes of the current array in
        /// place never raises PropertyChanged. Only assigning another array does.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] ImageStreamField;
        
        /// <summary>
        /// Because the setter uses double.Equals, assigning NaN over NaN counts as unchanged and
        /// raises nothing, unlike a comparison with ==.
        /// </summary>
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private double LicensePriceField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private DorroVik.StoreSvc.LicenseType LicenseTypeField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string NameField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ServerPathField;
        
        [global::System.Runtime.Serialization.OptionalFieldAttribute()]
        private int StoreIDField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public global::System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public DorroVik.StoreSvc.AcquisitionMethod AcquisitionMethod {
            get {
                return this.AcquisitionMethodField;
            }
            set {
                if ((this.AcquisitionMethodField.Equals(value) != true)) {
                    this.AcquisitionMethodField = value;
                    this.RaisePropertyChanged("AcquisitionMethod");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ClientPath {
            get {
                return this.ClientPathField;
            }
            set {
                if ((object.ReferenceEquals(this.ClientPathField, value) != true)) {
                    this.ClientPathField = value;
                    this.RaisePropertyChanged("ClientPath");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Description {
            get {
                return this.DescriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.DescriptionField, value) != true)) {
                    this.DescriptionField = value;
                    this.RaisePropertyChanged("Description");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int ID {
            get {
                return this.IDField;
            }
            set {
                if ((this.IDField.Equals(value) != true)) {
                    this.IDField = value;
                    this.RaisePropertyChanged("ID");
                }
            }
        }
        
        /// <summary>
        /// The setter stores the caller's array itself, so the caller and this object share the
        /// same bytes.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] ImageStream {
            get {
                return this.ImageStreamField;
            }
            set {
                if ((object.ReferenceEquals(this.ImageStreamField, value) != true)) {
                    this.ImageStreamField = value;
                    this.RaisePropertyChanged("ImageStream");
                }
            }
        }
        
        /// <summary>
        /// Uses the same Equals rule as the other number members: 0.0 and -0.0 compare equal, so
        /// switching between them raises nothing.
        /// </summary>
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public double LicensePrice {
            get {
                return this.LicensePriceField;
            }
            set {
                if ((this.LicensePriceField.Equals(value) != true)) {
                    this.LicensePriceField = value;
                    this.RaisePropertyChanged("LicensePrice");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public DorroVik.StoreSvc.LicenseType LicenseType {
            get {
                return this.LicenseTypeField;
            }
            set {
                if ((this.LicenseTypeField.Equals(value) != true)) {
                    this.LicenseTypeField = value;
                    this.RaisePropertyChanged("LicenseType");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string Name {
            get {
                return this.NameField;
            }
            set {
                if ((object.ReferenceEquals(this.NameField, value) != true)) {
                    this.NameField = value;
                    this.RaisePropertyChanged("Name");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string ServerPath {
            get {
                return this.ServerPathField;
            }
            set {
                if ((object.ReferenceEquals(this.ServerPathField, value) != true)) {
                    this.ServerPathField = value;
                    this.RaisePropertyChanged("ServerPath");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int StoreID {
            get {
                return this.StoreIDField;
            }
            set {
                if ((this.StoreIDField.Equals(value) != true)) {
                    this.StoreIDField = value;
                    this.RaisePropertyChanged("StoreID");
                }
            }
        }
        
        public event global::System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        /// <summary>
        /// Has the same local copy of the handler as in StoreInformation, with the same protection
        /// against a concurrent unsubscribe.
        /// </summary>
        protected void RaisePropertyChanged(string propertyName) {
            global::System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new global::System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}

#pragma warning restore 1591
