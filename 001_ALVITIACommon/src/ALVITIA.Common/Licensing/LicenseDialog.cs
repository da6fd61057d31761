/*
 * Shows a fixed-size window with Guard's licensing message and license description, closed by a
 * single button.
 */
using System.Windows.Forms;

namespace ALVITIA.Common.Licensing
{
    /// <summary>
    /// Окно с состоянием лицензии: сообщение и описание лицензии из <see cref="Guard"/>
    /// </summary>
    public class LicenseDialog : Form
    {
        public LicenseDialog()
        {
            Text = "Система лицензирования";
            Width = 400;
            Height = 200;

            var message = new Label { Dock = DockStyle.Fill, Text = Guard.Message + "\n\n" + Guard.LicenseDescription };
            var close = new Button { Text = "Закрыть", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            // Escape also closes the window, and the Cancel result ends a modal ShowDialog.
            CancelButton = close;

            // With the fill label added before the bottom button, the button docks first and the
            // label fills the space left.
            Controls.Add(message);
            Controls.Add(close);
        }
    }
}
