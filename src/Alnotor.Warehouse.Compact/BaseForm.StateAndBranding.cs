/*
 * Handles the base activity's lifecycle and look. It saves the open document and the session's ids
 * into a bundle. It releases receivers and ends the process on destroy. It applies a branded logo,
 * a title and the dark theme to the action bar. It also picks plugin settings for each device
 * model. InitPluginIfAvailable reads the manufacturer and model, and may install a key-rewriting
 * strategy or hide the bottom panel. It loads the plugin only when the firmware check passes.
 * CheckTC55IncompatibleFirmware both returns its answer and stores a localized warning in
 * _incompatibleFirmwareMessage.
 */
using System;
using System.Runtime.CompilerServices;

using Android.App;
using Android.Content;
using Android.OS;

using Alnotor.CompactForms;
using Alnotor.Warehouse;
using Alnotor.Warehouse.Compact;
using Alnotor.Warehouse.Compact.Exchanging;

using Java.Lang;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Alnotor.Warehouse.Compact
{
	public partial class BaseForm : MainActivity, Java.Lang.Thread.IUncaughtExceptionHandler
	{

		private static void SaveInstanceState(Bundle outState)
		{
			// Nothing is written unless an action session with a document is active, and each id
			// below is added only when its value exists, so any key may be absent from the bundle.
			if (ActionSession.ActiveSession != null && ActionSession.ActiveSession.Document != null)
			{
				Document document = ActionSession.ActiveSession.Document;

				// Documents of a virtual type are neither recorded by id nor persisted through
				// DocumentStorage.
				if (document != null && document.DocumentType != null && !document.DocumentType.Virtual)
				{
					outState.PutString("OpenedDocumentId", document.Id);
					outState.PutString("OpenedDocumentTypeName", document.DocumentTypeName);
					DocumentStorage.Persist(document);
				}

				if (MainApp.CurrentApp != null)
				{
					outState.PutString("AppId", MainApp.CurrentApp.Id);
				}

				if (MainApp.CurrentUser != null)
				{
					outState.PutString("UserId", MainApp.CurrentUser.Id);
				}

				if (MainApp.CurrentWarehouse != null)
				{
					outState.PutString("WarehouseId", MainApp.CurrentWarehouseId);
				}

				// Stored as local-time DateTime ticks, which count 100 ns units.
				outState.PutLong("StateTime", DateTime.Now.Ticks);
			}
		}

		protected override void OnRestoreInstanceState(Bundle savedInstanceState)
		{
			base.OnRestoreInstanceState(savedInstanceState);
		}

		public override void OnRestoreInstanceState(Bundle savedInstanceState, PersistableBundle persistentState)
		{
			base.OnRestoreInstanceState(savedInstanceState, persistentState);
		}

		protected override void OnDestroy()
		{
			if (null != lockReceiver)
			{
				// Failures while unregistering lockReceiver are swallowed, and the field is
				// cleared either way so it is not unregistered again.
				try
				{
					UnregisterReceiver(lockReceiver);
				}
				catch (System.Exception)
				{
					// Do nothing
				}
				lockReceiver = null;
			}

			UnregisterReceiver(_connectionCheckState);

			// screenLockReceiver is unregistered only when the registered flag is set.
			if (registered)
				UnregisterReceiver(screenLockReceiver);
			UnregisterReceiver(_usbCheckState);

			if (MainApp.IsDebug)
			{
				MainApp.Debugger.Dispose();
			}

			base.OnDestroy();

			// Log shuts down after base.OnDestroy, so logging stays available while the base
			// teardown runs.
			Log.Shutdown();

			// IsFinishing is false when the activity is only being recreated, for example on
			// rotation, so the process is killed only on a real finish.
			if (IsFinishing)
			{
				// Экстренное уничтожение процесса
				Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
			}
		}

		private void UpdateActionBar(string baseFolder)
		{
			try
			{
				bool isCustomLogotype = false;
				// The logo is looked up first as the caption for baseFolder, then as the general
				// branding caption, then as a default built from three channel drawables; only the
				// first two count as a custom logo.
				var logotype = Rebranding.GetBaseLogotypeCaption(baseFolder) ?? Rebranding.GetLogotypeCaption();
				if (logotype == null)
				{
					// InScaled false keeps the drawables at their stored pixel size instead of
					// scaling them for screen density.
					BitmapFactory.Options opts = new BitmapFactory.Options
					{
						InScaled = false
					};

					logotype = Rebranding.GetLogotypeCaptionDefault(Resources, Resource.Drawable.ms_abc_left_channel, Resource.Drawable.ms_abc_middle_channel, Resource.Drawable.ms_abc_right_channel, opts);
				}
				else
				{
					isCustomLogotype = true;
				}

				if (ActionBarManager != null)
				{
					// The logo is stretched to a square the size of the system app icon, whatever
					// its aspect ratio. HasLogoCaptionApplied is updated only when an action bar
					// exists.
					var height = Resources.GetDimensionPixelSize(Android.Resource.Dimension.AppIconSize);
					logotype = Bitmap.CreateScaledBitmap(logotype, height, height, true);
					ActionBarManager.SetLogo(new BitmapDrawable(logotype));
					Rebranding.HasLogoCaptionApplied = isCustomLogotype;
				}

				UpdateTheme();


				//Если есть в брендинге доп папке, то сетим заголовок
				//иначе берем данные из основной брендинговой папки
				string captionTitle = null;
				bool brandApplied = false;
				// The brand name for baseFolder wins over the general one; with neither, the title
				// and HasBrandNameApplied are left unchanged.
				if (Rebranding.HasBaseBrandName(baseFolder))
				{
					captionTitle = Rebranding.GetBaseBrandName(baseFolder);
					brandApplied = true;
				}
				else if (Rebranding.HasBrandName)
				{
					captionTitle = Rebranding.GetBrandName();
					brandApplied = true;
				}

				if (brandApplied)
				{
					if (ActionBarManager != null) ActionBarManager.SetTitle(captionTitle);
					Rebranding.HasBrandNameApplied = true;
				}

			}
			catch (System.Exception e)
			{
				// An exception skips the remaining steps and is only logged, so a logo set before
				// the failure stays in place.
				Log.Write("UpdateActionBar", e);
			}
		}

		public void UpdateTheme()
		{
			// Errors from the theme change are logged inside the delegate rather than passed to
			// the caller.
			FormStack.InvokeIfNeeded((() =>
			{
				try
				{
					ActionBarManager.UpdateTheme(Alnotor.CompactForms.ActionBar.ActionBarTheme.Dark);
				}
				catch (System.Exception e)
				{
					Log.Write("UpdateTheme", e);
				}
			}), false);
		}

		private bool CheckTC55IncompatibleFirmware(Android.OS.BuildVersionCodes code, string stringCode)
		{
			bool result = false;
			// Returns true when the running API level is below code. For example, with LollipopMr1
			// (API 22), a device on API 21 fails, and the warning shows Build.VERSION.Release next
			// to stringCode.
			if (Build.VERSION.SdkInt < code)
			{
				result = true;
				_incompatibleFirmwareMessage = string.Format(LR.Get("Mobile device has firmware version {0} installed. It requires at least version {1} to work correctly. We recommend updating the version!"), Build.VERSION.Release, stringCode);
			}

			return result;
		}

		private static void WaitUntilPluginScannerConnected(MobileComputer comp)
		{
			if (comp != null)
			{
				// A budget of 10,000 ms is used up in 100 ms sleeps, so there are at most 100
				// polls, about 10 seconds, blocking the calling thread; on timeout the method
				// returns without any signal.
				int waitIterations = 10 * 1000;
				while (waitIterations > 0 && !comp.IsConnected)
				{
					System.Threading.Thread.Sleep(100);
					waitIterations -= 100;
				}
			}
		}

		private bool InitPluginIfAvailable()
		{
			// Пользователь запрашивал инициализацию плагина
			// При возобновлении активности с новым обновлением мы не будем менять результат инициализации плагина
			_loadPluginRequested = false;

			var (pluginMetaName, libraryName) = GetMobileComputerPluginInfoIfAvailable();

			// There is no plugin only when both values are empty; one non-empty value is enough to
			// continue.
			if (string.IsNullOrEmpty(pluginMetaName) && string.IsNullOrEmpty(libraryName))
			{
				return false;
			}

			string brand = Build.Manufacturer.ToLowerInvariant();
			string model = Build.Model.ToLowerInvariant();

			TimeSpan pluginInitializationTimeout = TimeSpan.FromSeconds(30);

			// The k901 model gets 90 seconds instead of the default 30.
			if (model == "k901")
				pluginInitializationTimeout = TimeSpan.FromSeconds(90);

			bool needLoadPlugin = true;

			switch (brand)
			{
				case "alps":
					if (model == "simphone" || model == "n5s")
					{
						FormOptions.EnterKey = Keycode.DpadCenter;

						long poundEventTime = 0;

						// A Pound key-up more than 100 ms after the previous Pound event becomes a
						// down plus an up 20 ms later. Every other Pound event is dropped but
						// still updates the timestamp. Example: a down at 1000 and an up at 1150
						// give 150 > 100 and one synthetic press, while an up at 1050 gives 50 and
						// the press is lost.
						keyboardProcessingStrategy = KeyboardProcessingStrategy.Create(key =>
						{
							if (key.KeyCode == Keycode.Pound && key.Action == KeyEventActions.Up && (key.EventTime - poundEventTime) > 100)
							{
								poundEventTime = key.EventTime;
								var down = (KeyEvent)key.WithKeyAction(KeyEventActions.Down);
								var up = (KeyEvent)key.WithEventTime(key.EventTime + 20);
								return new[] { down, up };
							}

							if (key.KeyCode == Keycode.Pound)
							{
								poundEventTime = key.EventTime;
								return System.Linq.Enumerable.Empty<KeyEvent>();
							}

							return new[] { key };
						});
					}
					break;
				case "sunmi":
					if (model.StartsWith("l2ks"))
					{
						// Each event is replaced by a new KeyEvent carrying only its action and
						// key code.
						keyboardProcessingStrategy = KeyboardProcessingStrategy.Create((key) => new[] { new KeyEvent(key.Action, key.KeyCode) });
					}
					break;
				case "unknown":
					if (model == "pdt-60p" || model == "pdt-90p")
					{
						// A passing firmware check hides the bottom panel; a failing one blocks
						// the plugin load and leaves the warning in _incompatibleFirmwareMessage.
						if (!CheckTC55IncompatibleFirmware(Android.OS.BuildVersionCodes.LollipopMr1, "5.1.1."))
						{
							MainApp.ShowBottomPanel = false;
						}
						else
						{
							needLoadPlugin = false;
						}
					}
					break;
				case "i9":
					if (model == "i9")
					{
						MainApp.ShowBottomPanel = false;
					}
					break;
				case "seuic":
				case "autoid":
					if (model == "pdt-60p" || model == "pdt-90p" || model == "pdt-90f" || model == "pdt-d3p" || model == "autoid q7" || model == "cruise1")
					{
						if (!CheckTC55IncompatibleFirmware(Android.OS.BuildVersionCodes.LollipopMr1, "5.1.1."))
						{
							MainApp.ShowBottomPanel = false;
						}
						else
						{
							needLoadPlugin = false;
						}
					}
					break;
			}

			// Если прошивка неподходящая, плагин использовать нельзя.
			if (needLoadPlugin)
			{
				// Останавливаем плагин из предыдущей сессии
				TryStopPlugin(pluginMetaName);

				// A true result means LoadPlugin was called with the chosen timeout, not that the
				// plugin finished loading.
				LoadPlugin(pluginMetaName, libraryName, pluginInitializationTimeout);
				return true;
			}

			return false;
		}
	}
}
