using System.Windows;
using System.Windows.Media;

namespace BranoVo.Common
{
    /// <summary>
    /// Puts the window colours of the theme chosen in JALVERASettings.ini
    /// ([General Settings] Theme = dark or light) into the application resources.
    /// </summary>
    public class ThemeListener
    {
        private static readonly ThemeListener instance = new ThemeListener();

        public static ThemeListener GetInstance
        {
            get { return instance; }
        }

        private ThemeListener()
        { }

        public void ApplyThemeFromIni()
        {
            IniFile objIni = new IniFile("JALVERASettings.ini");
            bool bDark = objIni.Read("Theme", "General Settings").Trim().ToLower() == "dark";

            Application.Current.Resources["WindowBackground"] = new SolidColorBrush(bDark ? Color.FromRgb(0x1F, 0x1F, 0x1F) : Colors.White);
            Application.Current.Resources["WindowForeground"] = new SolidColorBrush(bDark ? Colors.White : Color.FromRgb(0x1F, 0x1F, 0x1F));
            Application.Current.Resources["ButtonBackground"] = new SolidColorBrush(bDark ? Color.FromRgb(0x3A, 0x3A, 0x3A) : Color.FromRgb(0xE6, 0xE6, 0xE6));
        }
    }
}
