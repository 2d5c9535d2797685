/*
 * Loads the UI languages listed in an XML file into a singleton observable collection and tracks
 * which one is the default and which is selected. Each child of supported_langs becomes a
 * SupportedLang read from its iso_name, icon, default and langincluded children. Only entries with
 * langincluded true are added to the collection, though any entry can become the default or the
 * selected one. Selecting a language pushes it to the collection's SelectedLang, which raises
 * LanguageChanged. In the designer a single en-US placeholder is used instead of the file.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Globalization;
using System.IO;
using System.ComponentModel;
using NLog;
using System.Xml;
using System.Xml.XPath;

namespace TorteNia.Classes.Langs
{
    public class SupportedLang : INotifyPropertyChanged
    {
        private SupportedLangs parent;

        public event PropertyChangedEventHandler PropertyChanged;

        private void PropChanged(String name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }

        private CultureInfo ci;
        private FileInfo iconFile;
        private bool selected;
        private bool defaultLang;

        private Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Design-time placeholder: fixed to en-US and marked both default and selected.
        /// </summary>
        protected internal SupportedLang(SupportedLangs parent)
        {
            this.selected = true;
            this.defaultLang = true;
            this.ci = new CultureInfo("en-US");
        }

        /// <summary>
        /// Every child element is optional: a missing iso_name leaves CultureInfo null and a
        /// missing icon leaves IconFile null. Convert.ToBoolean accepts "true" or "false" in any
        /// case and throws FormatException for anything else, such as "1". Any exception is logged
        /// as fatal and rethrown, which aborts loading the whole list.
        /// </summary>
        protected internal SupportedLang(SupportedLangs parent, XPathNavigator xNav)
        {
            try
            {
                log.Debug("Loading SupportedLang: " + xNav.Value);
                this.parent = parent;

                XPathNodeIterator xIt = null;

                xIt = xNav.Select("iso_name");
                if (xIt.MoveNext())
                {
                    ci = new CultureInfo(xIt.Current.Value);
                }

                xIt = xNav.Select("icon");
                if (xIt.MoveNext())
                {
                    iconFile = new FileInfo(xIt.Current.Value);
                    bool b = iconFile.Exists;
                }

                // Only a default entry starts out selected; every other entry begins unselected.
                xIt = xNav.Select("default");
                if (xIt.MoveNext())
                {
                    defaultLang = Convert.ToBoolean(xIt.Current.Value);
                    if (defaultLang)
                        selected = true;
                }

                // A missing langincluded leaves Enabled false, so the entry is not added to the
                // collection.
                xIt = xNav.Select("langincluded");
                if (xIt.MoveNext())
                {
                    Enabled = Convert.ToBoolean(xIt.Current.Value);
                }

                log.Debug("Completed loading SupportedLang {0} {1}.", ci?.EnglishName, ci?.NativeName);
            }
            catch (Exception ex)
            {
                log.Fatal("Error loading SupportedLang {0}. Error: {1}.", ci?.EnglishName, ex.Message);
                throw ex;
            }
        }

        #region Properties
        public CultureInfo CultureInfo
        {
            get { return ci; }
        }

        public FileInfo IconFile
        {
            get { return iconFile; }
        }

        public bool Selected
        {
            get { return selected; }
            // Only a true value reaches the parent, making this item SelectedLang and firing
            // LanguageChanged. A false value changes this item alone, and selecting one item does
            // not clear the other items' flags.
            set
            {
                selected = value;
                if (selected) parent.SelectedLang = this;
                PropChanged("Selected");
            }
        }

        public bool Default
        {
            get { return defaultLang; }
        }

        public bool Enabled
        {
            get;
            private set;
        }


        #endregion
    }

    public class SupportedLangs : ObservableCollection<SupportedLang>, INotifyPropertyChanged
    {
        private static Object syncRoot = new Object();

        private static volatile SupportedLangs instance;

        public const String FILENAME = @"./Res/supported_langs.xml";
        private FileInfo file;
        private SupportedLang defaultLang;
        private SupportedLang selectedLang;
        private Logger log = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Outside the designer the file must exist relative to the working directory, or
        /// FileNotFoundException is logged and rethrown. Because the exception leaves the
        /// constructor, Instance stays null and the next access tries again.
        /// </summary>
        private SupportedLangs()
        {
            if (DesignerProperties.GetIsInDesignMode(new DependencyObject()))
            {
                SupportedLang lang = new SupportedLang(this);
                this.Add(lang);
                this.defaultLang = lang;
                this.selectedLang = lang;
            }
            else
            {
                try
                {
                    log.Debug("Loading SupportedLangs from file: " + FILENAME);
                    this.file = new FileInfo(SupportedLangs.FILENAME);
                    if (!file.Exists)
                        throw new FileNotFoundException("File does not exists", file.FullName);

                    Load();
                }
                catch (Exception ex)
                {
                    log.Fatal("SupportedLangs could not load. Error: {0}.", ex.Message);
                    throw ex;
                }
            }
        }

        public static SupportedLangs Instance
        {
            get
            {
                if (instance == null)
                {
                    lock (syncRoot)
                    {
                        if (instance == null)
                            instance = new SupportedLangs();
                    }
                }

                return instance;
            }
        }

        #region Properties

        public SupportedLang DefaultLang
        {
            get { return defaultLang; }
        }

        public SupportedLang SelectedLang
        {
            get { return selectedLang; }
            // Raises LanguageChanged with the new value on every assignment, even when it equals
            // the current one.
            set
            {
                this.selectedLang = value;

                if (LanguageChanged != null)
                {
                    LanguageChanged(selectedLang);
                }
            }
        }

        #endregion

        /// <summary>
        /// When several entries are marked default, the last one in file order wins, and the same
        /// holds for selected. Setting the fields here bypasses the SelectedLang setter, so loading
        /// raises no LanguageChanged.
        /// </summary>
        private void Load()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(this.file.FullName);
            XPathNavigator docNav = doc.CreateNavigator();

            XPathNodeIterator it = docNav.Select("/supported_langs/*");
            while (it.MoveNext())
            {
                SupportedLang l = new SupportedLang(this, it.Current);

                if (l.Default)
                    this.defaultLang = l;

                if (l.Selected)
                    this.selectedLang = l;

                if (l.Enabled)
                    Add(l);
            }
        }

        /// <summary>
        /// Goes through SupportedLang.Selected so that LanguageChanged fires. It throws
        /// NullReferenceException when no entry in the file was marked default.
        /// </summary>
        public void ChangeToDefaultLanguage()
        {
            DefaultLang.Selected = true;
        }

        public event OnLanguageChanged LanguageChanged;
    }
}
