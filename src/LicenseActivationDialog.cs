/*
 * Collects a licence key in a modal Eto dialog and passes the trimmed text to
 * Licensing.ActivateAsync, which stores a granted licence and marks the plug-in activated. The
 * Activate button stays disabled while the request runs. A grant closes the dialog with Ok, while
 * a refusal or an unreachable server leaves it open behind an error box. Any other way out reports
 * Cancel.
 */
using System;
using Eto.Forms;

namespace App.Layers
{
    /// <summary>
    /// Asks for a licence key and activates it with the licence server. Closes with Ok once granted.
    /// </summary>
    public sealed class LicenseActivationDialog : Dialog<DialogResult>
    {
        private readonly TextBox keyBox = new TextBox { Width = 260 };
        private readonly Button activateButton = new Button { Text = "Activate" };
        private readonly Button cancelButton = new Button { Text = "Cancel" };

        public LicenseActivationDialog()
        {
            this.Title = "Activate Katzz";
            this.Padding = 10;
            this.Resizable = false;
            this.Result = DialogResult.Cancel;
            this.DefaultButton = this.activateButton;
            this.AbortButton = this.cancelButton;

            this.activateButton.Click += this.OnActivateClick;
            this.cancelButton.Click += (sender, e) => this.Close(DialogResult.Cancel);

            this.Content = new StackLayout
            {
                Spacing = 8,
                Items =
                {
                    new Label { Text = "License key" },
                    this.keyBox,
                    new StackLayout { Orientation = Orientation.Horizontal, Spacing = 5, Items = { this.activateButton, this.cancelButton } }
                }
            };
        }

        private async void OnActivateClick(object sender, EventArgs e)
        {
            this.activateButton.Enabled = false;
            // ConfigureAwait(false) lets the rest run off the UI thread, so the controls are
            // touched only inside the invoked lambda; an empty key box gives a null key, which the
            // request sends as an empty key.
            bool granted = await Licensing.ActivateAsync(this.keyBox.Text?.Trim()).ConfigureAwait(false);

            // The answer is handled on Eto's UI loop, which runs while the dialog is modal.
            Application.Instance.AsyncInvoke(() =>
            {
                this.activateButton.Enabled = true;
                if (granted)
                {
                    this.Close(DialogResult.Ok);
                    return;
                }
                MessageBox.Show(this, "The license server refused this key.", Messages.ErrorTitle(), MessageBoxType.Error);
            });
        }
    }
}
