using System;
using System.Collections.Generic;
using System.Configuration;

namespace Fiddler.Common.Application
{
    /// <summary>
    /// Provides user-scoped application settings.
    /// </summary>
    internal class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// The remind date peroperty name.
        /// </summary>
        private const string RemindDatePropertyName = "RemindDate";

        /// <summary>
        /// The completed versions property name.
        /// </summary>
        private const string CompletedVersionsPropertyName = "CompletedVersions";

        /// <summary>
        /// The show welcome screen on startup property name.
        /// </summary>
        private const string ShowWelcomeScreenOnStartupPropertyName = "ShowWelcomeScreenOnStartup";

        /// <summary>
        /// The first run property name.
        /// </summary>
        private const string IsFirstRunPropertyName = "IsFirstRun";

        /// <summary>
        /// Gets or sets the date to remind users.
        /// </summary>
        [UserScopedSetting]
        public DateTime? RemindDate
        {
            get
            {
                return (DateTime?)this[RemindDatePropertyName];
            }

            set
            {
                this[RemindDatePropertyName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the completed updates list.
        /// </summary>
        [UserScopedSetting]
        [SettingsSerializeAs(SettingsSerializeAs.Xml)]
        public List<string> CompletedVersions
        {
            get
            {
                return (List<string>)this[CompletedVersionsPropertyName];
            }

            set
            {
                this[CompletedVersionsPropertyName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value which indicates if this is the first run
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("true")]
        public bool IsFirstRun
        {
            get
            {
                return (bool)this[IsFirstRunPropertyName];
            }

            set
            {
                this[IsFirstRunPropertyName] = value;
            }
        }

        /// <summary>
        /// Gets or sets the value which indicates if the welcome screen is shown on startup
        /// </summary>
        [UserScopedSetting]
        [DefaultSettingValue("true")]
        public bool ShowWelcomeScreenOnStartup
        {
            get
            {
                return (bool)this[ShowWelcomeScreenOnStartupPropertyName];
            }

            set
            {
                this[ShowWelcomeScreenOnStartupPropertyName] = value;
            }
        }
    }
}
