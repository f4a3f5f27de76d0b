/*
 * Builds the app's only window around MainPage and, when that window is destroyed, flushes the
 * shared static Principal held in Pr.
 */
using CD.Services;

namespace SYSATIX
{
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Warning", "IDE0060:Remova o parâmetro não usado", Justification = "<pendente>")]
    [global::System.Diagnostics.CodeAnalysis.SuppressMessage("Design", "CA1052:O tipo de hóspede deve ser estático", Justification = "<pendente>")]
    public partial class App : Microsoft.Maui.Controls.Application
    {
        public static Principal Pr;
        public App()
        {
            this.InitializeComponent();
        }

        protected override Microsoft.Maui.Controls.Window CreateWindow(IActivationState? activationState)
        {
            var window = new Window(new MainPage()) { Title = "Contador Digital" };

            // Encerrar processos e threads quando a janela for fechada
            window.Destroying += (s, e) =>
            {
                // The null-conditional call skips the flush when Pr is still null, so closing the
                // window before Pr is assigned throws nothing.
                Pr?.Flush();
            };

            return window;
        }
    }
}
