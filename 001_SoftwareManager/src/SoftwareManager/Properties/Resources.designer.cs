namespace SoftwareManager.Properties
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "18.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class Resources
    {
        private static System.Resources.ResourceManager resourceMan;
        private static System.Globalization.CultureInfo resourceCulture;

        [System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources()
        {
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if ((resourceMan == null))
                {
                    System.Resources.ResourceManager temp = new System.Resources.ResourceManager("SoftwareManager.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        public static System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        public static string AppHelpDescriptionToolTip
        {
            get
            {
                return ResourceManager.GetString("AppHelpDescriptionToolTip", resourceCulture);
            }
        }

        public static string AppHelpToolTip
        {
            get
            {
                return ResourceManager.GetString("AppHelpToolTip", resourceCulture);
            }
        }

        public static string EventLogExportFileFilter
        {
            get
            {
                return ResourceManager.GetString("EventLogExportFileFilter", resourceCulture);
            }
        }

        public static string EventLogFilterPlaceholderText
        {
            get
            {
                return ResourceManager.GetString("EventLogFilterPlaceholderText", resourceCulture);
            }
        }

        public static string EventViewerButtonExportLog
        {
            get
            {
                return ResourceManager.GetString("EventViewerButtonExportLog", resourceCulture);
            }
        }

        public static string EventViewerButtonExportLogToolTip
        {
            get
            {
                return ResourceManager.GetString("EventViewerButtonExportLogToolTip", resourceCulture);
            }
        }

        public static string EventViewerClearLogConfirm
        {
            get
            {
                return ResourceManager.GetString("EventViewerClearLogConfirm", resourceCulture);
            }
        }

        public static string EventViewerClearLogConfirmTitle
        {
            get
            {
                return ResourceManager.GetString("EventViewerClearLogConfirmTitle", resourceCulture);
            }
        }

        public static string LicenseServerButtonClearLog
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonClearLog", resourceCulture);
            }
        }

        public static string LicenseServerButtonClearLogToolTop
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonClearLogToolTop", resourceCulture);
            }
        }

        public static string LicenseServerButtonConfigureToolTip
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonConfigureToolTip", resourceCulture);
            }
        }

        public static string LicenseServerButtonInstallKeyfile
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonInstallKeyfile", resourceCulture);
            }
        }

        public static string LicenseServerButtonInstallKeyfileToolTip
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonInstallKeyfileToolTip", resourceCulture);
            }
        }

        public static string LicenseServerButtonLicenseInfoIsShown
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonLicenseInfoIsShown", resourceCulture);
            }
        }

        public static string LicenseServerButtonLogIsShown
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonLogIsShown", resourceCulture);
            }
        }

        public static string LicenseServerButtonShowEverything
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonShowEverything", resourceCulture);
            }
        }

        public static string LicenseServerButtonShowHideLogToolTip
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonShowHideLogToolTip", resourceCulture);
            }
        }

        public static string LicenseServerButtonShowHideSoftwareListToolTip
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonShowHideSoftwareListToolTip", resourceCulture);
            }
        }

        public static string LicenseServerButtonShowInterface
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonShowInterface", resourceCulture);
            }
        }

        public static string LicenseServerButtonStart
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonStart", resourceCulture);
            }
        }

        public static string LicenseServerButtonStartStopToolTip
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonStartStopToolTip", resourceCulture);
            }
        }

        public static string LicenseServerButtonStop
        {
            get
            {
                return ResourceManager.GetString("LicenseServerButtonStop", resourceCulture);
            }
        }

        public static string LicenseServerCouldNotInstallKeyfileError
        {
            get
            {
                return ResourceManager.GetString("LicenseServerCouldNotInstallKeyfileError", resourceCulture);
            }
        }

        public static string LicenseServerEventFilterLabel
        {
            get
            {
                return ResourceManager.GetString("LicenseServerEventFilterLabel", resourceCulture);
            }
        }

        public static string LicenseServerEventMessageHeader
        {
            get
            {
                return ResourceManager.GetString("LicenseServerEventMessageHeader", resourceCulture);
            }
        }

        public static string LicenseServerEventSourceHeader
        {
            get
            {
                return ResourceManager.GetString("LicenseServerEventSourceHeader", resourceCulture);
            }
        }

        public static string LicenseServerEventTimeHeader
        {
            get
            {
                return ResourceManager.GetString("LicenseServerEventTimeHeader", resourceCulture);
            }
        }

        public static string LicenseServerFileDoesNotExist
        {
            get
            {
                return ResourceManager.GetString("LicenseServerFileDoesNotExist", resourceCulture);
            }
        }

        public static string LicenseServerFileInstallSuccesful
        {
            get
            {
                return ResourceManager.GetString("LicenseServerFileInstallSuccesful", resourceCulture);
            }
        }

        public static string LicenseServerFirewallPrompt
        {
            get
            {
                return ResourceManager.GetString("LicenseServerFirewallPrompt", resourceCulture);
            }
        }

        public static string LicenseServerFirewallPromptTitle
        {
            get
            {
                return ResourceManager.GetString("LicenseServerFirewallPromptTitle", resourceCulture);
            }
        }

        public static string LicenseServerInvalidFileNoServer
        {
            get
            {
                return ResourceManager.GetString("LicenseServerInvalidFileNoServer", resourceCulture);
            }
        }

        public static string LicenseServerInvalidFileNoServerTitle
        {
            get
            {
                return ResourceManager.GetString("LicenseServerInvalidFileNoServerTitle", resourceCulture);
            }
        }

        public static string LicenseServerKeyNameHeader
        {
            get
            {
                return ResourceManager.GetString("LicenseServerKeyNameHeader", resourceCulture);
            }
        }

        public static string LicenseServerLicenseDLLInvalid
        {
            get
            {
                return ResourceManager.GetString("LicenseServerLicenseDLLInvalid", resourceCulture);
            }
        }

        public static string LicenseServerLicenseDLLInvalidTitle
        {
            get
            {
                return ResourceManager.GetString("LicenseServerLicenseDLLInvalidTitle", resourceCulture);
            }
        }

        public static string LicenseServerLicenseFileFilter
        {
            get
            {
                return ResourceManager.GetString("LicenseServerLicenseFileFilter", resourceCulture);
            }
        }

        public static string LicenseServerLicensesAvailableTotal
        {
            get
            {
                return ResourceManager.GetString("LicenseServerLicensesAvailableTotal", resourceCulture);
            }
        }

        public static string LicenseServerSettingsDebug
        {
            get
            {
                return ResourceManager.GetString("LicenseServerSettingsDebug", resourceCulture);
            }
        }

        public static string LicenseServerSettingsPort
        {
            get
            {
                return ResourceManager.GetString("LicenseServerSettingsPort", resourceCulture);
            }
        }

        public static string LicenseServerSettingsPortPrompt
        {
            get
            {
                return ResourceManager.GetString("LicenseServerSettingsPortPrompt", resourceCulture);
            }
        }

        public static string LicenseServerSettingsPortPromptTit
        {
            get
            {
                return ResourceManager.GetString("LicenseServerSettingsPortPromptTit", resourceCulture);
            }
        }

        public static string LicenseServerSettingsRestartPort
        {
            get
            {
                return ResourceManager.GetString("LicenseServerSettingsRestartPort", resourceCulture);
            }
        }

        public static string LicenseServerSettingsRestartTit
        {
            get
            {
                return ResourceManager.GetString("LicenseServerSettingsRestartTit", resourceCulture);
            }
        }

        public static string LicenseServerShowInterfaceCouldNotReadConfig
        {
            get
            {
                return ResourceManager.GetString("LicenseServerShowInterfaceCouldNotReadConfig", resourceCulture);
            }
        }

        public static string LicenseServerSoftwareHeader
        {
            get
            {
                return ResourceManager.GetString("LicenseServerSoftwareHeader", resourceCulture);
            }
        }

        public static string LicenseServiceTabTitle
        {
            get
            {
                return ResourceManager.GetString("LicenseServiceTabTitle", resourceCulture);
            }
        }

        public static string ProgramRestartRequired
        {
            get
            {
                return ResourceManager.GetString("ProgramRestartRequired", resourceCulture);
            }
        }

        public static string ProgramRestartRequiredTitle
        {
            get
            {
                return ResourceManager.GetString("ProgramRestartRequiredTitle", resourceCulture);
            }
        }

        public static string SettingsTabApplyButton
        {
            get
            {
                return ResourceManager.GetString("SettingsTabApplyButton", resourceCulture);
            }
        }

        public static string SoftwareManagerLanguageSelect
        {
            get
            {
                return ResourceManager.GetString("SoftwareManagerLanguageSelect", resourceCulture);
            }
        }

        public static string SoftwareManagerTitle
        {
            get
            {
                return ResourceManager.GetString("SoftwareManagerTitle", resourceCulture);
            }
        }

        public static string SoftwareManagerTitleVersion
        {
            get
            {
                return ResourceManager.GetString("SoftwareManagerTitleVersion", resourceCulture);
            }
        }

        public static string TabControlSettingsDescriptionToolTip
        {
            get
            {
                return ResourceManager.GetString("TabControlSettingsDescriptionToolTip", resourceCulture);
            }
        }

        public static string TabControlSettingsToolTip
        {
            get
            {
                return ResourceManager.GetString("TabControlSettingsToolTip", resourceCulture);
            }
        }
    }
}
