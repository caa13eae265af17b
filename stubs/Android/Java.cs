// Stand-in for the Java.Lang, Java.IO and Java.Nio bindings (Mono.Android),
// which can't run here: there is no Java VM, so these are plain .NET objects, files are the host's
// files and a direct ByteBuffer is a block of unmanaged memory.
using System;
using System.Runtime.InteropServices;
using Android.Runtime;

namespace Java.Lang
{
    public class Object : IJavaObject
    {
        public Object()
        {
        }

        /// <summary>
        /// The JNI reference and ownership are ignored, and Handle stays IntPtr.Zero.
        /// Mono.Android's Object wraps a real Java peer whose handle is non-zero while it is alive.
        /// </summary>
        protected Object(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }

        public static implicit operator Object(string value) => value == null ? null : new CharSequence(value);
        public static implicit operator Object(int value) => new Boxed<int>(value);
        public static implicit operator Object(long value) => new Boxed<long>(value);
        public static implicit operator Object(bool value) => new Boxed<bool>(value);
        public static implicit operator Object(double value) => new Boxed<double>(value);
        public static explicit operator string(Object value) => value?.ToString();
        public static explicit operator int(Object value) => ((Boxed<int>)value).Value;
        public static explicit operator long(Object value) => ((Boxed<long>)value).Value;
        public static explicit operator bool(Object value) => ((Boxed<bool>)value).Value;
        public static explicit operator double(Object value) => ((Boxed<double>)value).Value;
    }

    internal sealed class Boxed<T> : Object
    {
        public Boxed(T value)
        {
            Value = value;
        }

        public T Value { get; }

        public override string ToString() => Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is Boxed<T> other && Equals(other.Value, Value);
        public override int GetHashCode() => Value?.GetHashCode() ?? 0;
    }

    public interface ICharSequence : IJavaObject
    {
        int Length();
        char CharAt(int index);
    }

    /// <summary>A string handed to or returned from the Java side (menu titles, tags).</summary>
    internal sealed class CharSequence : Object, ICharSequence
    {
        private readonly string value;

        public CharSequence(string value)
        {
            this.value = value ?? string.Empty;
        }

        public int Length() => value.Length;
        public char CharAt(int index) => value[index];
        public override string ToString() => value;
        public override bool Equals(object obj) => obj is CharSequence other && other.value == value;
        public override int GetHashCode() => value.GetHashCode();
    }

    public interface IRunnable : IJavaObject
    {
        void Run();
    }

    public class Runnable : Object, IRunnable
    {
        private readonly Action action;

        public Runnable(Action handler)
        {
            action = handler;
        }

        public virtual void Run()
        {
            action?.Invoke();
        }
    }

    public class Throwable : System.Exception, IJavaObject
    {
        public Throwable()
        {
        }

        public Throwable(string message) : base(message)
        {
        }

        public Throwable(string message, System.Exception cause) : base(message, cause)
        {
        }

        public IntPtr Handle => IntPtr.Zero;

        public void Dispose()
        {
        }
    }

    public class Exception : Throwable
    {
        public Exception()
        {
        }

        public Exception(string message) : base(message)
        {
        }
    }

    public class RuntimeException : Exception
    {
        public RuntimeException()
        {
        }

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

    public class SecurityException : RuntimeException
    {
        public SecurityException(string message) : base(message)
        {
        }
    }

    public class IllegalStateException : RuntimeException
    {
        public IllegalStateException(string message) : base(message)
        {
        }
    }
}

namespace Java.IO
{
    public class IOException : Java.Lang.Exception
    {
        public IOException(string message) : base(message)
        {
        }
    }

    public class File : Java.Lang.Object
    {
        public File(string pathname)
        {
            Path = pathname ?? throw new ArgumentNullException(nameof(pathname));
        }

        public File(string parent, string child) : this(parent == null ? child : System.IO.Path.Combine(parent, child))
        {
        }

        public File(File parent, string child) : this(parent?.Path, child)
        {
        }

        public string Path { get; }
        public string AbsolutePath => System.IO.Path.GetFullPath(Path);
        public string Name => System.IO.Path.GetFileName(Path);
        public string Parent => System.IO.Path.GetDirectoryName(Path);
        public bool IsDirectory => System.IO.Directory.Exists(Path);
        public bool IsFile => System.IO.File.Exists(Path);

        public bool Exists() => System.IO.File.Exists(Path) || System.IO.Directory.Exists(Path);

        public bool CanRead()
        {
            if (System.IO.Directory.Exists(Path))
            {
                return true;
            }

            try
            {
                using (System.IO.File.OpenRead(Path))
                {
                    return true;
                }
            }
            catch (System.Exception)
            {
                return false;
            }
        }

        public long Length() => System.IO.File.Exists(Path) ? new System.IO.FileInfo(Path).Length : 0;

        public bool Mkdirs()
        {
            if (System.IO.Directory.Exists(Path))
            {
                return false;
            }

            // Directory.CreateDirectory throws when the directory can't be made, whereas Java's
            // mkdirs returns false.
            System.IO.Directory.CreateDirectory(Path);
            return true;
        }

        public bool Delete()
        {
            if (System.IO.File.Exists(Path))
            {
                System.IO.File.Delete(Path);
                return true;
            }

            if (System.IO.Directory.Exists(Path))
            {
                // Directory.Delete throws an IOException on a directory that still has entries,
                // whereas Java's File.delete returns false and leaves the directory in place.
                System.IO.Directory.Delete(Path);
                return true;
            }

            return false;
        }

        public override string ToString() => Path;
    }
}

namespace Java.Nio
{
    public abstract class Buffer : Java.Lang.Object
    {
        private int position;
        private int limit;

        protected Buffer(int capacity)
        {
            CapacityValue = capacity;
            limit = capacity;
        }

        internal int CapacityValue { get; }

        public int Capacity() => CapacityValue;
        public int Position() => position;
        public int Limit() => limit;
        public int Remaining() => limit - position;
        public bool HasRemaining => position < limit;

        public Buffer Position(int newPosition)
        {
            if (newPosition < 0 || newPosition > limit)
            {
                throw new Java.Lang.IllegalArgumentException("newPosition");
            }

            position = newPosition;
            return this;
        }

        public Buffer Limit(int newLimit)
        {
            if (newLimit < 0 || newLimit > CapacityValue)
            {
                throw new Java.Lang.IllegalArgumentException("newLimit");
            }

            limit = newLimit;
            if (position > limit)
            {
                position = limit;
            }

            return this;
        }

        public Buffer Clear()
        {
            position = 0;
            limit = CapacityValue;
            return this;
        }

        public Buffer Flip()
        {
            limit = position;
            position = 0;
            return this;
        }

        public Buffer Rewind()
        {
            position = 0;
            return this;
        }
    }

    public sealed class BufferOverflowException : Java.Lang.RuntimeException
    {
    }

    public sealed class BufferUnderflowException : Java.Lang.RuntimeException
    {
    }

    /// <summary>
    /// A direct buffer lives in unmanaged memory, so GetDirectBufferAddress can be copied from with
    /// Marshal.Copy as on the device; a heap buffer wraps a byte array.
    /// </summary>
    public sealed class ByteBuffer : Buffer
    {
        private readonly byte[] array;
        private IntPtr address;

        private ByteBuffer(int capacity, bool direct) : base(capacity)
        {
            if (direct)
            {
                address = Marshal.AllocHGlobal(Math.Max(1, capacity));
                Marshal.Copy(new byte[capacity], 0, address, capacity);
            }
            else
            {
                array = new byte[capacity];
            }
        }

        ~ByteBuffer()
        {
            Free();
        }

        public static ByteBuffer AllocateDirect(int capacity) => new ByteBuffer(capacity, true);
        public static ByteBuffer Allocate(int capacity) => new ByteBuffer(capacity, false);

        public bool IsDirect => address != IntPtr.Zero;

        public IntPtr GetDirectBufferAddress() => address;

        public ByteBuffer Put(byte[] src) => Put(src, 0, src.Length);

        public ByteBuffer Put(byte[] src, int offset, int length)
        {
            if (length > Remaining())
            {
                throw new BufferOverflowException();
            }

            WriteAt(Position(), src, offset, length);
            Position(Position() + length);
            return this;
        }

        public ByteBuffer Put(sbyte b)
        {
            return Put(new[] { (byte)b });
        }

        public ByteBuffer Get(byte[] dst) => Get(dst, 0, dst.Length);

        public ByteBuffer Get(byte[] dst, int offset, int length)
        {
            if (length > Remaining())
            {
                throw new BufferUnderflowException();
            }

            ReadAt(Position(), dst, offset, length);
            Position(Position() + length);
            return this;
        }

        public sbyte Get()
        {
            var one = new byte[1];
            Get(one, 0, 1);
            return (sbyte)one[0];
        }

        /// <summary>Copies bytes into the buffer at an absolute index (used by the USB stand-in).</summary>
        internal void WriteAt(int index, byte[] src, int offset, int length)
        {
            if (index < 0 || index + length > CapacityValue)
            {
                throw new BufferOverflowException();
            }

            if (address != IntPtr.Zero)
            {
                Marshal.Copy(src, offset, address + index, length);
            }
            else
            {
                System.Array.Copy(src, offset, array, index, length);
            }
        }

        internal void ReadAt(int index, byte[] dst, int offset, int length)
        {
            if (address != IntPtr.Zero)
            {
                Marshal.Copy(address + index, dst, offset, length);
            }
            else
            {
                System.Array.Copy(array, index, dst, offset, length);
            }
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            Free();
        }

        private void Free()
        {
            if (address != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(address);
                address = IntPtr.Zero;
            }
        }
    }
}
