// The host's part: hands the command line to the Android stand-in's runner with the app's launcher activity.
public static class Program
{
    public static int Main(string[] args)
    {
        return Android.Host.HostRunner.Run(args, typeof(Alnotor.Warehouse.Compact.BaseForm));
    }
}
