/*
 * Shows a print preview of a RadGridView in a document viewer and lets the user change the page
 * layout or subtitle, print, or email the preview as a PDF. The constructor stores the grid, mode,
 * titles and paths, then wires handlers onto controls found inside the viewer's template. Each
 * layout or subtitle change calls the grid's RefreshPrintPreview with the shared previewMode,
 * title, subtitle and templateName fields. The email path converts the XPS file at
 * printPreviewFilePath to a PDF in tempDirPath with PdfSharp's XpsConverter, asks for recipients,
 * and sends it through an SmtpClient configured from the global settings.
 */
using System;
using System.Net.Mail;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Threading;
using System.Net;
using IO = System.IO;
using PdfSharp.Xps;
using NLog;
using Telerik.Windows.Controls;

namespace GARLALIX
{
    public partial class PrintPreviewWnd : PreviewWnd
    {
        /// <summary>
        /// Current page layout, changed by the layout combo box and passed to every refresh and to
        /// Print.
        /// </summary>
        public BRADEVAN.PageMode previewMode;
        public RadGridView gridToPrint;
        public string title;
        public string subtitle;
        /// <summary>
        /// tempDirPath is joined to the file name by plain concatenation in btnEmail_Click, so it
        /// must end with a directory separator; printPreviewFilePath is the XPS file that gets
        /// converted to PDF.
        /// </summary>
        public string tempDirPath, printPreviewFilePath;
        /// <summary>
        /// May be null; it is passed unchanged to Print and RefreshPrintPreview and written into
        /// the email log entry.
        /// </summary>
        public string templateName;

        public PrintPreviewWnd(RadGridView grid, BRADEVAN.PageMode pageMode, string title, string subtitle, string tempDirPath, string printPreviewFilePath, string templateName = null)
        {
            InitializeComponent();

            this.gridToPrint = grid;
            this.previewMode = pageMode;
            this.title = title;
            this.subtitle = subtitle;
            this.tempDirPath = tempDirPath;
            this.printPreviewFilePath = printPreviewFilePath;
            this.templateName = templateName;

            // Builds the viewer's template now so the FindName lookups below can find the toolbar
            // controls; without it they return null and the member access on the cast throws.
            prnDocumentViewer.ApplyTemplate();
            (prnDocumentViewer.Template.FindName("btnSubtitle", prnDocumentViewer) as Button).Click += btnSubtitle_Click;
            (prnDocumentViewer.Template.FindName("cboLayout", prnDocumentViewer) as RadComboBox).SelectionChanged += cboLayout_SelectionChanged;
            (prnDocumentViewer.Template.FindName("cboLayout", prnDocumentViewer) as RadComboBox).SelectedValue = (byte)pageMode;
            (prnDocumentViewer.Template.FindName("btnEmail", prnDocumentViewer) as Button).Click += btnEmail_Click;
            (prnDocumentViewer.Template.FindName("btnClose", prnDocumentViewer) as Button).Click += btnClose_Click;

            Closed += PrintPreviewWnd_Closed;

            this.Title = "Print Preview";
            // Used only when the tooltip is a non-blank string, e.g. tooltip "Freezer log" gives
            // the title "Print Preview of Freezer log".
            if (!string.IsNullOrWhiteSpace(this.gridToPrint.ToolTip as string))
                this.Title = this.Title + " of " + gridToPrint.ToolTip.ToString();

            // The preview takes the main window's maximized state, or otherwise its exact size and
            // position.
            if (Application.Current.MainWindow.WindowState == WindowState.Maximized)
                WindowState = WindowState.Maximized;
            else
            {
                this.Width = Application.Current.MainWindow.Width;
                this.Height = Application.Current.MainWindow.Height;
                this.Left = Application.Current.MainWindow.Left;
                this.Top = Application.Current.MainWindow.Top;
            }

            prnDocumentViewer.FitToWidth();

            // Scaling applies only above 1.0 and is centred on the template grid.
            if(BRADEVAN.Repository.Instance.GlobalSettings.AppScale > 1.0f)
            {
                ScaleTransform st = new ScaleTransform(BRADEVAN.Repository.Instance.GlobalSettings.AppScale, BRADEVAN.Repository.Instance.GlobalSettings.AppScale, 0.5, 0.5);
                (prnDocumentViewer.Template.FindName("templateGrid", prnDocumentViewer) as Grid).LayoutTransform = st;
            }

        }


        /// <summary>
        /// If the main window was minimized while the preview was open, it is restored so closing
        /// the preview does not leave the application minimized.
        /// </summary>
        private void PrintPreviewWnd_Closed(object sender, EventArgs e)
        {
            if (Application.Current.MainWindow.WindowState == WindowState.Minimized)
                Application.Current.MainWindow.WindowState = WindowState.Normal;
        }

        /// <summary>
        /// The window closes only when Print returns true; with no grid or a false result the
        /// preview stays open.
        /// </summary>
        private void CommandBinding_PreviewExecuted(object sender, ExecutedRoutedEventArgs e)
        {
            if (gridToPrint != null && gridToPrint.Print(previewMode, this.title, this.subtitle, true, this.templateName))
                this.Close();
        }


        private void CommandBinding_Executed(object sender, ExecutedRoutedEventArgs e)
        {

        }

        /// <summary>
        /// The dialog reads the current subtitle from this window as its owner; on cancel neither
        /// the subtitle nor the preview changes.
        /// </summary>
        private void btnSubtitle_Click(object sender, RoutedEventArgs e)
        {
            PrintTitleDialog dialog = new PrintTitleDialog(this);

            if (dialog.ShowDialog(this) == true)
            {
                this.subtitle = dialog.Subtitle;
                this.gridToPrint.RefreshPrintPreview(previewMode, prnDocumentViewer, this.title, this.subtitle, this.templateName);
            }
        }

        /// <summary>
        /// Values "0" to "3" map to the four page modes; any other value leaves previewMode as it
        /// was, but the preview is still regenerated.
        /// </summary>
        void cboLayout_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RadComboBox cbo = sender as RadComboBox;

            if (cbo == null || cbo.SelectedValue == null)
                return;

            switch (cbo.SelectedValue.ToString())
            {
                case "0":
                    this.previewMode = BRADEVAN.PageMode.Portrait;
                    break;

                case "1":
                    this.previewMode = BRADEVAN.PageMode.Landscape;
                    break;

                case "2":
                    this.previewMode = BRADEVAN.PageMode.Border;
                    break;

                case "3":
                    this.previewMode = BRADEVAN.PageMode.PortraitBorder;
                    break;


            }

            cbo.IsDropDownOpen = false;
            gridToPrint.RefreshPrintPreview(previewMode, prnDocumentViewer, this.title, this.subtitle, this.templateName);
        }

        private void btnEmail_Click(object sender, RoutedEventArgs e)
        {
            //Make sure email account is there
            if (string.IsNullOrWhiteSpace(BRADEVAN.Repository.Instance.GlobalSettings.EmailAccount))
            {
                MyMessageBox.Show("You must first configure your source Email Account before you can send emails. Visit the Email Account section of Reports → [gear icon] tab.", "Unable to Send", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // The window closes after a failed conversion or after any send attempt, successful or
            // not; only cancelling the address dialog returns early and keeps it open.
            bool err = false;

            // The cleaned subtitle is used both in the PDF file name and in the email subject.
            string fixedSubtitle = subtitle.ReplaceInvalidFileNameChars("");
            // The time uses the 12-hour "hh" without AM/PM, so two exports twelve hours apart on
            // the same day produce the same name, and the existence check below deletes the
            // earlier file.
            var pdfFilePath = tempDirPath + fixedSubtitle + "_" 
                        + DateTime.Now.ToString("yyyy-MM-dd_hhmmss") + ".pdf";

            if (File.Exists(pdfFilePath))
                File.Delete(pdfFilePath);

            try
            {
                // Any conversion exception is caught below, shown to the user and logged at Trace
                // level, and no email is attempted.
                XpsConverter.Convert(printPreviewFilePath, pdfFilePath, 0);
            }
            catch(Exception x)
            {
                err = true;
                MyMessageBox.Show("A problem occurred creating the PDF.  Please close any other applications/documents and try again.", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
                App.Logger.Log(LogLevel.Trace, x.ToString());
            }

            if (!err)
            {
                string email;
                // Cancelling this dialog returns from the handler before the window is closed.
                var win = new EmailAddressWnd(true, null, "Destination Email", "report", false);
                win.ShowDialog(Application.Current.MainWindow);
                if (win.DialogResult == true)
                    email = win.EmailAddress;
                else return;


                MailMessage msg = new MailMessage();
                // Server, port and SSL come from the global settings; delivery is direct over the
                // network.
                SmtpClient client = new SmtpClient(BRADEVAN.Repository.Instance.GlobalSettings.EmailServer);

                client.Port = BRADEVAN.Repository.Instance.GlobalSettings.EmailPort;
                client.EnableSsl = BRADEVAN.Repository.Instance.GlobalSettings.UseSsl;
                client.DeliveryMethod = SmtpDeliveryMethod.Network;
                msg.From = new MailAddress(BRADEVAN.Repository.Instance.GlobalSettings.EmailAccount);

                // When Windows credentials are not used, the credentials are built from the
                // IconBytes1 and IconBytes2 settings.
                client.UseDefaultCredentials = BRADEVAN.Repository.Instance.GlobalSettings.UseWindowsCredentials;
                if (client.UseDefaultCredentials == false)
                    client.Credentials = new NetworkCredential(BRADEVAN.Repository.Instance.GlobalSettings.IconBytes1, BRADEVAN.Repository.Instance.GlobalSettings.IconBytes2);

                // Turns the entered text into a list of addresses, each of which is added to the
                // To list.
                List <MailAddress> _mailAddresses = TempsPage.GetMailToAddresses(email);

                for (int i = 0; i < _mailAddresses.Count; ++i)
                    msg.To.Add(_mailAddresses[i]);

                msg.Subject = "Temp-Taker Report: " + fixedSubtitle;
                StringBuilder sb = new StringBuilder();
                sb.AppendLine("Custom report sent from Temp-Taker®.");                
                sb.AppendLine();
                sb.AppendLine("For product information, visit www.mivoto.com.");
                msg.Body = sb.ToString();


                Attachment a = new Attachment(pdfFilePath);
                msg.Attachments.Add(a);
                try
                {
                    // Sent synchronously on the UI thread; any failure is shown and logged, and
                    // the finally block disposes the client and the message, which also disposes
                    // the attachment.
                    client.Send(msg);

                    App.Logger.Log(LogLevel.Trace, templateName + " report email sent from Print Preview Window. Subtitle: " + fixedSubtitle);
                    MyMessageBox.Show("Email successfully sent.", "Email Report", MessageBoxButton.OK);
                }
                catch (Exception x)
                {
                    MyMessageBox.Show("An error occurred attempting to send email and the message was not delivered. Verify your settings in the Email Account section of Reports → [gear icon] tab..", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    App.Logger.Log(LogLevel.Trace, "An error occurred attempting to email a custom report from Print Preview Window: " + x.ToString());
                }
                finally
                {
                    client.Dispose();
                    msg.Dispose();
                }
            }


            //no need to doc.regenerate after email action

            this.Close();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Clamps val to the range, checking the minimum first, e.g. constrain(5, 0, 3) returns 3
        /// and constrain(-1, 0, 3) returns 0.
        /// </summary>
        private static double constrain(double val, double val_min, double val_max)
        {
            if (val < val_min)
                return val_min;
            if (val > val_max)
                return val_max;
            return val;
        }

        /// <summary>
        /// Swaps in a new grid and regenerates the preview with the current mode, title, subtitle
        /// and template.
        /// </summary>
        public void RefreshWindow(RadGridView grid)
        {
            this.gridToPrint = grid;
            grid.RefreshPrintPreview(previewMode, prnDocumentViewer, this.title, this.subtitle, this.templateName);
        }



    }
}
