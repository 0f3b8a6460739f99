/*
 * Lets tests run code that shows modal message boxes with no one at the keyboard. A background
 * thread polls Application.OpenForms every 20 ms and takes any visible form with a private
 * msgbox_text field. It keeps the form's text and closes the form on the form's own thread.
 * Dispose stops and joins the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace nconv21.Tests
{
    /// <summary>
    /// Answers, from a background thread, the message boxes shown while it is open: in turn with the
    /// answers given, then with OK. Keeps their texts.
    /// </summary>
    internal sealed class MessageBoxAnswers : IDisposable
    {
        public readonly List<string> Texts = new List<string>();

        /// <summary>
        /// Dequeued in the order the boxes appear; once the queue is empty, every further box gets
        /// OK.
        /// </summary>
        private readonly Queue<DialogResult> m_queAnswers;
        private readonly Thread m_thread;
        /// <summary>
        /// Volatile so that the polling loop sees the write made by Dispose.
        /// </summary>
        private volatile bool m_bStop;

        public MessageBoxAnswers(params DialogResult[] aAnswers)
        {
            m_queAnswers = new Queue<DialogResult>(aAnswers);
            m_thread = new Thread(Answer);
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public string AllText
        {
            // Locked because the polling thread may add a text while a test reads.
            get { lock (Texts) { return string.Join("\n", Texts); } }
        }

        private void Answer()
        {
            HashSet<Form> setAnswered = new HashSet<Form>();
            while (!m_bStop)
            {
                Form form = null;
                try
                {
                    // OpenForms can change while another thread enumerates it; the catch skips
                    // that poll, and the next one retries.
                    form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && f.IsHandleCreated && !setAnswered.Contains(f));
                }
                catch (InvalidOperationException)
                {
                }
                FieldInfo fieldText = form == null ? null : form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (fieldText != null)
                {
                    // Remembered so that a box still visible while it closes is not answered
                    // twice.
                    setAnswered.Add(form);
                    lock (Texts)
                    {
                        Texts.Add((string)fieldText.GetValue(form));
                    }
                    DialogResult answer = m_queAnswers.Count > 0 ? m_queAnswers.Dequeue() : DialogResult.OK;
                    // The form must be changed on its own thread; setting DialogResult ends the
                    // modal dialog.
                    form.BeginInvoke(new Action(() => form.DialogResult = answer));
                }
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            m_bStop = true;
            // The thread exits within one 20 ms sleep after the flag is set.
            m_thread.Join();
        }
    }
}
