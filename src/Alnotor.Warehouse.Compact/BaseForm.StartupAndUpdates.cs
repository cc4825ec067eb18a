/*
 * Drives the activity's startup and its app-update prompts and downloads.
 * RequestPermissionsAndStart loads localized assets and picks one of three branches: a
 * scanner-service check for one model, a camera-permission prompt on listed devices, or straight
 * on. The branches shown here continue to CheckAndRequestStoragePermission with the same first and
 * bundle values. StartAfterRequestPermissions then sets up contexts, the form stack, kiosk flags
 * and background work. Update results that arrive while another context is active are parked in
 * _delayedUpdateStatus and replayed in OnResume. An accepted download shares the progress and
 * updateFilePath fields with the progress and completion handlers.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.ComponentModel;
using Alnotor.CompactForms;
using Alnotor.CompactForms.ActionBar;
using Alnotor.Warehouse.Compact.Exchanging;
using System.Net.NetworkInformation;
using System.Net;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Content.PM;
using Android.Views;
using Android.Media;
using Android.Graphics;
using Android.Views.InputMethods;
using Android.Graphics.Drawables;
using Android.Views.Animations;
using Java.Lang;
using String = System.String;
using AndroidX.Core.Content;
using AndroidX.AppCompat.App;
using Android.Preferences;
using Android.Net.Wifi;
using Android.Widget;
using Alnotor.Warehouse;
using Alnotor.Warehouse.Compact.Config;
using Alnotor.Warehouse.Compact.Services;

using Enum = System.Enum;
using Environment = Alnotor.Warehouse.Environment;
using AndroidApp = Android.App.Application;
using File = System.IO.File;
using Math = System.Math;
using StringWriter = System.IO.StringWriter;
using Exception = System.Exception;
using Alnotor.Infrastructure;

namespace Alnotor.Warehouse.Compact
{
	public partial class BaseForm : MainActivity, Java.Lang.Thread.IUncaughtExceptionHandler
	{
		/// <summary>
		/// Shows the dialog only when the lowercase model is in latestDevices and the boot property
		/// does not report the service as started; otherwise it goes straight on to the storage
		/// permission step.
		/// </summary>
		private async Task RunIscanProForIdataI3(bool first, Bundle bundle)
		{
			if (latestDevices.Any(x => x == Build.Model.ToLowerInvariant()) & !IsIScanProServiceRunning())
			{
				await ShowOpenIScanProDialog(first, bundle);
			}
			else
			{
				await CheckAndRequestStoragePermission(first, bundle);
			}
		}

		private async Task ShowOpenIScanProDialog(bool first, Bundle bundle)
		{
			var message = LR.Get("IScanPro service is not running! Please check out that IScanPro can scan barcode, and then back to Mobile SMARTS.\n\nAfter confirmation IScanPro app will be started.");
			var title = LR.Get("Start of IScanPro needed.");

			// The dialog cannot be cancelled, so OK is the only way past it. OK tries to launch
			// the scanner package by name and continues to the storage step whether or not a
			// launch intent was found.
			var builder = new AndroidX.AppCompat.App.AlertDialog.Builder(this);
			builder.SetTitle(title);
			builder.SetMessage(message);
			builder.SetCancelable(false);
			builder.SetPositiveButton("OK", async (sender, e) =>
			{
				var intent = this.PackageManager.GetLaunchIntentForPackage("com.idata.iscanv2");
				if (intent != null)
				{
					this.StartActivity(intent);
				}
				await CheckAndRequestStoragePermission(first, bundle);
			});

			// Display goes through FormStack.InvokeIfNeeded and nothing awaits the dialog, so this
			// task completes before the user presses OK.
			FormStack.InvokeIfNeeded(delegate
			{
				builder.Create().Show();
			}, true);
		}

		private bool IsIScanProServiceRunning()
		{
			int value = 0;
			// The property must parse as an integer and be nonzero: "1" gives true and "0" gives
			// false. A missing or non-numeric value fails TryParse and gives false.
			return int.TryParse(SysProp.GetProp("sys.iscan.bootcompleted"), out value) && Convert.ToBoolean(value);
		}

		private bool IsCameraPermissionsRequired()
		{
			// An already granted camera permission returns false at once, so the device list is
			// consulted only while the permission is missing.
			if (ContextCompat.CheckSelfPermission(this, Android.Manifest.Permission.Camera) == Permission.Granted)
				return false;

			var manuf = Build.Manufacturer.ToLowerInvariant();
			var model = Build.Model.ToLowerInvariant();
			// The lowercase manufacturer and model are each compared for exact equality against
			// the same list, so one entry can match either. Entries containing uppercase letters
			// never match.
			return modelsWhichRequireCamera.Any(s => manuf == s) || modelsWhichRequireCamera.Any(s => model == s);
		}

		private async Task RequestPermissionsAndStart(bool first, Bundle bundle)
		{
			// Assets are loaded off the UI thread before any branch, because every dialog and
			// toast text below comes from LR.Get.
			await Task.Run(() => LR.InitializeAssets());
			// The exact lowercase model string selects the scanner-service path. The return skips
			// the camera check for that model.
			if (Build.Model.ToLowerInvariant() == "idata i3")
			{
				await RunIscanProForIdataI3(first, bundle);
				return;
			}
			else if (!IsCameraPermissionsRequired())
			{
				await CheckAndRequestStoragePermission(first, bundle);
			}
			else
			{
				var msg = LR.Get("This device require camera permission for barcode scanning, you must obtain permission to access integrated scanner.\n\nOtherwise, you will be unable to use it.");
				// The explanation is shown first, and the system request runs from its callback.
				// Both denial callbacks continue to the storage step, so refusing the camera does
				// not stop startup there. The permanent-denial path re-checks the permission and
				// shows the toast only when it is still not granted.
				ShowMessagePermission(this, msg,
					() => this.CheckAndRequestPermissions(new[] { Android.Manifest.Permission.Camera },
						deniedCallback: async () =>
						{
							await CheckAndRequestStoragePermission(first, bundle);
						},
						denyForeverCallback: async () =>
						{
							if (ContextCompat.CheckSelfPermission(this, global::Android.Manifest.Permission.Camera) != Permission.Granted)
							{
								Toast.MakeText(this, LR.Get("You cannot use inegrated scanner on this device without camera permission!"), ToastLength.Long).Show();
							}

							await CheckAndRequestStoragePermission(first, bundle);
						}
					, true));
			}
		}

		/// <summary>
		/// Order matters here. Contexts and FormStack.OwnerForm are set before Common.RunOnStartup
		/// and the awaited MainApp.StartupInitializeFirst. The splash activity starts only after
		/// that await. Session values from the intent or bundle are in place before
		/// InitializeThread starts.
		/// </summary>
		private async Task StartAfterRequestPermissions(Bundle bundle)
		{
			if (System.Threading.Thread.CurrentThread.Name != "GUI")
				System.Threading.Thread.CurrentThread.Name = "GUI";

			InitUnhandledExceptionHandler();
			// lock task if kiosk enabled
			SetLockTaskAppIfNeed();

			TryParseAutorunIntent();

			if (MainApp.Context == null)
				MainApp.Context = this;

			Common.Context = this;

			// This task is not awaited, and any exception inside it is swallowed, so a failure
			// there neither delays nor stops startup.
			Task.Run(() =>
			{
				try
				{
					// This is needed for hardware DeviceManager and forcing link to the depencencies project 
					Common.LinkerDoNotLink();
					// lock volume control (with external bluetooth keyboard message box icon disabled)
					this.VolumeControlStream = Android.Media.Stream.Music;
				}
				catch
				{ }

			});

			Config.Config.LoadAssetsExtentions();

			// Clear so when app is running and front from background this won't be double init form again, bug crush db lock, OpenOrCreateDatabase failed
			FormStack.ClearFormStack();

			try
			{
				// Workspace is child of DrawerLayout and create error in crush:
				if (ActionSession.ActiveSession != null && ActionSession.ActiveSession.Workspace != null)
					ActionSession.ActiveSession.Workspace.RemoveAllViews();

			}
			catch (Exception ex)
			{
				Log.Write($"{nameof(StartAfterRequestPermissions)}", ex);				
			}

			// when opening preferences, they will be destroyed and the task will be removed in FormStack
			FormStack.OwnerForm = this;

			Common.RunOnStartup();

			// Read from the stored last_Version preference before MainApp.StartupInitializeFirst
			// runs.
			isNeedToRestoreFonts = CheckNeedToRestoreFonts();

			await MainApp.StartupInitializeFirst(this);

			Intent wndIntent = new Intent(this, typeof(Splash));
			this.StartActivity(wndIntent);

			FloatingActionButton.DbDirectory = PathConfiguration.MainPath;
			// Saved bundle state is restored only when TryParseIntent returns false, so an intent
			// it accepts takes priority over the previous session.
			if (!TryParseIntent())
			{
				LoadStateFromBundle(bundle);
			}

			FormOptions.Kiosk = IsKiosk();

			bool kioskNeeded = false;
			// A missing or unparsable kiosk setting leaves kioskNeeded false, because TryParse
			// sets its output to false on failure.
			bool.TryParse(MainApp.Configuration.AppSettings["kiosk"], out kioskNeeded);
			FormOptions.KioskModeLockNeeded = kioskNeeded;

			// InitializeThread runs on its own thread, so the rest of this method continues
			// without waiting for it.
			System.Threading.Thread thread = new System.Threading.Thread(InitializeThread);
			thread.Start();

			FormStack.Closed += FormStack_Closed;

			ExchangeIntentService.CheckStart();

			// Monitoring starts only on detected kiosk hardware with autorun set. The RESTART
			// extra, false when absent, is passed on to the monitor service.
			if (FormOptions.Kiosk && StartupReceiver.AutoRunSet)
			{
				var isRestartedWithNativeCrash = this.Intent.GetBooleanExtra("RESTART", false);
				ThreadPool.QueueUserWorkItem(o =>
				{
					MSMonitorService.Start(this, isRestartedWithNativeCrash);
				});

				MonitorService.IntentPinger.Start();
			}
		}

		//When update MS need to clear WebView cashes if exists because new version of WebView instead of Gecko use Blink
		private bool CheckNeedToRestoreFonts() 
		{
			var packageVersion = Version.Parse(PackageManager.GetPackageInfo(PackageName, default).VersionName);
			Version? oldVersion;
			String lastVersion = PreferenceManager.GetDefaultSharedPreferences(this).GetString("last_Version", "");
			if (String.IsNullOrEmpty(lastVersion))
			{
				oldVersion = new Version(0, 0, 0, 0);

			}
			else
			{
				oldVersion = Version.Parse(lastVersion);
			}

			return packageVersion != oldVersion && packageVersion >= new Version(3,3,0,0) && oldVersion <= new Version(3, 2, 99999, 99999);

		}

		protected override void OnPause()
		{
			base.OnPause();
			Log.Write("base.OnPause()", Log.LogType.DEBUG);

			// Until StartAfterRequestPermissions has set Common.Context, only the base call and
			// the log run.
			if (Common.Context == null)
				return;

			MainApp.Pause();
			Log.Write("MainApp.Pause()", Log.LogType.DEBUG);

			// Only the plugin handler is detached on pause. The app-update handlers stay attached
			// and use Common.ActiveContext to decide whether to show a result or defer it.
			CheckUpdate.PluginsUpdateAvailable -= this.CheckUpdate_PluginsUpdateAvailable;

			Alnotor.CompactForms.CrashDetect.CrashDetector.OnApplicationClosing(this);
			Log.Write("CompactForms.CrashDetect.CrashDetector.OnApplicationClosing(this)", Log.LogType.DEBUG);
		}

		protected override void OnResume()
		{
			base.OnResume();

			Log.Write("base.OnResume()", Log.LogType.DEBUG);

			// Same guard as OnPause: nothing past the base call runs before startup has set
			// Common.Context.
			if (Common.Context == null)
				return;

			// The registered flag keeps the screen on/off receiver from being registered again on
			// later resumes.
			if (!registered)
			{
				var intentFilter = new IntentFilter();
				intentFilter.AddAction(Intent.ActionScreenOff);
				intentFilter.AddAction(Intent.ActionScreenOn);
				RegisterReceiver(screenLockReceiver, intentFilter);
				registered = true;
			}

			MainApp.Resume();
			Log.Write("MainApp.Resume()", Log.LogType.DEBUG);

			// Each handler is removed before it is added, so repeated resumes leave one
			// subscription per event. Removing a handler that is not attached does nothing.
			CheckUpdate.UpdateAvailable -= BaseForm_UpdateAvailable;
			CheckUpdate.UpdateAvailable += BaseForm_UpdateAvailable;

			CheckUpdate.UpdateUnavailable -= CheckUpdate_UpdateUnavailable;
			CheckUpdate.UpdateUnavailable += CheckUpdate_UpdateUnavailable;

			CheckUpdate.PluginsUpdateAvailable -= this.CheckUpdate_PluginsUpdateAvailable;
			CheckUpdate.PluginsUpdateAvailable += this.CheckUpdate_PluginsUpdateAvailable;

			// Replays a result that arrived while another context was active, passing the stored
			// description as sender just as the event does. Each handler clears
			// _delayedUpdateStatus once it runs as the active context.
			if (_delayedUpdateStatus != null)
			{
				if (_delayedUpdateStatus.State == CheckUpdateState.UpdateAvailable)
				{
					BaseForm_UpdateAvailable(_delayedUpdateStatus.SoftwareVersionDescription, EventArgs.Empty);
				}
				else if (_delayedUpdateStatus.State == CheckUpdateState.UpdateUnavailable)
				{
					CheckUpdate_UpdateUnavailable(_delayedUpdateStatus.SoftwareVersionDescription, EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// The sender is expected to be an array of version descriptions. A pool thread offers them
		/// one at a time, blocking on waitEvent until each message box is answered. The loop stops
		/// after the first Yes, because progress and updateFilePath are single fields shared with
		/// the download handlers.
		/// </summary>
		private void CheckUpdate_PluginsUpdateAvailable(object sender, EventArgs e)
		{
			try
			{
				ThreadPool.QueueUserWorkItem(x =>
				{
					var updates = sender as CheckUpdate.SoftwareVersionDescription[];
					var isBreak = false;

					var waitEvent = new ManualResetEvent(false);

					foreach (var obj in updates)
					{
						// Reset before each prompt so that WaitOne waits for this item's answer
						// rather than returning on an earlier signal.
						waitEvent.Reset();

						MessageBox.Show(string.Format(LR.Get("Update is available\n {0}\n version {1}.\n Download and update now?"),
							obj.ProductName, obj.Version.ToString()),
						LR.Get("Updating"),
						MessageBoxButtons.YesNo,
						new[] { LR.Get("Yes"), LR.Get("No") },
						(xx) => //MessageBoxes async show
						{
							if (xx == DialogResult.Yes)
							{
								progress = new ProgressMessage(LR.Get("Downloading an update "), true, showCancelButton: false);
								try
								{
									progress.Show();

									string updatesDirectory = MainApp.LaunchDirectory + "/Updates/";
									if (!Directory.Exists(updatesDirectory))
									{
										Directory.CreateDirectory(updatesDirectory);
									}

									// A GUID in the name gives each plugin download its own file
									// under Updates, unlike the app update, which reuses one fixed
									// name.
									updateFilePath = updatesDirectory + "update" + Guid.NewGuid().ToString() + ".apk";
									CheckUpdate.DownloadProgress += CheckUpdate_DownloadProgress;
									CheckUpdate.DownloadComplete += CheckUpdate_DownloadComplete;

									CheckUpdate.Download(obj.FilePath, updateFilePath);
								}
								catch (Exception ex)
								{
									// A synchronous failure is sent to the completion handler, so
									// the progress dialog is hidden and the error is reported the
									// same way as a failed download.
									CheckUpdate_DownloadComplete(null, new AsyncCompletedEventArgs(ex, false, null));
								}
								finally
								{
									// Set in finally, so after a Yes the loop ends whether the
									// download started or threw.
									isBreak = true;
								}
							}

							// Signalled for both answers. After No, the loop moves on to the next
							// offered update.
							waitEvent.Set();
						});

						waitEvent.WaitOne();

						if (isBreak)
						{
							break;
						}
					}
				});
			}
			catch (Exception)
			{
			}
		}

		private void CheckUpdate_UpdateUnavailable(object sender, EventArgs e)
		{
			// While another context is active, the result is stored for OnResume to replay.
			if (Common.ActiveContext != this)
			{
				_delayedUpdateStatus = new CheckUpdateStatus()
				{
					State = CheckUpdateState.UpdateUnavailable
				};
				return;
			}
			_delayedUpdateStatus = null;
			try
			{
				// Only the license outcome chooses the message. A support-period exception shows
				// its expiry date and returns. Success, or any other exception, falls through to
				// the plain not-found message.
				Alnotor.Licensing.LicenseManager.CheckLicense(new string[] { Alnotor.Warehouse.PathConfiguration.MainPath }, CommonDevice.GetDeviceId(), MainApp.CurrentApp, null, Environment.Id);
			}
			catch (Alnotor.Licensing.SupportUntilLicensingException ex)
			{
				MessageBox.Show(string.Format(LR.Get("New app version not found.\nThe subscription for updates expired on {0}.\nRenew the subscription to be able to get updates. "), ex.UntilDate), LR.Get("Updating"));
				return;
			}
			catch { }
            MessageBox.Show(LR.Get("New app version not found. "), LR.Get("Updating"));
		}

		private void UpdateMessageResult(DialogResult result, CheckUpdate.SoftwareVersionDescription obj)
		{
			// Always, which the forced-update path passes explicitly, is handled exactly like Yes.
			if (result == DialogResult.Yes || result == DialogResult.Always)
			{
				CancellationTokenSource cancelTokenSource = new CancellationTokenSource();
				CancellationToken cancelToken = cancelTokenSource.Token;

				// A forced update's progress dialog gets no cancel callback, so nothing can cancel
				// its token. Otherwise Cancel cancels the token that DownloadChunked receives.
				if (obj.Forced)
				{
					progress = new ProgressMessage(LR.Get("Downloading an update "), false, showCancelButton: false, cancelText: "");
				}
				else
				{
					progress = new ProgressMessage(LR.Get("Downloading an update "), true, showCancelButton: false,
						cancelText: LR.Get("Cancel"), cancelCallback: new Action(() => cancelTokenSource.Cancel()));
				}

				try
				{
                    progress.Show();

					var downloadsDirectory = string.Empty;
					// When the manifest declares the install-packages permission, the file goes to
					// Updates under the launch directory. Otherwise it goes to the public
					// Downloads directory.
					if (FormStack.OwnerForm.Application.ManifestHasPermission(global::Android.Manifest.Permission.RequestInstallPackages)) // we have REQUEST_INSTALL_PACKAGES permission
                    {
						downloadsDirectory = System.IO.Path.Combine(MainApp.LaunchDirectory, "Updates");
                    }
					else
                    {
						downloadsDirectory = Android.OS.Environment.GetExternalStoragePublicDirectory(Android.OS.Environment.DirectoryDownloads)?.ToString();
					}

					if (!Directory.Exists(downloadsDirectory))
					{
						Directory.CreateDirectory(downloadsDirectory);
					}

					// The fixed name update.apk means each download overwrites the previous file
					// in that directory.
					updateFilePath = System.IO.Path.Combine(downloadsDirectory, "update.apk");

					CheckUpdate.DownloadProgress += CheckUpdate_DownloadProgress;
					CheckUpdate.DownloadComplete += CheckUpdate_DownloadComplete;

					CheckUpdate.DownloadChunked(obj.FilePath, updateFilePath, cancelToken);
				}
				catch (Exception ex)
				{
					CheckUpdate_DownloadComplete(null, new AsyncCompletedEventArgs(ex, false, null));
				}
			}
			else if (result == DialogResult.No)
			{
				// On No, the declined version is written under LastCheckUpdateVersion in the
				// default shared preferences.
				ISharedPreferences preferences = Android.Preferences.PreferenceManager.GetDefaultSharedPreferences(FormStack.OwnerForm);
				if (preferences != null)
				{
					preferences.Edit().PutString("LastCheckUpdateVersion", obj.Version.ToString()).Commit();
				}
			}
		}

		private void BaseForm_UpdateAvailable(object sender, EventArgs e)
		{
			// The sender carries the version description. While inactive, it is stored so OnResume
			// can replay it.
			if (Common.ActiveContext != this)
			{
				_delayedUpdateStatus = new CheckUpdateStatus()
				{
					State = CheckUpdateState.UpdateAvailable,
					SoftwareVersionDescription = sender as CheckUpdate.SoftwareVersionDescription,
				};
				return;
			}
			_delayedUpdateStatus = null;
			try
			{
				ThreadPool.QueueUserWorkItem(x =>
					{
						var checkLicenseFailed = false;
						var updateDescription = sender as CheckUpdate.SoftwareVersionDescription;

						try
						{
							// The release date is passed so that the check can raise
							// SupportUntilLicensingException for this particular update. That
							// exception marks the check as failed. Any other exception is ignored,
							// and the update is still offered.
							Alnotor.Licensing.LicenseManager.CheckLicense(new string[] { Alnotor.Warehouse.PathConfiguration.MainPath }, CommonDevice.GetDeviceId(), MainApp.CurrentApp, null, Environment.Id, true, default(Alnotor.Licensing.LicenseManager.DeviceType), DateTime.Now, updateDescription.ReleaseDate);
						}
						catch (Licensing.SupportUntilLicensingException)
						{
							checkLicenseFailed = true;
							if (!updateDescription.Forced)
							{
								MessageBox.Show(string.Format(LR.Get("A new version of the program has been released {0}, but the update is not possible because the subscription period for the update has expired.") + "\n<a href =\"https://www.vendor-support.example/support/70236/\">" + LR.Get("Read more") + "</a>", updateDescription.Version.ToString()),
								LR.Get("Updating"));
							}
						}
						catch
						{
						}

						// A forced update ignores the license outcome. It is announced with only
						// OK and then downloaded through DialogResult.Always, even when the check
						// failed.
						if (updateDescription.Forced)
						{
							// The text shows only argument {1}, the new version. Argument {0} is
							// supplied but not displayed.
							MessageBox.Show(string.Format(LR.Get("A forced update to version {1} will be downloaded"), MainApp.ProgramVersion, updateDescription.Version.ToString()), 
								LR.Get("Updating"),
							 MessageBoxButtons.OK,
							new string[] { LR.Get("OK") },
							(xx) =>
							{
								UpdateMessageResult(DialogResult.Always, updateDescription);
							});
							return;
						}

						// A non-forced update is offered only when the license check did not fail;
						// otherwise the expiry message above is the only one shown.
						if (!checkLicenseFailed)
						{
							MessageBox.Show(
									string.Format(LR.Get("The app update from version {0} to {1} is available. Download and update now?"), MainApp.ProgramVersion, updateDescription.Version.ToString()),
									LR.Get("Updating"),
									MessageBoxButtons.YesNoAlways,
									new string[] { LR.Get("Yes"), LR.Get("No"), LR.Get("Do not ask again") },
									(xx) =>
									{
										UpdateMessageResult(xx, updateDescription);
									});
						}
					});
			}
			catch (Exception)
			{
			}

		}

		/// <summary>
		/// Both events are unsubscribed first, because each accepted download subscribes again with
		/// +=. The shared progress dialog is then hidden and cleared. On success the file is passed
		/// to MainApp.NotifyFileChanged and then installed. Cancellation and errors each get their
		/// own message, and errors are also logged.
		/// </summary>
		private void CheckUpdate_DownloadComplete(object sender, AsyncCompletedEventArgs e)
		{
			CheckUpdate.DownloadProgress -= CheckUpdate_DownloadProgress;
			CheckUpdate.DownloadComplete -= CheckUpdate_DownloadComplete;

			progress.Hide();
			progress = null;
			if (!e.Cancelled && e.Error == null)
			{
				MainApp.NotifyFileChanged(updateFilePath);
				AndroidOps.Install(this, updateFilePath);
			}
			else
			{
				if (e.Cancelled)
				{
					MessageBox.Show(LR.Get("Application update interrupted."), LR.Get("Updating"));
				}
				else if (e.Error != null)
				{
					Log.Write(e.Error.Message, e.Error);
					MessageBox.Show(LR.Get("Error downloading an application update file."), LR.Get("Updating"));
				}
			}
		}

		private void CheckUpdate_DownloadProgress(object sender, System.Net.DownloadProgressChangedEventArgs e)
		{
			try
			{
				if (progress != null)
				{
					progress.Indeterminate = false;
					// With no known total (-1), the bar shows whole megabytes received, clamped to
					// 0..100. For example, 37,500,000 bytes shows 37, and anything past
					// 100,000,000 bytes shows 100. Otherwise the event's own percentage is used.
					if (e.TotalBytesToReceive == -1)
					{
						progress.ProgressValue = Convert.ToInt32(e.BytesReceived / (1000 * 1000));
						if (progress.ProgressValue > 100)
						{
							progress.ProgressValue = 100;
						}
						if (progress.ProgressValue < 0)
						{
							progress.ProgressValue = 0;
						}
					}
					else
					{
						progress.ProgressValue = e.ProgressPercentage;
					}
				}
			}
			catch
			{
			}
		}

		private void LoadStateFromBundle(Bundle bundle)
		{
			// При закрытии основного активити из-поза переключения на другое приложение, возможна ситуация, когда
			// процесс сначала свернется, а затем воссоздастся в теме запуска, с пустым состоянием. Т.к. проверить происходит
			// ли это, в момент закрытия активити нельзя, т.к. процесс окажется свернут, то защитимся временем создания состояния При пересоздании.
			// В самом обычном случае - состояние создается перед выходом с активити и обратно мы получаем его со временем сри миллисекунда
			// В случае аварийного закрытия приложения - состояние создается при каждом открытии формы, и тут время создания состояния
			// может отличаться минут на 10 и более.

			if (bundle == null || !bundle.ContainsKey("StateTime"))
			{
				return;
			}
			// StateTime holds DateTime ticks, and any state older than 20 minutes is ignored. For
			// example, state saved at 10:00 and restored at 10:15 proceeds; restored at 10:25, it
			// returns with the session untouched.
			DateTime time = new DateTime(bundle.GetLong("StateTime"));
			if (DateTime.Now - time > new TimeSpan(0, 20, 0))
			{
				return;
			}

			// QuickRun is set whenever the time check passes, even if none of the keys below are
			// present. Each key is copied only when the bundle contains it.
			FormStack.Session["QuickRun"] = true;
			if (bundle.ContainsKey("AppId"))
			{
				FormStack.Session["AppId"] = bundle.GetString("AppId");
			}
			if (bundle.ContainsKey("UserId"))
			{
				FormStack.Session["UserId"] = bundle.GetString("UserId");
			}
			if (bundle.ContainsKey("WarehouseId"))
			{
				FormStack.Session["WarehouseId"] = bundle.GetString("WarehouseId");
			}
			if (bundle.ContainsKey("OpenedDocumentId"))
			{
				FormStack.Session["OpenedDocumentId"] = bundle.GetString("OpenedDocumentId");
			}
			if (bundle.ContainsKey("OpenedDocumentTypeName"))
			{
				FormStack.Session["OpenedDocumentTypeName"] = bundle.GetString("OpenedDocumentTypeName");
			}
		}

		private bool IsKiosk()
		{
			// && binds tighter than ||, so the price-checker test forms its own group. A null
			// CommonDevice.Current only skips that test, and the device checks still run.
			return CommonDevice.Current != null && CommonDevice.Current.IsPriceChecker || IsNewlandKiosk() || IsAtolKiosk() || IsCK100() || IsCSIKiosk() || IsCheckWayKiosk() || IsZebraKiosk() || IsAmberKiosk() || IsMertechKiosk();
		}

		private bool IsZebraKiosk()
		{
			var manufacturer = Build.Manufacturer;
			var model = Build.Model;

			// Case-insensitive prefix match on both manufacturer and model.
			return manufacturer.StartsWith("zebra", StringComparison.OrdinalIgnoreCase)
				   && model.StartsWith("cc6", StringComparison.OrdinalIgnoreCase);
		}

		private bool IsMertechKiosk()
		{

			var manufacturer = Build.Manufacturer;
			var model = Build.Model;

			// Case-insensitive prefix match on both values. The same manufacturer prefix also
			// appears in the next checks with different model rules.
			return manufacturer.StartsWith("rockchip", StringComparison.OrdinalIgnoreCase)
				   && model.StartsWith("rk3288", StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsCheckWayKiosk()
		{

			var manufacturer = Build.Manufacturer;
			var model = Build.Model;

			// Exact case-insensitive match on both manufacturer and model.
			return string.Equals(manufacturer, "sinovoip", StringComparison.OrdinalIgnoreCase)
				   && string.Equals(model, "checkway-id1101", StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsNewlandKiosk()
		{

			var manufacturer = Build.Manufacturer.ToLowerInvariant();
			var model = Build.Model.ToLowerInvariant();

			// Lowercases first, so the model prefix test is also case-insensitive. Any of three
			// manufacturer names is accepted.
			return (manufacturer == "zdmid" || manufacturer == "rockchip" || manufacturer == "newland") && model.StartsWith("nq");
		}

		private static bool IsAtolKiosk()
		{

			var manufacturer = Build.Manufacturer;
			var model = Build.Model;

			// Exact case-insensitive match on both values, including the spaces in the model
			// string.
			return string.Equals(manufacturer, "allwinner", StringComparison.OrdinalIgnoreCase)
				   && string.Equals(model, "quad-core a64 p3", StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsCK100()
		{
			var manufacturer = Build.Manufacturer;
			var model = Build.Model;

			// Exact manufacturer match combined with a case-insensitive model prefix.
			return string.Equals(manufacturer, "rockchip", StringComparison.OrdinalIgnoreCase)
				   && model.StartsWith("ck100", StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsCSIKiosk()
		{
			var manufacturer = Build.Manufacturer;
			var model = Build.Model;

			// Exact case-insensitive match on both values.
			return string.Equals(manufacturer, "poslab", StringComparison.OrdinalIgnoreCase)
				   && string.Equals(model, "pchk-z83", StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsAmberKiosk()
		{
			var manufacturer = Build.Manufacturer;
			var model = Build.Model;

			// Exact case-insensitive match on both values.
			return string.Equals(manufacturer, "qualcomm", StringComparison.OrdinalIgnoreCase)
				   && string.Equals(model, "msm8909", StringComparison.OrdinalIgnoreCase);
		}

		private void AfterInitHardwareThread()
		{
			SetHardKeyboard();

			UpdateOrientation();

			UpdateLeftMenuConfig();

			// Resource ids for the search view and toolbar icons are handed to the manager, so a
			// renamed view id or drawable must also be changed here.
			_actionBarManager = new ActionBarManager(this);
			_actionBarManager.SearchSrcText = Resource.Id.search_src_text;
			_actionBarManager.SearchMagIcon = Resource.Id.search_mag_icon;
			_actionBarManager.SearchCloseBtn = Resource.Id.search_close_btn;
			_actionBarManager.IcSearch = Resource.Drawable.ic_search;
			_actionBarManager.OverflowIcon = Resource.Drawable.ic_overflow;
			_actionBarManager.IcBack = Resource.Drawable.abc_ic_ab_back_material;
			_actionBarManager.IcMenuSave = Resource.Drawable.ic_save;

			bottomBar = new BottomBar(this);
			bottomBar.Visibility = BottomBarVisibility;

			// InitLayout is posted to the UI thread only after the action bar manager and bottom
			// bar exist.
			RunOnUiThread(InitLayout);

			MainExchangerSingleton.Current.InitExchangeProgressDisplay(null);

			// The storage event handlers are attached last, after the layout has been queued and
			// the exchange progress display has been initialized.
			DataStorage.Started += DataStorage_Started;
			DataStorage.Finished += DataStorage_Finished;
			DataStorage.WaitingInvokeResult += DataStorage_WaitingInvokeResult;
		}
	}
}
