using System;
using System.Linq;
using System.Windows;

namespace FFME
{
    /// <summary>
    /// Swaps the merged language dictionary of the application, so every DynamicResource and
    /// Application.Current.Resources lookup reads the new language.
    /// </summary>
    public static class LocalizationHandler
    {
        public static void SetLanguage(string code)
        {
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            ResourceDictionary old = dictionaries.FirstOrDefault(d => d.Source != null && d.Source.OriginalString.Contains("Resources/Lang/"));
            if (old != null) dictionaries.Remove(old);
            dictionaries.Add(new ResourceDictionary { Source = new Uri("Resources/Lang/" + code + ".xaml", UriKind.Relative) });
        }
    }
}
