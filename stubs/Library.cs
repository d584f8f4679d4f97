// Stand-in for the host client's libraries (PELDEBEX.Library.*), which are not available: the
// message box, string helpers, entity type names, phone number parsing and the worker that runs
// behind a progress window.
using System;
using System.Drawing;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using PELDEBEX.ServerCluster.Common;

namespace PELDEBEX.Library.FormLibrary
{
    public static class PELDEBEXMessageBox
    {
        public static DialogResult Show(string text)
        {
            return MessageBox.Show(text);
        }

        public static DialogResult Show(string text, string caption)
        {
            return MessageBox.Show(text, caption);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }

    /// <summary>
    /// Runs _Run on a worker thread, beside a progress window with a Cancel button that sets
    /// IfCancel. The window is the worker's, so that one thread alone shows the run's windows:
    /// the caller only keeps its own windows serviced until the run ends, and the owner, being
    /// the caller's, does not own the window. What _Run throws reaches Run's caller.
    /// </summary>
    public abstract class AsyncWorker<TParam, TResult>
    {
        private ProgressWindow m_window;
        private volatile bool m_ifCancel;

        protected bool IfCancel
        {
            get { return m_ifCancel; }
        }

        protected abstract TResult _Run(TParam param);

        /// <summary>
        /// Shows the progress, then lets the window handle what is waiting, such as a Cancel click.
        /// </summary>
        protected void OnWorkerProgress(int value, int maximum, string message)
        {
            m_window.ShowProgress(value, maximum, message);
            Application.DoEvents();
        }

        public TResult Run(TParam param, bool showProgress, bool canCancel, Form owner)
        {
            TResult result = default(TResult);
            ExceptionDispatchInfo error = null;
            Thread thread = new Thread(() =>
                {
                    using (m_window = new ProgressWindow())
                    {
                        m_window.m_cmdCancel.Enabled = canCancel;
                        m_window.m_cmdCancel.Click += delegate { m_ifCancel = true; };
                        if (showProgress) m_window.Show();
                        try
                        {
                            result = _Run(param);
                        }
                        catch (Exception e)
                        {
                            error = ExceptionDispatchInfo.Capture(e);
                        }
                    }
                });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            while (!thread.Join(50)) Application.DoEvents();
            if (error != null) error.Throw();
            return result;
        }
    }

    internal class ProgressWindow : Form
    {
        internal readonly Button m_cmdCancel = new Button { Name = "m_cmdCancel", Text = "Cancel", Dock = DockStyle.Bottom };
        private readonly ProgressBar m_barProgress = new ProgressBar { Dock = DockStyle.Top };
        private readonly Label m_lblMessage = new Label { Dock = DockStyle.Top };

        public ProgressWindow()
        {
            Name = "ProgressWindow";
            ClientSize = new Size(320, 80);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            ControlBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.AddRange(new Control[] { m_cmdCancel, m_lblMessage, m_barProgress });
        }

        public void ShowProgress(int value, int maximum, string message)
        {
            m_barProgress.Maximum = maximum;
            m_barProgress.Value = Math.Min(value, maximum);
            m_lblMessage.Text = message;
        }
    }
}

namespace PELDEBEX.Library.CommonLibrary
{
    public static class Format
    {
        public static string[] filterEmptyString(string[] values)
        {
            return Array.FindAll(values, v => !string.IsNullOrEmpty(v));
        }

        public static string capFirstLetter(string value)
        {
            return string.IsNullOrEmpty(value) ? value : char.ToUpper(value[0]) + value.Substring(1);
        }
    }
}

namespace PELDEBEX.Library.ClientLibrary
{
    public static class Entity
    {
        /// <summary>
        /// The name of an entity type as the client shows it: one or many, capitalised or not.
        /// </summary>
        public static string GetCurrentEntityName(EntityType entityType, bool singular, bool capitalised)
        {
            string name;
            switch (entityType)
            {
                case EntityType.ContactEntity:
                case EntityType.Account: name = "contact"; break;
                case EntityType.CompanyEntity:
                case EntityType.Company: name = "company"; break;
                case EntityType.CaseEntity: name = "case"; break;
                case EntityType.UserEntity: name = "user"; break;
                default: name = "sub-contact"; break;
            }
            if (!singular) name = name.EndsWith("y") ? name.Substring(0, name.Length - 1) + "ies" : name + "s";
            return capitalised ? CommonLibrary.Format.capFirstLetter(name) : name;
        }
    }

    public static class PhoneNumber
    {
        /// <summary>
        /// Takes the digits of a raw number: the last seven are the number, any before them the
        /// area code.
        /// </summary>
        public static ServerCluster.Property.PhoneNumber ParsePhoneNumber(string phoneNumber)
        {
            string digits = Digits(phoneNumber);
            int split = Math.Max(0, digits.Length - 7);
            return new ServerCluster.Property.PhoneNumber { AreaCode = digits.Substring(0, split), Number = digits.Substring(split) };
        }

        internal static string Digits(string phoneNumber)
        {
            return new string((phoneNumber ?? "").Where(char.IsDigit).ToArray());
        }
    }
}
