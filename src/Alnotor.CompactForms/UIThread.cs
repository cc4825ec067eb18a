/*
 * Runs a separate Android looper thread that can host UI such as dialogs while the main thread is
 * blocked. Run starts the thread and does not return until the thread's Handler exists, so Post
 * works as soon as Run returns. The body runs on that thread before the looper starts. Anything
 * posted during the body waits until the body returns and Loop begins. Stop quits the looper,
 * which ends the loop and lets the background thread finish.
 */
using System;
using System.Threading;
using Android.OS;

namespace Alnotor.CompactForms
{
    /// <summary>A secondary looper thread that can host UI (dialogs) while the main thread is busy.</summary>
    public class UIThread
    {
        private Handler _handler;
        private Looper _looper;
        private readonly ManualResetEventSlim _ready = new ManualResetEventSlim(false);

        public static UIThread Run(Action<UIThread> body)
        {
            var uiThread = new UIThread();
            var thread = new System.Threading.Thread(() =>
            {
                Looper.Prepare();
                uiThread._looper = Looper.MyLooper();
                uiThread._handler = new Handler(uiThread._looper);
                // Signalled before the body runs, so Run returns while the body is still executing
                // on the new thread.
                uiThread._ready.Set();
                try
                {
                    // If the body throws, the error is logged and Looper.Loop never starts, so
                    // actions posted afterwards are never run.
                    body?.Invoke(uiThread);
                    Looper.Loop();
                }
                catch (Exception e)
                {
                    Log.Write("UIThread", e, Log.LogType.Error);
                }
            });
            thread.IsBackground = true;
            thread.Name = "UIThread";
            thread.Start();
            // Blocks the caller until the looper and handler are assigned, so _handler is set when
            // Post is first called.
            uiThread._ready.Wait();
            return uiThread;
        }

        public void Post(Action action)
        {
            _handler?.Post(() =>
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Log.Write("UIThread.Post", e, Log.LogType.Error);
                }
            });
        }

        public void Stop()
        {
            // Quit drops the messages still queued. Stopping before Run has finished setting
            // _looper does nothing.
            _looper?.Quit();
        }
    }
}
