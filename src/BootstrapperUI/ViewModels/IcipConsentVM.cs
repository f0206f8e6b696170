/*
 * Drives a consent dialog whose texts are chosen by the current UI culture. The constructor maps
 * the culture to a language code and logs it. It then loads each string by reading a property on
 * the DCAConsentDialog resource class named by key plus language suffix, falling back to the
 * unsuffixed property. Two commands toggle between the summary panel and the expanded details
 * panel by flipping a pair of Visibility properties. The accept and decline actions come from the
 * caller.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.ComponentModel.Composition;
using System.Reflection;
using System.Threading;
using System.Windows;

namespace BootstrapperUI.ViewModels
{
    /// <summary>
    /// Exported to MEF with a non-shared creation policy, so each import gets its own instance.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class IcipConsentVM : ViewModelBase
    {
        Visibility _mainContentVisibility;
        Visibility _detailsVisibility;
        readonly BootstrapperApplication _bootstrapper;

        public RelayCommand AcceptCommand { get; }
        public RelayCommand DeclineCommand { get; }
        public RelayCommand SeeDetailsCommand { get; }
        public RelayCommand HideDetailsCommand { get; }

        public Visibility MainContentVisibility
        {
            get { return _mainContentVisibility; }
            set { _mainContentVisibility = value; RaisePropertyChanged(nameof(MainContentVisibility)); }
        }

        public Visibility DetailsVisibility
        {
            get { return _detailsVisibility; }
            set { _detailsVisibility = value; RaisePropertyChanged(nameof(DetailsVisibility)); }
        }

        public string ConsentCopy { get; }
        public string ExpandedConsentCopy { get; }
        public string WeInvite { get; }
        public string SeeDetails { get; }
        public string HideDetailsText { get; }
        public string Accept { get; }
        public string Decline { get; }
        public int InviteFontSize { get; }

        public IcipConsentVM(RelayCommand acceptCommand, RelayCommand declineCommand, BootstrapperApplication bootstrapper)
        {
            _bootstrapper = bootstrapper;

            // Starts in the summary state; the fields are set directly inside the constructor,
            // before anything can have subscribed to change notifications.
            _mainContentVisibility = Visibility.Visible;
            _detailsVisibility = Visibility.Collapsed;

            AcceptCommand = acceptCommand;
            DeclineCommand = declineCommand;
            // Both toggles are always executable.
            SeeDetailsCommand = new RelayCommand(ShowDetails, () => true);
            HideDetailsCommand = new RelayCommand(HideDetails, () => true);

            var languageCode = GetLanguageCode();
            _bootstrapper.Engine.Log(LogLevel.Standard, "languageCode=" + languageCode);

            // The comparison ignores case; Russian gets 14 and every other language 16.
            InviteFontSize = languageCode.Equals("ru", StringComparison.OrdinalIgnoreCase) ? 14 : 16;

            // nameof only supplies the base property name; the actual text is resolved by
            // reflection for the chosen language.
            ConsentCopy = GetIcipTranslation(nameof(Resources.DCAConsentDialog.consentBox_Text), languageCode);
            ExpandedConsentCopy = GetIcipTranslation(nameof(Resources.DCAConsentDialog.expandedConsentBox_Text), languageCode);
            WeInvite = GetIcipTranslation(nameof(Resources.DCAConsentDialog.headerLabel_Text), languageCode);
            SeeDetails = GetIcipTranslation(nameof(Resources.DCAConsentDialog.seeDetailsLink_Text), languageCode);
            HideDetailsText = GetIcipTranslation(nameof(Resources.DCAConsentDialog.hideDetailsLink_Text), languageCode);
            Accept = GetIcipTranslation(nameof(Resources.DCAConsentDialog.acceptButton_Text), languageCode);
            Decline = GetIcipTranslation(nameof(Resources.DCAConsentDialog.declineButton_Text), languageCode);

        }

        /// <summary>
        /// The two panels are kept opposite, so exactly one of them is Visible at a time.
        /// </summary>
        void ShowDetails()
        {
            MainContentVisibility = Visibility.Collapsed;
            DetailsVisibility = Visibility.Visible;
        }

        void HideDetails()
        {
            MainContentVisibility = Visibility.Visible;
            DetailsVisibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Looks up a public property by name and reads it with a null target, as a static property
        /// read. A missing property or a non-string value returns null.
        /// </summary>
        static string GetPropertyValue(Type type, string propertyName)
        {
            var propertyInfo = type.GetProperty(propertyName);
            if (propertyInfo == null)
                return null;
            return propertyInfo.GetValue(null) as string;
        }

        /// <summary>
        /// "en" reads the base property directly. Other codes try key_code first, for example
        /// seeDetailsLink_Text_zh_Hant. When no such property exists, the fallback is logged and
        /// the unsuffixed property is used.
        /// </summary>
        string GetIcipTranslation(string key, string languageCode)
        {
            if (languageCode == "en")
            {
                return GetPropertyValue(typeof(Resources.DCAConsentDialog), key);
            }

            var result = GetPropertyValue(typeof(Resources.DCAConsentDialog), key + "_" + languageCode);
            if (result == null)
               _bootstrapper.Engine.Log(LogLevel.Standard, "Falling back to en");
            if (result == null)
            {
                result = GetPropertyValue(typeof(Resources.DCAConsentDialog), key);
            }
            return result;
        }
        /// <summary>
        /// Turns the UI culture into the suffix used by the resource property names. Chinese and
        /// Portuguese are split by full culture name, Vietnamese and Indonesian get fixed suffixes,
        /// and every other language returns its two-letter code unchanged.
        /// </summary>
        static string GetLanguageCode()
        {
            var language = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            if (language == "zh")
            {
                string fullZhCulture = Thread.CurrentThread.CurrentUICulture.Name;
                // Example: zh-TW gives zh_Hant, while a name not listed here, such as zh-Hans-CN,
                // reaches the default and gives zh_Hans.
                switch (fullZhCulture)
                {
                    case "zh-Hans":
                    case "zh":
                    case "zh-CN":
                    case "zh-SG":
                        return "zh_Hans";

                    case "zh-Hant":
                    case "zh-HK":
                    case "zh-MO":
                    case "zh-TW":
                        return "zh_Hant";

                    default:
                        return "zh_Hans";
                }
            }

            if (language == "pt")
            {
                string fullPtCulture = Thread.CurrentThread.CurrentUICulture.Name;
                // Only pt-PT, pt-CH and pt-LU map to pt_PT; pt-BR and any other Portuguese culture
                // map to pt_BR.
                switch (fullPtCulture)
                {
                    case "pt-PT":
                    case "pt-CH":
                    case "pt-LU":
                        return "pt_PT";

                    case "pt-BR":
                        return "pt_BR";

                    default:
                        return "pt_BR";
                }
            }

            if (language == "vi")
            {
                return "vi_VT";
            }

            if (language == "id")
            {
                return "id_ID";
            }
            return language;
        }
    }
}
