/*
 * Builds one button per application in the session list, skipping those the configuration filters
 * out, and always adds Exit. Both session results are cleared on every load, so a choice from an
 * earlier showing never survives.
 */
using System;
using System.IO;
using Alnotor.CompactForms;
using Alnotor.Connectivity.CloudLite;
using Alnotor.Infrastructure;

namespace Alnotor.Warehouse.Compact.Infrastructure.AppSelection
{
    /// <summary>
    /// The applications of Session["avaibleApps"] as buttons; the chosen one goes to Session["selectedApp"] (and its
    /// cloud description to Session["selectedAppCloud"]). Closing without a choice ends the program.
    /// </summary>
    public class AppSelectionForm : Form
    {
        protected override void OnLoad()
        {
            Text = LR.Get("Select application");
            FormStack.Session["selectedApp"] = null;
            FormStack.Session["selectedAppCloud"] = null;

            var apps = FormStack.Session["avaibleApps"] as AppInstanceInfoList;
            var count = 0;
            if (apps != null)
            {
                foreach (var app in apps)
                {
                    if (Config.Config.Instance.IsAppFiltered(app))
                    {
                        continue;
                    }

                    // Each foreach iteration has its own app variable in current C#, so every
                    // button selects its own application.
                    AddButton(app.ToString(), () => Select(app));
                    count++;
                }
            }

            // count only counts buttons actually added, so a list whose entries are all filtered
            // out shows the same message as no list.
            if (count == 0)
            {
                AddLabel(LR.Get("No applications are available."));
            }

            AddButton(LR.Get("Exit"), Close);
        }

        private void Select(AppInstanceInfo app)
        {
            FormStack.Session["selectedApp"] = app;
            // A null ConfigurationPath becomes the empty string, so the file is then looked for by
            // its bare relative name.
            var cloudFile = Path.Combine(app.ConfigurationPath ?? "", "CloudLiteBaseInfo.json");
            if (File.Exists(cloudFile))
            {
                // A description that fails to load is only logged; the application stays selected
                // and selectedAppCloud stays null.
                try
                {
                    FormStack.Session["selectedAppCloud"] = CloudLiteInfo.Load(cloudFile);
                }
                catch (Exception ex)
                {
                    Log.Write("CloudLiteInfo.Load " + cloudFile, ex);
                }
            }
            Close();
        }
    }
}
