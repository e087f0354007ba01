/*
 * Looks up localized text in the app's main resource map, and button styles in the
 * ButtonStyle.xaml theme dictionary.
 */
using Windows.ApplicationModel.Resources.Core;

namespace RennoRen.Helper;

/***
 * 资源帮助类，用于获取资源文件中指定标识对应的文案
 * 
 */
public class ResourcesHelper
{
    /*
     * 获取指定资源标识对应的文案
     * str 指定的资源标识
     */
    public static string Resources(string str)
    {
        return ResourceManager.Current.MainResourceMap.GetValue(str).ValueAsString;
    }

    /// <summary>
    /// The dictionary is loaded again on every call; a missing key or a non-Style value yields a
    /// new empty Style rather than null.
    /// </summary>
    public static System.Windows.Style GetButtonStyle(String str)
    {
        System.Windows.ResourceDictionary dicotionary = new System.Windows.ResourceDictionary()
        {
            Source = new System.Uri("pack://application:,,,/Themes/Styles/ButtonStyle.xaml", UriKind.RelativeOrAbsolute)
        };

        if (dicotionary.Contains(str))
        {
            if (dicotionary[str] is System.Windows.Style)
            {
                return dicotionary[str] as System.Windows.Style;
            }   
            else
            {
                return new System.Windows.Style();
            }
        }
        else
        {
            return new System.Windows.Style();
        }

        
    }



}
