/*
 * Checks for a newer build of the running program and installs it, all on a worker thread. Update
 * takes one path: fetch and parse the XML, compare versions, ask the user, download, swap the
 * files, then restart. The IUpdatable given to the constructor is the only state. Its
 * ContextForm's Invoke is used both to show the question and to call Application.Exit, so both run
 * on that form's thread.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Threading;
using System.Windows.Forms;
using System.Xml;

namespace NorsaRiaUpdate
{
    /// <summary>
    /// Reads &lt;update&gt;&lt;version/&gt;&lt;url/&gt;&lt;description/&gt;&lt;/update&gt; from UpdateXmlLocation and, when
    /// the version is newer than the running assembly's and the user agrees, puts the new exe in
    /// place of the running one (kept as .old), starts it with the arguments OK "message" and
    /// exits. Any failure is logged and nothing is shown.
    /// </summary>
    public class NorsaRiaUpdater
    {
        private readonly IUpdatable applicationInfo;

        public NorsaRiaUpdater(IUpdatable applicationInfo)
        {
            this.applicationInfo = applicationInfo;
        }

        public void DoUpdate()
        {
            new Thread(Update) { IsBackground = true }.Start();
        }

        private void Update()
        {
            try
            {
                var xml = new XmlDocument();
                using (var client = new WebClient())
                {
                    xml.LoadXml(client.DownloadString(applicationInfo.UpdateXmlLocation));
                }
                // A missing node gives null and throws here or on the next lines, as does an
                // unparsable version; the catch logs it and no update is offered.
                var version = new Version(xml.SelectSingleNode("/update/version").InnerText.Trim());
                // A relative url, such as a bare file name, resolves against the XML's own
                // location; an absolute url is used as it is.
                var url = new Uri(applicationInfo.UpdateXmlLocation, xml.SelectSingleNode("/update/url").InnerText.Trim());
                var description = xml.SelectSingleNode("/update/description").InnerText.Trim();
                if (version <= applicationInfo.ApplicationAssembly.GetName().Version)
                {
                    return;
                }

                var form = applicationInfo.ContextForm;
                var question = string.Format(CultureInfo.InvariantCulture, "Este disponibila versiunea {0}:\r\n{1}\r\n\r\nDoriti actualizarea?", version, description);
                var answer = (DialogResult)form.Invoke(new Func<DialogResult>(() => MessageBox.Show(form, question, applicationInfo.ApplicationName, MessageBoxButtons.YesNo, MessageBoxIcon.Question)));
                if (answer != DialogResult.Yes)
                {
                    return;
                }

                var exePath = applicationInfo.ApplicationAssembly.Location;
                var newPath = exePath + ".new";
                var oldPath = exePath + ".old";
                using (var client = new WebClient())
                {
                    // The new file is downloaded beside the exe first, so a failed download leaves
                    // the running file as it was.
                    client.DownloadFile(url, newPath);
                }
                if (File.Exists(oldPath))
                {
                    File.Delete(oldPath);
                }
                // Windows lets a running exe be renamed but not overwritten, so it is moved aside
                // to .old. Any earlier .old is deleted first because File.Move throws when the
                // target exists.
                File.Move(exePath, oldPath);
                File.Move(newPath, exePath);
                var message = string.Format(CultureInfo.InvariantCulture, "{0} a fost actualizat la versiunea {1}. {2}", applicationInfo.ApplicationName, version, description);
                // Double quotes become single quotes so that the message cannot end its quoted
                // argument early.
                Process.Start(exePath, string.Format(CultureInfo.InvariantCulture, "OK \"{0}\"", message.Replace("\"", "'")));
                form.Invoke(new MethodInvoker(Application.Exit));
            }
            catch (Exception ex)
            {
                NorsaRia.Program.Logger.WriteMessage(typeof(NorsaRiaUpdater), "Eroare actualizare", ex);
            }
        }
    }
}
