// Stand-in for the Java.Lang, Java.Lang.Reflect, Java.Util and Java.IO bindings of Mono.Android.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.Host;

namespace Java.Lang
{
    public interface IJavaObject : System.IDisposable
    {
    }

    public interface ICharSequence
    {
    }

    public class Object : IJavaObject
    {
        public Class Class => new Class(GetType());

        public virtual void Dispose()
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static explicit operator string(Object value) => value?.ToString();
    }

    public sealed class String(string value) : Object, ICharSequence
    {
        public override string ToString() => value;
    }

    public sealed class Boolean(bool value) : Object
    {
        public override string ToString() => value ? "true" : "false";
    }

    public class Throwable(string message, System.Exception inner = null) : System.Exception(message, inner)
    {
        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
    }

    public class RuntimeException(string message) : Throwable(message);

    public class IllegalArgumentException(string message) : Throwable(message);

    public class Class(System.Type type) : Object
    {
        const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;
        System.Type Type => type;

        public static Class FromType(System.Type type) => new Class(type);

        /// <summary>
        /// Failures throw a plain Throwable whose message names the Java exception, where Java
        /// throws ClassNotFoundException or NoSuchMethodException as types of their own.
        /// </summary>
        public static Class ForName(string name) => new Class(System.AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? throw new Throwable("java.lang.ClassNotFoundException: " + name));

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) =>
            new Reflect.Method(type.GetMethod(name, Declared, null, parameterTypes.Select(c => c.Type).ToArray(), null)
                ?? throw new Throwable("java.lang.NoSuchMethodException: " + name));

        public Reflect.Method[] GetDeclaredMethods() => type.GetMethods(Declared).Select(m => new Reflect.Method(m)).ToArray();
        public Reflect.Method[] GetMethods() => type.GetMethods().Select(m => new Reflect.Method(m)).ToArray();
    }

    public class Thread : Object
    {
        [System.ThreadStatic]
        static Thread current;

        public interface IUncaughtExceptionHandler : IJavaObject
        {
            void UncaughtException(Thread t, Throwable e);
        }

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
        public IUncaughtExceptionHandler UncaughtExceptionHandler { get; set; }
        public string Name { get; set; } = System.Threading.Thread.CurrentThread.Name;
        public static Thread CurrentThread() => current ??= new Thread();

        internal static void DispatchUncaught(Thread t, System.Exception e)
        {
            var handler = t?.UncaughtExceptionHandler ?? DefaultUncaughtExceptionHandler;
            if (handler != null)
            {
                handler.UncaughtException(t, Throwable.FromException(e));
                return;
            }
            HostEnvironment.Logcat("E/AndroidRuntime: FATAL EXCEPTION: " + t?.Name + ": " + e);
            HostEnvironment.Exit(1);
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static void Exit(int status) => HostEnvironment.Exit(status);
    }

    public class Runtime : Object
    {
        public static Runtime GetRuntime() => new Runtime();

        /// <summary>
        /// Runs only logcat (writing to a file with -f) and getprop; any other program throws
        /// IOException, where Java would start it.
        /// </summary>
        public Process Exec(string command)
        {
            var words = command.Split(' ', System.StringSplitOptions.RemoveEmptyEntries);
            var props = HostEnvironment.SystemProperties;
            string output = words[0] == "logcat" ? string.Concat(HostEnvironment.LogcatLines().Select(l => l + "\n"))
                : words[0] != "getprop" ? throw new Java.IO.IOException("Cannot run program \"" + words[0] + "\": error=2, No such file or directory")
                : words.Length > 1 ? props.GetValueOrDefault(words[1], "") + "\n" : string.Concat(props.Select(p => "[" + p.Key + "]: [" + p.Value + "]\n"));
            int f = System.Array.IndexOf(words, "-f");
            if (words[0] == "logcat" && f > 0 && f + 1 < words.Length)
            {
                File.WriteAllText(words[f + 1], output);
                output = "";
            }
            return new Process { InputStream = new MemoryStream(Encoding.UTF8.GetBytes(output)) };
        }
    }

    public class Process : Object
    {
        public Stream InputStream { get; init; }
        /// <summary>
        /// Returns 0 at once, where Java waits for the process to end and returns its exit code.
        /// </summary>
        public int WaitFor() => 0;
    }
}

namespace Java.Lang.Reflect
{
    public class Method(MethodInfo info) : Java.Lang.Object
    {
        public string Name => info.Name;
        /// <summary>
        /// Never checked by Invoke, so private methods run without it, where Java throws
        /// IllegalAccessException.
        /// </summary>
        public bool Accessible { get; set; }

        /// <summary>
        /// A result that is not a Java object comes back as its string, where Java returns the
        /// boxed value.
        /// </summary>
        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args) =>
            info.Invoke(obj, args?.Cast<object>().ToArray()) switch
            {
                null => null,
                Java.Lang.Object o => o,
                object r => r.ToString()
            };
    }
}

namespace Java.Util
{
    public class Locale(string language) : Java.Lang.Object
    {
        public static Locale Default { get; set; } = new Locale("en");
        public override string ToString() => language;
    }
}

namespace Java.IO
{
    public class IOException(string message) : Java.Lang.Throwable(message);

    public class File(string path) : Java.Lang.Object
    {
        public string AbsolutePath => System.IO.Path.GetFullPath(path);
        public override string ToString() => path;
    }
}
