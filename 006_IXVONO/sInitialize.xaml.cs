using System;
using System.Runtime.CompilerServices;
using System.Windows;
using IXVONO.Black.Configs;
using WebProviders;

namespace IXVONO
{
    /// <summary>
    /// The start screen (App.xaml's StartupUri). Once it shows, it loads the default language, the
    /// settings and the catalogues, opens the kiosk window and closes itself.
    /// </summary>
    public partial class sInitialize : Window
    {
        public sInitialize()
        {
            InitializeComponent();
            ContentRendered += sInitialize_ContentRendered;
        }

        void sInitialize_ContentRendered(object sender, EventArgs e)
        {
            // LanguageControl swaps the dictionary at index 0 for the chosen language; the screens
            // look their texts up in it from their constructors on.
            ResourceDictionary d = new ResourceDictionary();
            d.Source = new Uri("Configs\\Languages\\Interface_en.xaml", UriKind.Relative);
            Application.Current.Resources.MergedDictionaries.Insert(0, d);

            // Settings and Commands read Configs\Settings.xml now, so a faulty file stops the
            // start and not a customer's session.
            RuntimeHelpers.RunClassConstructor(typeof(Settings).TypeHandle);
            RuntimeHelpers.RunClassConstructor(typeof(Commands).TypeHandle);

            // Fills the catalogues; they are appended to, so this happens once.
            new Globals();

            // Loads the web-album plug-ins from the WebProviders folder.
            if (Commands.AllowSocialSites)
            {
                webProviders providers = webProviders.Instance;
            }

            MainWindow mw = new MainWindow();
            Application.Current.MainWindow = mw;
            mw.Show();
            Close();
        }
    }
}
