/*
 * Finds which UI cultures have their own resource set, presents them as a list sorted by
 * upper-cased native name, picks a starting locale and switches the thread's UI culture.
 * ListAvailableLocales scans all cultures once and caches the names. The constructor and GetLocale
 * both read that cache. SetLocale notifies listeners through PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.Resources;

using logi.hidppio;
using OnboardMemoryManager.Models;
using System.Globalization;
using System.Windows;
using System.ComponentModel;
using System.Threading;
using System.Windows.Threading;

namespace OnboardMemoryManager.Controllers
{
    /// <summary>
    /// Name/title pair for one selectable locale; each setter notifies only on a real change.
    /// </summary>
    public class LocaleInfo : Calbelia.ComponentModel.ObservableObject {
        private string _name;
        private string _title; 

        public string Name {
            get { return _name; }
            set {
                if (value != _name) {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }
        public string Title {
            get { return _title; }
            set {
                if (value != _title) {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }
    }
    public class LocalesController
    {
        
        /// <summary>
        /// Filled once by the constructor and sorted by Title.
        /// </summary>
        public readonly List<LocaleInfo> Locales = new List<LocaleInfo>();
        public event PropertyChangedEventHandler PropertyChanged;
        
        private List<string> _availableLocales = null;
        public LocalesController() {
            CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);

            // Each available name is matched to its CultureInfo to obtain its native name. The
            // break stops at the first match, so each locale is added once.
            foreach (string locale in ListAvailableLocales()) {
                foreach (CultureInfo culture in cultures) {
                    if (culture.Name == locale) {
                        Locales.Add(new LocaleInfo {
                            Name = culture.Name,
                            Title = culture.NativeName.ToUpper()
                        });
                        break;
                    }
                }
            }
            // String.Compare without options uses the current culture's ordering.
            Locales.Sort(delegate (LocaleInfo a, LocaleInfo b) {
                return String.Compare(a.Title, b.Title);
            });
        }
        /// <summary>
        /// An exact culture name wins over the language alone. For example, a UI culture of fr-CA
        /// with only "fr" available returns "fr". The method returns null when neither matches.
        /// </summary>
        public String GetLocale() {
            
            string uiCulture = Thread.CurrentThread.CurrentUICulture.Name;
            string lang = Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;

            List<string> availableLocales = ListAvailableLocales();

            
            foreach (string locale in availableLocales) {
                if (locale == uiCulture) {
                    return uiCulture;
                }
            }
            foreach (string locale in availableLocales) {
                if (locale == lang) {
                    return lang;
                }
            }
            return null;
           
        }
        public void SetLocale(String Locale)
        {
            // Constructing CultureInfo with an unknown name throws, and the exception is not
            // caught here.
            CultureInfo culture=new CultureInfo(Locale);
            
            // Only the calling thread's UI culture changes.
            Thread.CurrentThread.CurrentUICulture = culture;
            // The event's property name is the locale string itself, not a property of this class.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Locale));
        }

        public List<string> ListAvailableLocales()
        {
            // The scan runs on the first call only. Later calls return the same list instance, so
            // a caller that edits it changes what every caller sees.
            if (_availableLocales == null) {
                _availableLocales = new List<string>();
                CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures) ;
                ResourceManager rm = new ResourceManager(typeof(Properties.Resources));

                foreach (CultureInfo culture in cultures) {
                    try {
                        /* If a locale does not exist in its parent CultureInfo, say iv does not exist in pl
                           GetResourceSet will return the parent's resource set (default). 
                           Detect cultures that fallback to default resource set by filtering 'iv' locale
                        */
                        if (rm.GetResourceSet(culture, createIfNotExists: true, tryParents: false) != null &&
                            culture.TwoLetterISOLanguageName != "iv") {
                            _availableLocales.Add(culture.Name);
                        }
                    } catch (CultureNotFoundException e) {
                        Console.WriteLine(culture + " is not available or is an invalid culture identifier. " + e.ToString());
                    }
                }
            }
            return _availableLocales;
        }
    }
}
