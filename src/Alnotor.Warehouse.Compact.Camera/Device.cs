/*
 * Tracks the on/off and preview-visible flags of the camera scanner through one shared Current
 * instance, and logs when it is turned on or off.
 */
namespace Alnotor.Warehouse.Compact.Camera
{
    // The camera barcode scanner: its preview and on/off state (no camera image here).
    public class Device
    {
        public static Device Current { get; set; }

        public bool IsShowing { get; private set; }
        public bool IsTurnedOn { get; private set; }

        public void TurnOn()
        {
            IsTurnedOn = true;
            Log.Write("Camera scanner on");
        }

        public void TurnOff()
        {
            // Logs only when the scanner was on, so repeated TurnOff calls log once.
            if (IsTurnedOn)
                Log.Write("Camera scanner off");
            IsTurnedOn = false;
        }

        public void ShowCameraPreviewUI(bool animate)
        {
            IsShowing = true;
        }

        public void HideCameraPreviewUI()
        {
            IsShowing = false;
        }
    }
}
