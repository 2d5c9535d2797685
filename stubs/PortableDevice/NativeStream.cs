// Stand-in (see PortableDeviceApi.cs) for the data stream a device hands out for a resource. The
// library releases it with Marshal.ReleaseComObject, which only takes a COM object, so this is
// one: a native IStream method table over a byte array, wrapped with Marshal.GetObjectForIUnknown.
// Read is the only stream method served; the others answer E_NOTIMPL.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace PortableDeviceApiLib
{
    internal static class NativeStream
    {
        private const int S_OK = 0;
        private const int E_NOINTERFACE = unchecked((int)0x80004002);
        private const int E_NOTIMPL = unchecked((int)0x80004001);
        private static readonly Guid IID_IUnknown = new Guid("00000000-0000-0000-C000-000000000046");
        private static readonly Guid IID_ISequentialStream = new Guid("0C733A30-2A1C-11CE-ADE5-00AA0044773D");
        private static readonly Guid IID_IStream = new Guid("0000000C-0000-0000-C000-000000000046");

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int QueryInterfaceMethod(IntPtr self, ref Guid iid, out IntPtr ppv);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CountMethod(IntPtr self);
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int ReadMethod(IntPtr self, IntPtr pv, int cb, IntPtr pcbRead);

        // The delegates stay referenced here for as long as the method table can be called.
        private static readonly QueryInterfaceMethod queryInterface = QueryInterface;
        private static readonly CountMethod addRef = AddRef;
        private static readonly CountMethod release = Release;
        private static readonly ReadMethod read = Read;
        private static readonly CountMethod notImplemented = self => E_NOTIMPL;
        private static readonly IntPtr methods = MethodTable();

        private class Data
        {
            public byte[] Bytes;
            public int Position;
            public int References;
            public GCHandle Handle;
        }

        /// <summary>
        /// IUnknown's 3 methods, ISequentialStream's Read and Write, then IStream's 9.
        /// </summary>
        private static IntPtr MethodTable()
        {
            Delegate[] served = { queryInterface, addRef, release, read };
            IntPtr table = Marshal.AllocHGlobal(14 * IntPtr.Size);
            for (int i = 0; i < 14; i++)
            {
                Marshal.WriteIntPtr(table, i * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(i < served.Length ? served[i] : notImplemented));
            }
            return table;
        }

        /// <summary>
        /// The object is two pointers: its method table, then a handle to its data.
        /// </summary>
        internal static object Create(byte[] bytes)
        {
            Data data = new Data { Bytes = bytes, References = 1 };
            data.Handle = GCHandle.Alloc(data);
            IntPtr self = Marshal.AllocHGlobal(2 * IntPtr.Size);
            Marshal.WriteIntPtr(self, methods);
            Marshal.WriteIntPtr(self, IntPtr.Size, GCHandle.ToIntPtr(data.Handle));
            object stream = Marshal.GetObjectForIUnknown(self);
            // The wrapper holds its own reference now.
            Marshal.Release(self);
            return stream;
        }

        private static Data DataOf(IntPtr self)
        {
            return (Data)GCHandle.FromIntPtr(Marshal.ReadIntPtr(self, IntPtr.Size)).Target;
        }

        private static int QueryInterface(IntPtr self, ref Guid iid, out IntPtr ppv)
        {
            if (iid == IID_IUnknown || iid == IID_ISequentialStream || iid == IID_IStream)
            {
                AddRef(self);
                ppv = self;
                return S_OK;
            }
            ppv = IntPtr.Zero;
            return E_NOINTERFACE;
        }

        private static int AddRef(IntPtr self)
        {
            return Interlocked.Increment(ref DataOf(self).References);
        }

        private static int Release(IntPtr self)
        {
            Data data = DataOf(self);
            int references = Interlocked.Decrement(ref data.References);
            if (references == 0)
            {
                data.Handle.Free();
                Marshal.FreeHGlobal(self);
            }
            return references;
        }

        private static int Read(IntPtr self, IntPtr pv, int cb, IntPtr pcbRead)
        {
            Data data = DataOf(self);
            int count = Math.Max(0, Math.Min(cb, data.Bytes.Length - data.Position));
            Marshal.Copy(data.Bytes, data.Position, pv, count);
            data.Position += count;
            if (pcbRead != IntPtr.Zero)
            {
                Marshal.WriteInt32(pcbRead, count);
            }
            return S_OK;
        }
    }
}
