using System;
using System.Runtime.InteropServices;
using System.Windows.Interop;

namespace Ixnevia.Cef.Browser.Views.Controls.WPF.RenderBitmap
{
    public enum D3DResourceTypeEx
    {
        IDirect3DSurface9 = 0,
        IDirect3DTexture9 = 1,
    }

    /// <summary>
    /// A D3DImage that shows a texture shared by the browser's GPU process: the shared handle is
    /// opened on a Direct3D 9Ex device and its first surface becomes the back buffer.
    /// </summary>
    internal class D3DImageEx : D3DImage, IDisposable
    {
        private const uint D3D_SDK_VERSION = 32;
        private const int D3DFMT_A8R8G8B8 = 21;
        private const int D3DPOOL_DEFAULT = 0;
        private const int D3DUSAGE_RENDERTARGET = 1;
        private const int D3DDEVTYPE_HAL = 1;
        private const int D3DSWAPEFFECT_DISCARD = 1;
        private const int D3DCREATE_FLAGS = 0x20 | 0x4 | 0x2; // software vertex processing, multithreaded, fpu preserve

        private static IntPtr s_D3D;
        private static IntPtr s_Device;
        private static readonly object s_DeviceLock = new object();

        private IntPtr _texture;
        private IntPtr _surface;

        public D3DImageEx(double dpiX, double dpiY) : base(dpiX, dpiY)
        {
        }

        /// <summary>Sets the back buffer from a surface, or from a texture's first surface.</summary>
        public void SetBackBufferEx(D3DResourceTypeEx type, IntPtr resource)
        {
            if (type == D3DResourceTypeEx.IDirect3DTexture9 && resource != IntPtr.Zero)
            {
                var surface = GetSurfaceLevel(resource);
                SetBackBuffer(D3DResourceType.IDirect3DSurface9, surface);
                ReleaseCom(ref _surface);
                _surface = surface;
                return;
            }

            SetBackBuffer(D3DResourceType.IDirect3DSurface9, resource);
        }

        /// <summary>Opens a shared texture of the given size and shows it.</summary>
        public void SetSharedHandle(D3DResourceTypeEx type, IntPtr sharedHandle, int width, int height)
        {
            var texture = OpenSharedTexture(sharedHandle, width, height);
            Lock();
            try
            {
                SetBackBufferEx(D3DResourceTypeEx.IDirect3DTexture9, texture);
                if (PixelWidth > 0 && PixelHeight > 0)
                    AddDirtyRect(new System.Windows.Int32Rect(0, 0, PixelWidth, PixelHeight));
            }
            finally
            {
                Unlock();
            }
            ReleaseCom(ref _texture);
            _texture = texture;
        }

        public void Dispose()
        {
            try
            {
                Lock();
                SetBackBuffer(D3DResourceType.IDirect3DSurface9, IntPtr.Zero);
                Unlock();
            }
            catch
            {
            }
            ReleaseCom(ref _surface);
            ReleaseCom(ref _texture);
        }

        #region Direct3D 9Ex

        [DllImport("d3d9.dll")]
        private static extern int Direct3DCreate9Ex(uint sdkVersion, out IntPtr d3d);

        [DllImport("user32.dll")]
        private static extern IntPtr GetDesktopWindow();

        [StructLayout(LayoutKind.Sequential)]
        private struct D3DPRESENT_PARAMETERS
        {
            public uint BackBufferWidth, BackBufferHeight;
            public int BackBufferFormat;
            public uint BackBufferCount;
            public int MultiSampleType;
            public uint MultiSampleQuality;
            public int SwapEffect;
            public IntPtr hDeviceWindow;
            public int Windowed;
            public int EnableAutoDepthStencil;
            public int AutoDepthStencilFormat;
            public uint Flags;
            public uint FullScreen_RefreshRateInHz;
            public uint PresentationInterval;
        }

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CreateDeviceExDelegate(IntPtr self, uint adapter, int deviceType, IntPtr focusWindow, int flags, ref D3DPRESENT_PARAMETERS parameters, IntPtr fullscreenMode, out IntPtr device);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int CreateTextureDelegate(IntPtr self, uint width, uint height, uint levels, int usage, int format, int pool, out IntPtr texture, ref IntPtr sharedHandle);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate int GetSurfaceLevelDelegate(IntPtr self, uint level, out IntPtr surface);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        private delegate uint ReleaseDelegate(IntPtr self);

        private static T VTable<T>(IntPtr comObject, int slot) where T : class
        {
            var vtable = Marshal.ReadIntPtr(comObject);
            return Marshal.GetDelegateForFunctionPointer(Marshal.ReadIntPtr(vtable, slot * IntPtr.Size), typeof(T)) as T;
        }

        private static IntPtr Device()
        {
            lock (s_DeviceLock)
            {
                if (s_Device != IntPtr.Zero)
                    return s_Device;

                Marshal.ThrowExceptionForHR(Direct3DCreate9Ex(D3D_SDK_VERSION, out s_D3D));
                var parameters = new D3DPRESENT_PARAMETERS
                {
                    Windowed = 1,
                    SwapEffect = D3DSWAPEFFECT_DISCARD,
                    hDeviceWindow = GetDesktopWindow(),
                    PresentationInterval = 0x80000000, // immediate
                };
                // IDirect3D9Ex::CreateDeviceEx
                Marshal.ThrowExceptionForHR(VTable<CreateDeviceExDelegate>(s_D3D, 20)(s_D3D, 0, D3DDEVTYPE_HAL, parameters.hDeviceWindow, D3DCREATE_FLAGS, ref parameters, IntPtr.Zero, out s_Device));
                return s_Device;
            }
        }

        private static IntPtr OpenSharedTexture(IntPtr sharedHandle, int width, int height)
        {
            var device = Device();
            // IDirect3DDevice9::CreateTexture with a shared handle opens the shared texture.
            Marshal.ThrowExceptionForHR(VTable<CreateTextureDelegate>(device, 23)(device, (uint)width, (uint)height, 1, D3DUSAGE_RENDERTARGET, D3DFMT_A8R8G8B8, D3DPOOL_DEFAULT, out var texture, ref sharedHandle));
            return texture;
        }

        private static IntPtr GetSurfaceLevel(IntPtr texture)
        {
            // IDirect3DTexture9::GetSurfaceLevel
            Marshal.ThrowExceptionForHR(VTable<GetSurfaceLevelDelegate>(texture, 18)(texture, 0, out var surface));
            return surface;
        }

        private static void ReleaseCom(ref IntPtr comObject)
        {
            if (comObject == IntPtr.Zero)
                return;
            VTable<ReleaseDelegate>(comObject, 2)(comObject);
            comObject = IntPtr.Zero;
        }

        #endregion
    }
}
