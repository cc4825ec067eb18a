/*
 * Android service that takes no bindings and only logs the action of each start request it gets.
 * CheckStart is its entry point: it starts the service only when the appSettings flag named by
 * SettingKey is true, and logs any start failure instead of throwing.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;

namespace Alnotor.Warehouse.Compact.Services
{
    /// <summary>
    /// Exchange with other apps through intents; runs when appSettings "intentExchange" is true.
    /// </summary>
    [Service]
    public class ExchangeIntentService : Service
    {
        public const string SettingKey = "intentExchange";

        public static void CheckStart()
        {
            var context = Common.Context;
            var configuration = MainApp.Configuration;
            // A missing context or configuration returns silently, so this can be called before
            // start-up has finished.
            if (context == null || configuration == null || !configuration.AppSettings.GetBoolean(SettingKey))
                return;
            try
            {
                context.StartService(new Intent(context, typeof(ExchangeIntentService)));
            }
            catch (Exception ex)
            {
                Log.Write("ExchangeIntentService.CheckStart", ex);
            }
        }

        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Log.Write("ExchangeIntentService: " + intent?.Action, Log.LogType.Info);
            // Sticky asks Android to recreate the service after it is killed, which can deliver a
            // null intent, hence the ?. on intent.
            return StartCommandResult.Sticky;
        }
    }
}
