namespace System.Windows.Markup
{
    // What XAML-compiled windows implement (their generated InitializeComponent and Connect).
    public interface IComponentConnector
    {
        void InitializeComponent();

        /// <summary>
        /// Receives each XAML element's connection id with the object created for it.
        /// </summary>
        void Connect(int connectionId, object target);
    }
}
