/*
 * A broadcast receiver reacts to boot-type intents and, if the autoRun preference is set, starts
 * BaseForm as a new task. It acts at most once per process, unless the preference could not be
 * read.
 */
using Android.App;
using Android.Content;
using Android.Widget;
using AndroidX.Preference;
using Alnotor;
using Alnotor.Warehouse.Compact;
using System;

namespace Alnotor.Warehouse.Compact
{
	[BroadcastReceiver(Name = "alnotor.warehouse.compact.StartupReceiver", DirectBootAware = true, Exported = true)]
	[IntentFilter(new string[] {
			"android.intent.action.BOOT_COMPLETED",
			"android.intent.action.LOCKED_BOOT_COMPLETED",
			"android.intent.action.REBOOT",
			"android.intent.action.QUICKBOOT_POWERON",//nexus
			"com.htc.intent.action.QUICKBOOT_POWERON",//htc
			"android.intent.action.REBOOT_COMPLETED"
		})]
	public class StartupReceiver : BroadcastReceiver
	{
        // Several of the filtered boot actions can arrive for one boot; this flag makes only the
        // first one act.
        static bool bootedUp = false;
		public override void OnReceive(Context context, Intent intent)
		{
            if (!bootedUp)
            {
                bootedUp = true;

                if (Common.Context == null)
                    Common.Context = context;

                if (AutoRunSet)
                {
                    Intent startIntent = new Intent(context, typeof(Alnotor.Warehouse.Compact.BaseForm));
                    // NewTask is needed because the activity is started from a receiver context,
                    // not from an activity.
                    startIntent.AddFlags(ActivityFlags.NewTask);
                    context.StartActivity(startIntent);
                }
                else if (autoRunSet == null)
                    bootedUp = false;
            }
		}

        static bool? autoRunSet = null;

		public static bool AutoRunSet
		{
            get
            {
                // The first successful read is cached, and a missing key counts as false. An
                // exception leaves the cache null, and the property then reports false.
                if (autoRunSet == null)
                {
                    try
                    {
                        var prefs = PreferenceManager.GetDefaultSharedPreferences(Common.Context);
                        if (prefs != null)
                            autoRunSet = prefs.GetBoolean("autoRun", false);
                    }
                    catch (System.Exception ex)
                    {
                    }
                }
                return autoRunSet == true;
            }
		}
	}
}
