// Stand-in for the Java.Lang, Java.Lang.Reflect, Java.Util and Java.IO bindings of Mono.Android.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Java.Lang
{
    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public interface ICharSequence : IEnumerable<char>
    {
        int Length();
        char CharAt(int index);
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public class Object : IJavaObject
    {
        static long nextHandle;
        readonly IntPtr handle = new IntPtr(System.Threading.Interlocked.Increment(ref nextHandle));

        public IntPtr Handle => handle;
        public Class Class => new Class(GetType());

        public virtual void Dispose()
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new String(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(bool value) => new Boolean(value);
        public static explicit operator string(Object value) => value?.ToString();
    }

    public sealed class String : Object, ICharSequence
    {
        readonly string value;

        public String(string value)
        {
            this.value = value ?? "";
        }

        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
        public IEnumerator<char> GetEnumerator() => value.GetEnumerator();
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => value.GetEnumerator();
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is String s && s.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public sealed class Boolean : Object
    {
        readonly bool value;

        public Boolean(bool value)
        {
            this.value = value;
        }

        public override string ToString() => value ? "true" : "false";
    }

    public sealed class Integer : Object
    {
        readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public override string ToString() => value.ToString();
    }

    public class Throwable : System.Exception
    {
        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception inner) : base(message, inner)
        {
        }

        public static Throwable FromException(System.Exception e) => e as Throwable ?? new Throwable(e.Message, e);
        public override string StackTrace => InnerException?.StackTrace ?? base.StackTrace;
    }

    public class RuntimeException : Throwable
    {
        public RuntimeException(string message) : base(message)
        {
        }
    }

    public class IllegalArgumentException : RuntimeException
    {
        public IllegalArgumentException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }

    public class ClassNotFoundException : Throwable
    {
        public ClassNotFoundException(string message) : base(message)
        {
        }
    }

    public class NoSuchMethodException : Throwable
    {
        public NoSuchMethodException(string message) : base(message)
        {
        }
    }

    public class Class : Object
    {
        const BindingFlags Declared = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        internal Class(System.Type type)
        {
            Type = type;
        }

        internal System.Type Type { get; }
        public string Name => Type.FullName;

        public static Class ForName(string name) => new Class(System.Type.GetType(name)
            ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(name)).FirstOrDefault(t => t != null)
            ?? throw new ClassNotFoundException(name));

        public static Class FromType(System.Type type) => new Class(type);

        public Reflect.Method GetDeclaredMethod(string name, params Class[] parameterTypes) =>
            new Reflect.Method(Type.GetMethod(name, Declared, null, (parameterTypes ?? new Class[0]).Select(c => c.Type).ToArray(), null)
                ?? throw new NoSuchMethodException(name));

        public Reflect.Method[] GetDeclaredMethods() => Type.GetMethods(Declared).Select(m => new Reflect.Method(m)).ToArray();
        public Reflect.Method[] GetMethods() => Type.GetMethods().Select(m => new Reflect.Method(m)).ToArray();
        public override string ToString() => "class " + Name;
    }

    public partial class Thread : Object
    {
        [ThreadStatic]
        static Thread current;
        static int counter;
        readonly System.Action body;
        System.Threading.Thread thread;

        public Thread(System.Action runnable)
        {
            body = runnable;
            Name = "Thread-" + System.Threading.Interlocked.Increment(ref counter);
        }

        public Thread(IRunnable runnable) : this(runnable.Run)
        {
        }

        public Thread(System.Action runnable, string threadName) : this(runnable)
        {
            Name = threadName;
        }

        Thread(System.Threading.Thread existing)
        {
            thread = existing;
            Name = existing.Name ?? "Thread-" + System.Threading.Interlocked.Increment(ref counter);
        }

        public interface IUncaughtExceptionHandler : IJavaObject
        {
            void UncaughtException(Thread t, Throwable e);
        }

        public static IUncaughtExceptionHandler DefaultUncaughtExceptionHandler { get; set; }
        public IUncaughtExceptionHandler UncaughtExceptionHandler { get; set; }
        public string Name { get; set; }
        public bool IsAlive => thread != null && thread.IsAlive;

        public static Thread CurrentThread() => current ??= new Thread(System.Threading.Thread.CurrentThread);
        public static void Sleep(long millis) => System.Threading.Thread.Sleep((int)millis);
        public virtual void Run() => body?.Invoke();

        public void Start()
        {
            if (thread != null)
                throw new IllegalStateException("Thread already started");
            thread = new System.Threading.Thread(() =>
            {
                current = this;
                try
                {
                    Run();
                }
                catch (System.Exception e)
                {
                    DispatchUncaught(this, e);
                }
            }) { IsBackground = true, Name = Name };
            thread.Start();
        }

        public void Join() => thread?.Join();
        public void Interrupt() => thread?.Interrupt();

        // Hands an uncaught exception to the thread's or the default handler; without one the process dies as on Android.
        internal static void DispatchUncaught(Thread t, System.Exception e)
        {
            var handler = t?.UncaughtExceptionHandler ?? DefaultUncaughtExceptionHandler;
            if (handler != null)
            {
                handler.UncaughtException(t, Throwable.FromException(e));
                return;
            }
            Android.Host.HostEnvironment.Logcat("E/AndroidRuntime: FATAL EXCEPTION: " + t?.Name + ": " + e);
            Android.Host.HostEnvironment.Exit(1);
        }
    }

    public static class JavaSystem
    {
        public static long CurrentTimeMillis() => DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public static void Exit(int status) => Android.Host.HostEnvironment.Exit(status);
    }

    public class Runtime : Object
    {
        static readonly Runtime instance = new Runtime();

        public static Runtime GetRuntime() => instance;

        public Process Exec(string command) => Exec((command ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries));

        // Runs the shell commands the host knows: logcat (the lines written so far; -f FILE writes them there) and getprop [KEY].
        public Process Exec(string[] command)
        {
            var output = new StringBuilder();
            string name = command.Length > 0 ? command[0] : "";
            if (name == "logcat")
            {
                int f = Array.IndexOf(command, "-f");
                foreach (var line in Android.Host.HostEnvironment.LogcatLines())
                    output.Append(line).Append('\n');
                if (f > 0 && f + 1 < command.Length)
                {
                    File.WriteAllText(command[f + 1], output.ToString());
                    output.Clear();
                }
            }
            else if (name == "getprop")
            {
                var props = Android.Host.HostEnvironment.SystemProperties;
                if (command.Length > 1)
                    output.Append(props.TryGetValue(command[1], out var value) ? value : "").Append('\n');
                else
                    foreach (var p in props)
                        output.Append('[').Append(p.Key).Append("]: [").Append(p.Value).Append("]\n");
            }
            else
            {
                throw new Java.IO.IOException("Cannot run program \"" + name + "\": error=2, No such file or directory");
            }
            return new Process(output.ToString());
        }
    }

    public class Process : Object
    {
        internal Process(string output)
        {
            InputStream = new MemoryStream(Encoding.UTF8.GetBytes(output));
        }

        public Stream InputStream { get; }
        public Stream ErrorStream { get; } = new MemoryStream();
        public int WaitFor() => 0;
    }
}

namespace Java.Lang.Reflect
{
    public class AccessibleObject : Java.Lang.Object
    {
        public bool Accessible { get; set; }
    }

    public class Method : AccessibleObject
    {
        readonly MethodInfo info;

        internal Method(MethodInfo info)
        {
            this.info = info;
        }

        public string Name => info.Name;

        public Java.Lang.Object Invoke(Java.Lang.Object obj, params Java.Lang.Object[] args) =>
            info.Invoke(obj, args?.Select(a => (object)a).ToArray()) switch
            {
                null => null,
                Java.Lang.Object o => o,
                object r => r.ToString()
            };
    }
}

namespace Java.Util
{
    public class Locale : Java.Lang.Object
    {
        static Locale defaultLocale = new Locale("en");

        public Locale(string language)
        {
            Language = language ?? "";
        }

        public string Language { get; }

        public static Locale Default
        {
            get => defaultLocale;
            set => defaultLocale = value ?? defaultLocale;
        }

        public override string ToString() => Language;
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Throwable
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            Path = path ?? "";
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public bool Exists() => System.IO.File.Exists(Path) || Directory.Exists(Path);
        public override string ToString() => Path;
    }
}
