/*
 * Switches the interface language at runtime. Each button passes a relative path to a language
 * resource file into ChangeLanguage, which puts that dictionary in the first slot of the
 * application's merged dictionaries and then hides this control.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace IXVONO.Black
{
    public partial class LanguageControl : UserControl
    {
        public LanguageControl()
        {
            InitializeComponent();
        }

        private void btnEnglish_Click(object sender, RoutedEventArgs e)
        {
             ChangeLanguage("Configs\\Languages\\Interface_en.xaml");
        }

        private void btnSpanish_Click(object sender, RoutedEventArgs e)
        {
            ChangeLanguage("Configs\\Languages\\Interface_es_la.xaml");
        }

        private void btnJapanese_Click(object sender, RoutedEventArgs e)
        {
            ChangeLanguage("Configs\\Languages\\Interface_jp.xaml");
        }

        private void ChangeLanguage(string languageFile)
        {
            ResourceDictionary d = new ResourceDictionary();
            d.Source = new Uri(languageFile, UriKind.Relative);
            // The code expects slot 0 to hold the current language dictionary, and RemoveAt throws
            // if the list is empty. Removing before inserting keeps the count the same, so the
            // other dictionaries stay at their positions.
            Application.Current.Resources.MergedDictionaries.RemoveAt(0);
            Application.Current.Resources.MergedDictionaries.Insert(0, d);
            Visibility = Visibility.Hidden;
        }

        private void btnFrench_Click(object sender, RoutedEventArgs e)
        {
            ChangeLanguage("Configs\\Languages\\Interface_fr_ca.xaml");
        }

        private void btnPortuguese_Click(object sender, RoutedEventArgs e)
        {
            ChangeLanguage("Configs\\Languages\\Interface_pt_br.xaml");
        }
    }
}
