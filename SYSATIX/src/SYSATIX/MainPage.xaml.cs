/*
 * Code-behind for the root page that CreateWindow places in the app window; its constructor only
 * loads the page's XAML-defined layout.
 */
namespace SYSATIX
{
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Warning", "IDE0060:Remova o parâmetro não usado", Justification = "<pendente>")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1052:O tipo de hóspede deve ser estático", Justification = "<pendente>")]
    public partial class MainPage : Microsoft.Maui.Controls.ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }
       
    }
}
