/*
 * Holds one user's license state as a bindable object: a license class, name, email, expiration
 * and a set of feature flags. It also tells Serilog how to log that state. Every setter raises
 * PropertyChanged, so Initialize (reset to an unlicensed, all-off state) and Update (copy from
 * another instance) both refresh bound views. IsValid is derived from LicenseClass alone, so that
 * setter raises notices for both names. IsFeatureEnabled maps a LicensedFeature value to its
 * matching flag, and TryDestructure builds a structured log value from the same properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace DanceWizard
{
    public class UserLicense : INotifyPropertyChanged, IDestructuringPolicy
    {
        /// <summary>
        /// Backing fields are written only through the property setters in this class, so every
        /// change raises PropertyChanged.
        /// </summary>
        private LicenseClass __LicenseClass;
        private String __Name;
        private String __EmailAddress;
        private DateTime __Expiration;
        private bool __AdvancedModuleImportAndExportFeature;
        private bool __CueCardTimingAndKaraoke;
        private bool __RemoteControlSupport;
        private bool __AdvancedFixesNeededFeature;
        private bool __VideoPlayerFeature;
        private bool __PortableDanceWizard;
        private bool __IgnorePrereleaseExpirationDate;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name and does nothing when no handler is attached.
        /// Names are passed as string literals, so a misspelled name compiles but is silently
        /// ignored by bindings.
        /// </summary>
        protected void Notify(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Starts unlicensed with every flag off. Initialize fires notifications here, but no
        /// handler can be attached yet, so none are observed.
        /// </summary>
        public UserLicense()
        {
            Initialize();
        }

        /// <summary>
        /// Copies all eleven values from other through the setters, so each raises its own notice,
        /// and LicenseClass raises two. A null other throws on the first read. Values are assigned
        /// one at a time, so a handler running mid-update can see a mix of old and new values.
        /// </summary>
        public void Update(UserLicense other)
        {
            this.LicenseClass = other.LicenseClass;
            this.Name = other.Name;
            this.EmailAddress = other.EmailAddress;
            this.Expiration = other.Expiration;
            this.AdvancedModuleImportAndExportFeature = other.AdvancedModuleImportAndExportFeature;
            this.CueCardTimingAndKaraoke = other.CueCardTimingAndKaraoke;
            this.RemoteControlSupport = other.RemoteControlSupport;
            this.AdvancedFixesNeededFeature = other.AdvancedFixesNeededFeature;
            this.VideoPlayerFeature = other.VideoPlayerFeature;
            this.IgnorePrereleaseExpirationDate = other.IgnorePrereleaseExpirationDate;
            this.PortableDanceWizard = other.PortableDanceWizard;
        }

        /// <summary>
        /// Defaults are Unlicensed, empty strings, DateTime.MinValue as the expiration and every
        /// flag false, so IsValid reads false afterwards.
        /// </summary>
        public void Initialize()
        {
            this.LicenseClass = LicenseClass.Unlicensed;
            this.Name = "";
            this.EmailAddress = "";
            this.Expiration = DateTime.MinValue;
            this.AdvancedModuleImportAndExportFeature = false;
            this.CueCardTimingAndKaraoke = false;
            this.RemoteControlSupport = false;
            this.AdvancedFixesNeededFeature = false;
            this.VideoPlayerFeature = false;
            this.IgnorePrereleaseExpirationDate = false;
            this.PortableDanceWizard = false;
        }

        /// <summary>
        /// For any value that is not a UserLicense it returns false with a null result, which lets
        /// Serilog try other policies. For a UserLicense it returns a StructureValue of ten named
        /// properties, leaving out IsValid and IgnorePrereleaseExpirationDate.
        /// </summary>
        public bool TryDestructure(object value, ILogEventPropertyValueFactory propertyValueFactory, out LogEventPropertyValue result)
        {
            if (!(value is UserLicense item))
            {
                result = null;
                return false;
            }
            else
            {
                // nameof keeps the logged names in step with property renames. Each value goes
                // through the factory, so enums, dates and strings follow Serilog's own rendering.
                List<LogEventProperty> properties = new List<LogEventProperty>
                    {
                        new LogEventProperty(nameof(LicenseClass), propertyValueFactory.CreatePropertyValue(item.LicenseClass)),
                        new LogEventProperty(nameof(Name), propertyValueFactory.CreatePropertyValue(item.Name)),
                        new LogEventProperty(nameof(EmailAddress), propertyValueFactory.CreatePropertyValue(item.EmailAddress)),
                        new LogEventProperty(nameof(Expiration), propertyValueFactory.CreatePropertyValue(item.Expiration)),
                        new LogEventProperty(nameof(AdvancedModuleImportAndExportFeature), propertyValueFactory.CreatePropertyValue(item.AdvancedModuleImportAndExportFeature)),
                        new LogEventProperty(nameof(CueCardTimingAndKaraoke), propertyValueFactory.CreatePropertyValue(item.CueCardTimingAndKaraoke)),
                        new LogEventProperty(nameof(RemoteControlSupport), propertyValueFactory.CreatePropertyValue(item.RemoteControlSupport)),
                        new LogEventProperty(nameof(AdvancedFixesNeededFeature), propertyValueFactory.CreatePropertyValue(item.AdvancedFixesNeededFeature)),
                        new LogEventProperty(nameof(VideoPlayerFeature), propertyValueFactory.CreatePropertyValue(item.VideoPlayerFeature)),
                        new LogEventProperty(nameof(PortableDanceWizard), propertyValueFactory.CreatePropertyValue(item.PortableDanceWizard))
                    };
                result = new StructureValue(properties);
                return true;
            }
        }

        public LicenseClass LicenseClass
        {
            get { return __LicenseClass; }
            set
            {
                __LicenseClass = value;
                Notify("LicenseClass");
                // IsValid has no backing field and depends only on LicenseClass, so its change
                // notice has to be raised here. Setting Unlicensed makes IsValid turn false.
                Notify("IsValid");
            }
        }

        public bool IsValid
        {
            // Any class other than Unlicensed counts as valid. Expiration and
            // IgnorePrereleaseExpirationDate are not consulted here.
            get { return (this.LicenseClass != LicenseClass.Unlicensed); }
        }

        public String Name
        {
            get { return __Name; }
            set { __Name = value; Notify("Name"); }
        }

        public String EmailAddress
        {
            get { return __EmailAddress; }
            set { __EmailAddress = value; Notify("EmailAddress"); }
        }

        public DateTime Expiration
        {
            get { return __Expiration; }
            // Initialize sets this to DateTime.MinValue, so that value stands for no expiration
            // having been assigned.
            set { __Expiration = value; Notify("Expiration"); }
        }

        public bool AdvancedModuleImportAndExportFeature
        {
            get { return __AdvancedModuleImportAndExportFeature; }
            set { __AdvancedModuleImportAndExportFeature = value; Notify("AdvancedModuleImportAndExportFeature"); }
        }

        public bool CueCardTimingAndKaraoke
        {
            get { return __CueCardTimingAndKaraoke; }
            set { __CueCardTimingAndKaraoke = value; Notify("CueCardTimingAndKaraoke"); }
        }

        public bool RemoteControlSupport
        {
            get { return __RemoteControlSupport; }
            set { __RemoteControlSupport = value; Notify("RemoteControlSupport"); }
        }

        public bool AdvancedFixesNeededFeature
        {
            get { return __AdvancedFixesNeededFeature; }
            set { __AdvancedFixesNeededFeature = value; Notify("AdvancedFixesNeededFeature"); }
        }

        public bool VideoPlayerFeature
        {
            get { return __VideoPlayerFeature; }
            set { __VideoPlayerFeature = value; Notify("VideoPlayerFeature"); }
        }

        public bool PortableDanceWizard
        {
            get { return __PortableDanceWizard; }
            set { __PortableDanceWizard = value; Notify("PortableDanceWizard"); }
        }

        /// <summary>
        /// This flag has no LicensedFeature case in IsFeatureEnabled, so it can only be read
        /// through this property.
        /// </summary>
        public bool IgnorePrereleaseExpirationDate
        {
            get { return __IgnorePrereleaseExpirationDate; }
            set { __IgnorePrereleaseExpirationDate = value; Notify("IgnorePrereleaseExpirationDate"); }
        }

        // Returns true if the feature argument is enabled.
        public bool IsFeatureEnabled(LicensedFeature feature)
        {
            // Each listed LicensedFeature member returns the flag of the same name. For example,
            // VideoPlayerFeature returns the VideoPlayerFeature property.
            switch (feature)
            {
                case LicensedFeature.AdvancedModuleImportAndExportFeature:
                    return this.AdvancedModuleImportAndExportFeature;
                case LicensedFeature.CueCardTimingAndKaraoke:
                    return this.CueCardTimingAndKaraoke;
                case LicensedFeature.RemoteControlSupport:
                    return this.RemoteControlSupport;
                case LicensedFeature.AdvancedFixesNeededFeature:
                    return this.AdvancedFixesNeededFeature;
                case LicensedFeature.VideoPlayerFeature:
                    return this.VideoPlayerFeature;
                case LicensedFeature.PortableDanceWizard:
                    return this.PortableDanceWizard;
                // Any other value, including an integer cast to LicensedFeature that names no
                // member, reports false, so unknown features count as disabled.
                default:
                    return false;
            }
        }
    }
}
