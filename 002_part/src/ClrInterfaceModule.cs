using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using ClrInterfaceCPP;
using Ralronix.CLR.Core;
using Ralronix.CLR.UI.ClrCtrls;

internal partial class ClrInterfaceModule
{
    [FixedAddressValueType()]
    internal static int uninitialized;

    [FixedAddressValueType()]
    internal static b.Progress.State perAppDomainState;

    [FixedAddressValueType()]
    internal static bool isDefaultDomain;

    [FixedAddressValueType()]
    internal static b.Progress.State nativeState;

    [FixedAddressValueType()]
    internal static int initialized;

    [FixedAddressValueType()]
    internal static b.Progress.State vtablesState;

    [FixedAddressValueType()]
    internal static b.Progress.State perProcessState;

    [FixedAddressValueType()]
    internal static uint __exit_list_size_app_domain;

    [FixedAddressValueType()]
    internal static b.g gcRoot;

    [FixedAddressValueType()]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;

    [FixedAddressValueType()]
    internal static unsafe delegate*<void>* __onexitend_app_domain;

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void* _getFiberPtrId();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity()]
    public extern static void _amsg_exit(int p0);

    [MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig), SuppressUnmanagedCodeSecurity()]
    public extern static void __security_init_cookie();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.StdCall), MethodImpl(MethodImplOptions.Unmanaged), SuppressUnmanagedCodeSecurity()]
    public extern static void Sleep(uint p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static void yq(string? p0, Exception? p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static void yq(string? p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static void yr();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static void ys(Exception? p0, Exception? p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static void yt(EventHandler p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static void _cexit();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static void terminate();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe std.m* yv(std.m* p0, std.m* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void yw(std.m* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe sbyte* yx(std.m* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe std.m* yv(std.m* p0, sbyte* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static int _purecall();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe sbyte* yy(std.exception* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void yz(ATL.al* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ATL.IAtlStringMgr* AfxGetStringManager();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ATL.al* za(ATL.al* p0, ATL.IAtlStringMgr* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe std.exception* zb(std.exception* p0, std.exception* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static void _invalid_parameter_noinfo();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void _CxxThrowException(void* p0, _s__ThrowInfo* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void __CxxUnregisterExceptionObject(void* p0, int p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static int __CxxQueryExceptionSize();

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe int __CxxDetectRethrow(void* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe int __CxxRegisterExceptionObject(void* p0, void* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe int __CxxExceptionFilter(void* p0, void* p1, int p2, void* p3);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ATL.r* zc(ATL.r* p0, ushort* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ATL.r* zd(ATL.r* p0, ushort* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ushort* wcsncpy(ushort* p0, ushort* p1, uint p2);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void* @new(uint p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ATL.r* zc(ATL.r* p0, ATL.r* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ATL.r* zd(ATL.r* p0, ATL.r* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void ze(ATL.r* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ATL.r* zd(ATL.r* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe std.exception* zb(std.exception* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void zf(void* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void delete(void* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void zg(std.exception* p0);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe std.exception* zb(std.exception* p0, sbyte** p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe void AfxTermExtensionModule(AFX_EXTENSION_MODULE* p0, int p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe CDynLinkLibrary* zh(CDynLinkLibrary* p0, AFX_EXTENSION_MODULE* p1, int p2);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe int AfxInitExtensionModule(AFX_EXTENSION_MODULE* p0, HINSTANCE__* p1);

    [DllImport("dravalinClrMan", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [global::System.Security.SuppressUnmanagedCodeSecurity()]
    public extern static unsafe ushort* zi(ATL.al* p0);

    /// <summary>
    /// uint.MaxValue means no entry reason has been recorded. Otherwise, initialising from DllMain
    /// is refused for process attach (1) and detach (0).
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsSafeToInitialize()
    {
        if (__native_dllmain_reason == uint.MaxValue)
        {
            return true;
        }
        if (__native_vcclrit_reason != uint.MaxValue)
        {
            return true;
        }
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    /// <summary>
    /// This does nothing and always returns 0; the KeepAlive call only keeps this method from being
    /// optimised away.
    /// </summary>
    internal static unsafe int KeepAliveCallback(void* cookie)
    {
        GC.KeepAlive(int.MaxValue);
        return 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool ShouldInitialize()
    {
        // This initialises when the first loader condition holds and ck is not set, or when the
        // second holds, cm is not set, and native start-up has not begun.
        return (jk() && !ck) || (jl() && !cm && __native_startup_state == __enative_startup_state.__uninitialized);
    }

    internal static void ResetInitialized()
    {
        initialized = 0;
    }

    internal static void ResetUninitialized()
    {
        uninitialized = 0;
    }

    internal static void ResetIsDefaultDomain()
    {
        isDefaultDomain = false;
    }

    internal static void ResetVtablesState()
    {
        vtablesState = b.Progress.State.NotStarted;
    }

    internal static void ResetNativeState()
    {
        nativeState = b.Progress.State.NotStarted;
    }

    internal static void ResetPerProcessState()
    {
        perProcessState = b.Progress.State.NotStarted;
    }

    internal static void ResetPerAppDomainState()
    {
        perAppDomainState = b.Progress.State.NotStarted;
    }

    internal static unsafe void InitializeDefaultAppDomain(b.LanguageSupport* languageSupport)
    {
        HandleAssign((c*)languageSupport, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        jn();
    }

    [DebuggerStepThrough()]
    internal static unsafe void RegisterUnloadEvents(b.LanguageSupport* languageSupport)
    {
        HandleAssign((c*)languageSupport, "The C++ module failed to load during registration for the unload events.\n");
        yt(new EventHandler(DomainUnload));
    }

    internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }

    /// <summary>
    /// The flags are reset so that a later load can initialise again. _cexit and the start-up state
    /// reset run only when cq is set.
    /// </summary>
    internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
        _exit_callback();
        ck = false;
        if (cq)
        {
            _cexit();
            __native_startup_state = __enative_startup_state.__uninitialized;
            cq = false;
        }
        cm = false;
        return 0;
    }

    /// <summary>
    /// The Exchange on uninitialized makes the body run at most once, even if unload is raised more
    /// than once. It is skipped if initialisation never completed.
    /// </summary>
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [PrePrepareMethod()]
    internal static void DomainUnload(object source, EventArgs arguments)
    {
        if (initialized != 0 && Interlocked.Exchange(ref uninitialized, 1) == 0)
        {
            // cn counts initialised domains. Only the domain that takes it to zero runs the
            // process-wide teardown in ke.
            var lastDomain = Interlocked.Decrement(ref cn) == 0;
            _app_exit_callback();
            if (lastDomain)
            {
                ke();
            }
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough()]
    internal static unsafe void Cleanup(b.LanguageSupport* languageSupport, Exception? innerException)
    {
        try
        {
            // This mirrors DomainUnload so that a failed start undoes exactly one increment.
            var lastDomain = Interlocked.Decrement(ref cn) == 0;
            UninitializeAppDomain();
            if (lastDomain)
            {
                ke();
            }
        }
        catch (Exception ex)
        {
            ys(innerException, ex);
        }
        catch
        {
            ys(innerException, null);
        }
    }

    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DebuggerStepThrough()]
    internal static unsafe void Initialize(b.LanguageSupport* languageSupport)
    {
        // Cleanup only runs when the count was raised, so a failure before the increment does not
        // decrement cn.
        var countIncremented = false;
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            HandleAssign((c*)languageSupport, "The C++ module failed to load.\n");
            // The increment and the flag are set in an empty try's finally. An asynchronous abort
            // therefore cannot fall between them and leave cn and countIncremented out of step.
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref cn);
                countIncremented = true;
            }
            kb(languageSupport);
        }
        catch (Exception ex)
        {
            if (countIncremented)
            {
                Cleanup(languageSupport, ex);
            }
            // The message stored by HandleAssign is passed on with the exception. It therefore
            // names the step that failed.
            yq(HandleGetString((c*)languageSupport), ex);
        }
        catch
        {
            if (countIncremented)
            {
                Cleanup(languageSupport, null);
            }
            yq(HandleGetString((c*)languageSupport), (Exception?)null);
        }
    }

    internal static unsafe b.LanguageSupport* LanguageSupportConstruct(b.LanguageSupport* languageSupport)
    {
        HandleConstruct((c*)languageSupport);
        return languageSupport;
    }

    internal static unsafe void LanguageSupportDestruct(b.LanguageSupport* languageSupport)
    {
        HandleDestruct((c*)languageSupport);
    }

    /// <summary>
    /// The GCHandle is stored as a 32-bit int in the native handle word, which requires a 32-bit
    /// process.
    /// </summary>
    [DebuggerStepThrough()]
    internal static unsafe c* HandleConstruct(c* handle)
    {
        *(int*)handle = (int)(IntPtr)GCHandle.Alloc(null);
        return handle;
    }

    [DebuggerStepThrough()]
    internal static unsafe void HandleDestruct(c* handle)
    {
        // The handle is freed and the word zeroed. Any later Assign or GetString on this handle is
        // therefore invalid.
        var value = new IntPtr(*(int*)handle);
        var h = (GCHandle)value;
        h.Free();
        *(int*)handle = 0;
    }

    /// <summary>
    /// Re-targeting the existing handle records the current start-up step's message without
    /// allocating a new handle.
    /// </summary>
    [DebuggerStepThrough()]
    internal static unsafe c* HandleAssign(c* handle, string? text)
    {
        var value = new IntPtr(*(int*)handle);
        var h = (GCHandle)value;
        h.Target = text;
        return handle;
    }

    internal static unsafe string? HandleGetString(c* handle)
    {
        var value = new IntPtr(*(int*)handle);
        var h = (GCHandle)value;
        return (string?)h.Target;
    }

    internal static unsafe void RegisterAppDomainExit()
    {
        _atexit_m_appdomain((delegate*<void>)(&ks));
    }

    /// <summary>
    /// The native side is brought up at most once here. The second check reports whether that
    /// succeeded.
    /// </summary>
    [DebuggerStepThrough()]
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool EnsureNativeReady()
    {
        if (!kq())
        {
            kp();
        }
        return kq();
    }

    /// <summary>
    /// 128 bytes give room for 32 four-byte exit entries. Begin and end start equal (an empty
    /// list), and the result is 0 if the native side is not ready.
    /// </summary>
    [DebuggerStepThrough()]
    internal static unsafe int _initatexit_m()
    {
        bool TrueForCEE = true;
        int num = 0;
        if (EnsureNativeReady() == TrueForCEE)
        {
            var ptr = Marshal.AllocHGlobal(128);
            cy = (delegate*<void>*)ptr.ToPointer();
            cx = cy;
            cw = 32u;
            num = 1;
        }
        return num;
    }

    /// <summary>
    /// This is the per-domain exit list, with the same 32-entry, 128-byte layout. It returns 1 even
    /// when the native side is not ready and nothing is allocated.
    /// </summary>
    [DebuggerStepThrough()]
    internal static unsafe int _initatexit_app_domain()
    {
        bool TrueForCEE = true;
        if (EnsureNativeReady() == TrueForCEE)
        {
            var ptr = Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)ptr.ToPointer();
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }

    /// <summary>
    /// A zero root means no handle has been allocated, and the result is null.
    /// </summary>
    [DebuggerStepThrough()]
    internal static unsafe ValueType? GetRootValue(b.g* root)
    {
        var num = (uint)(*(int*)root);
        if (num != 0u)
        {
            var value = new IntPtr(num);
            return (ValueType?)GCHandle.FromIntPtr(value).Target;
        }
        return null;
    }

    [DebuggerStepThrough()]
    internal static ModuleHandle GetThisModuleHandle()
    {
        return typeof(b.ThisModule).Module.ModuleHandle;
    }

    /// <summary>
    /// The pointer value is used as a metadata method token of this module, not as an address.
    /// </summary>
    [DebuggerStepThrough()]
    internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
    {
        var functionPointer = GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer();
        return (delegate*<void*>)functionPointer.ToPointer();
    }

    /// <summary>
    /// The message string sits 12 bytes into the logic_error.
    /// </summary>
    internal static unsafe sbyte* LogicErrorWhat(std.logic_error* error)
    {
        return yx((std.m*)((nint)error + 12));
    }

    /// <summary>
    /// This lays out a 128-byte CScanLine: doubles at 0..48, ints 1 and 96 at 56 and 60, a one-byte
    /// flag at 64, -1 at 96, and zeros elsewhere up to offset 124. The size must match the 128-byte
    /// stride used by the scan-line vector.
    /// </summary>
    internal static unsafe CScanLine* CScanLineConstruct(CScanLine* self)
    {
        *(double*)self = 0.0;
        *(double*)((nint)self + 8) = 0.0;
        *(double*)((nint)self + 16) = 0.0;
        *(double*)((nint)self + 24) = 0.0;
        *(double*)((nint)self + 32) = 0.0;
        *(double*)((nint)self + 40) = 0.0;
        *(double*)((nint)self + 48) = 0.0;
        *(int*)((nint)self + 56) = 1;
        *(int*)((nint)self + 60) = 96;
        *(sbyte*)((nint)self + 64) = 1;
        *(double*)((nint)self + 72) = 0.0;
        *(int*)((nint)self + 80) = 0;
        *(double*)((nint)self + 88) = 0.0;
        *(int*)((nint)self + 96) = -1;
        *(int*)((nint)self + 100) = 0;
        *(double*)((nint)self + 104) = 0.0;
        *(double*)((nint)self + 112) = 0.0;
        *(int*)((nint)self + 120) = 0;
        *(int*)((nint)self + 124) = 0;
        return self;
    }

    /// <summary>
    /// Only the string member at offset 4 is initialised. The int at offset 0 is left as is.
    /// </summary>
    internal static unsafe CEventBase* CEventBaseConstruct(CEventBase* self)
    {
        zd((ATL.r*)((nint)self + 4));
        return self;
    }

    internal static unsafe void CEventBaseDestruct(CEventBase* self)
    {
        ze((ATL.r*)((nint)self + 4));
    }

    /// <summary>
    /// In the copy constructor, zd builds a new string from the source; the assignment form below
    /// uses zc on an existing one.
    /// </summary>
    [SpecialName]
    internal static unsafe CEventBase* CEventBaseCopyConstruct(CEventBase* self, CEventBase* other)
    {
        *(int*)self = *(int*)other;
        zd((ATL.r*)((nint)self + 4), (ATL.r*)((nint)other + 4));
        return self;
    }

    internal static unsafe CEventBase* CEventBaseAssign(CEventBase* self, CEventBase* other)
    {
        *(int*)self = *(int*)other;
        zc((ATL.r*)((nint)self + 4), (ATL.r*)((nint)other + 4));
        return self;
    }

    /// <summary>
    /// In each CEvent* type the CEventBase sits at offset 4. Its string member sits 4 bytes
    /// further, at offset 8 from the outer object.
    /// </summary>
    internal static unsafe void CEventNoArgsDestruct(CEventNoArgs* self)
    {
        CEventNoArgs* eventBase;
        if (self != null)
        {
            eventBase = (CEventNoArgs*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    /// <summary>
    /// This copies the base's leading int and assigns the string through zc. Only the embedded base
    /// is touched, not the outer word at offset 0.
    /// </summary>
    internal static unsafe CEventNoArgs* CEventNoArgsAssign(CEventNoArgs* self, CEventNoArgs* other)
    {
        CEventNoArgs* source;
        if (other != null)
        {
            source = (CEventNoArgs*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventPositionDestruct(CEventPosition* self)
    {
        CEventPosition* eventBase;
        if (self != null)
        {
            eventBase = (CEventPosition*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventPosition* CEventPositionAssign(CEventPosition* self, CEventPosition* other)
    {
        CEventPosition* source;
        if (other != null)
        {
            source = (CEventPosition*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventPositionQualityDestruct(CEventPositionQuality* self)
    {
        CEventPositionQuality* eventBase;
        if (self != null)
        {
            eventBase = (CEventPositionQuality*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventPositionQuality* CEventPositionQualityAssign(CEventPositionQuality* self, CEventPositionQuality* other)
    {
        CEventPositionQuality* source;
        if (other != null)
        {
            source = (CEventPositionQuality*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventTransformQualityDestruct(CEventTransformQuality* self)
    {
        CEventTransformQuality* eventBase;
        if (self != null)
        {
            eventBase = (CEventTransformQuality*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventTransformQuality* CEventTransformQualityAssign(CEventTransformQuality* self, CEventTransformQuality* other)
    {
        CEventTransformQuality* source;
        if (other != null)
        {
            source = (CEventTransformQuality*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventVectorQualityDestruct(CEventVectorQuality* self)
    {
        CEventVectorQuality* eventBase;
        if (self != null)
        {
            eventBase = (CEventVectorQuality*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventVectorQuality* CEventVectorQualityAssign(CEventVectorQuality* self, CEventVectorQuality* other)
    {
        CEventVectorQuality* source;
        if (other != null)
        {
            source = (CEventVectorQuality*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventFocusLimitsDestruct(CEventFocusLimits* self)
    {
        CEventFocusLimits* eventBase;
        if (self != null)
        {
            eventBase = (CEventFocusLimits*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventFocusLimits* CEventFocusLimitsAssign(CEventFocusLimits* self, CEventFocusLimits* other)
    {
        CEventFocusLimits* source;
        if (other != null)
        {
            source = (CEventFocusLimits*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventScanDestruct(CEventScan* self)
    {
        CEventScan* eventBase;
        if (self != null)
        {
            eventBase = (CEventScan*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventScan* CEventScanAssign(CEventScan* self, CEventScan* other)
    {
        CEventScan* source;
        if (other != null)
        {
            source = (CEventScan*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventStatusDestruct(CEventStatus* self)
    {
        CEventStatus* eventBase;
        if (self != null)
        {
            eventBase = (CEventStatus*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventStatus* CEventStatusAssign(CEventStatus* self, CEventStatus* other)
    {
        CEventStatus* source;
        if (other != null)
        {
            source = (CEventStatus*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventRedLaserIntensityDestruct(CEventRedLaserIntensity* self)
    {
        CEventRedLaserIntensity* eventBase;
        if (self != null)
        {
            eventBase = (CEventRedLaserIntensity*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventRedLaserIntensity* CEventRedLaserIntensityAssign(CEventRedLaserIntensity* self, CEventRedLaserIntensity* other)
    {
        CEventRedLaserIntensity* source;
        if (other != null)
        {
            source = (CEventRedLaserIntensity*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventCameraFocusDestruct(CEventCameraFocus* self)
    {
        CEventCameraFocus* eventBase;
        if (self != null)
        {
            eventBase = (CEventCameraFocus*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventCameraFocus* CEventCameraFocusAssign(CEventCameraFocus* self, CEventCameraFocus* other)
    {
        CEventCameraFocus* source;
        if (other != null)
        {
            source = (CEventCameraFocus*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventCameraZoomDestruct(CEventCameraZoom* self)
    {
        CEventCameraZoom* eventBase;
        if (self != null)
        {
            eventBase = (CEventCameraZoom*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventCameraZoom* CEventCameraZoomAssign(CEventCameraZoom* self, CEventCameraZoom* other)
    {
        CEventCameraZoom* source;
        if (other != null)
        {
            source = (CEventCameraZoom*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventCameraAutoFocusDestruct(CEventCameraAutoFocus* self)
    {
        CEventCameraAutoFocus* eventBase;
        if (self != null)
        {
            eventBase = (CEventCameraAutoFocus*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventCameraAutoFocus* CEventCameraAutoFocusAssign(CEventCameraAutoFocus* self, CEventCameraAutoFocus* other)
    {
        CEventCameraAutoFocus* source;
        if (other != null)
        {
            source = (CEventCameraAutoFocus*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventSNRMsgDestruct(CEventSNRMsg* self)
    {
        CEventSNRMsg* eventBase;
        if (self != null)
        {
            eventBase = (CEventSNRMsg*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventSNRMsg* CEventSNRMsgAssign(CEventSNRMsg* self, CEventSNRMsg* other)
    {
        CEventSNRMsg* source;
        if (other != null)
        {
            source = (CEventSNRMsg*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventEnvironmentMsgDestruct(CEventEnvironmentMsg* self)
    {
        CEventEnvironmentMsg* eventBase;
        if (self != null)
        {
            eventBase = (CEventEnvironmentMsg*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventEnvironmentMsg* CEventEnvironmentMsgAssign(CEventEnvironmentMsg* self, CEventEnvironmentMsg* other)
    {
        CEventEnvironmentMsg* source;
        if (other != null)
        {
            source = (CEventEnvironmentMsg*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    internal static unsafe void CEventFocusTypeDestruct(CEventFocusType* self)
    {
        CEventFocusType* eventBase;
        if (self != null)
        {
            eventBase = (CEventFocusType*)((nint)self + 4);
        }
        else
        {
            eventBase = null;
        }
        ze((ATL.r*)((nint)eventBase + 4));
    }

    internal static unsafe CEventFocusType* CEventFocusTypeAssign(CEventFocusType* self, CEventFocusType* other)
    {
        CEventFocusType* source;
        if (other != null)
        {
            source = (CEventFocusType*)((nint)other + 4);
        }
        else
        {
            source = null;
        }
        var target = (CEventBase*)((nint)self + 4);
        *(int*)target = *(int*)source;
        zc((ATL.r*)((nint)target + 4), (ATL.r*)((nint)source + 4));
        return self;
    }

    /// <summary>
    /// The string members sit at offsets 0, 4, 8 and 40, and are assigned through zc rather than
    /// copied as words. Plain fields sit at 12..24, with one byte at 24, and the double at 32 is
    /// 8-aligned. The record is 48 bytes, matching SettingDescriptionVectorSize.
    /// </summary>
    internal static unsafe CSettingDescription* CSettingDescriptionAssign(CSettingDescription* self, CSettingDescription* other)
    {
        zc((ATL.r*)self, (ATL.r*)other);
        zc((ATL.r*)((nint)self + 4), (ATL.r*)((nint)other + 4));
        zc((ATL.r*)((nint)self + 8), (ATL.r*)((nint)other + 8));
        *(int*)((nint)self + 12) = *(int*)((nint)other + 12);
        *(int*)((nint)self + 16) = *(int*)((nint)other + 16);
        *(int*)((nint)self + 20) = *(int*)((nint)other + 20);
        *(byte*)((nint)self + 24) = *(byte*)((nint)other + 24);
        *(double*)((nint)self + 32) = *(double*)((nint)other + 32);
        zc((ATL.r*)((nint)self + 40), (ATL.r*)((nint)other + 40));
        return self;
    }

    /// <summary>
    /// The strings at 0, 4, 8 and 28 are assigned through zc. The ints at 12..24 are the four
    /// catalog parameters read by CreateTarget, and offset 40 holds the owning CWorker. The record
    /// is 44 bytes, matching TargetDescriptionVectorSize.
    /// </summary>
    internal static unsafe CTargetDescription* CTargetDescriptionAssign(CTargetDescription* self, CTargetDescription* other)
    {
        zc((ATL.r*)self, (ATL.r*)other);
        zc((ATL.r*)((nint)self + 4), (ATL.r*)((nint)other + 4));
        zc((ATL.r*)((nint)self + 8), (ATL.r*)((nint)other + 8));
        *(int*)((nint)self + 12) = *(int*)((nint)other + 12);
        *(int*)((nint)self + 16) = *(int*)((nint)other + 16);
        *(int*)((nint)self + 20) = *(int*)((nint)other + 20);
        *(int*)((nint)self + 24) = *(int*)((nint)other + 24);
        zc((ATL.r*)((nint)self + 28), (ATL.r*)((nint)other + 28));
        *(int*)((nint)self + 32) = *(int*)((nint)other + 32);
        *(int*)((nint)self + 36) = *(int*)((nint)other + 36);
        *(int*)((nint)self + 40) = *(int*)((nint)other + 40);
        return self;
    }

    /// <summary>
    /// The controller owns one 44-byte CWorker. If CWorkerConstruct throws, the finally frees the
    /// raw block so it does not leak.
    /// </summary>
    internal static unsafe ClrInterfaceCPP.ClrController* ClrControllerConstruct(ClrInterfaceCPP.ClrController* self, HWND__* parent)
    {
        var memory = (CWorker*)@new(44u);
        var constructed = false;
        CWorker* worker;
        try
        {
            if (memory != null)
            {
                worker = CWorkerConstruct(memory, parent);
                constructed = true;
            }
            else
            {
                worker = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        *(int*)self = (int)worker;
        return self;
    }

    internal static unsafe void ClrControllerDestruct(ClrInterfaceCPP.ClrController* self)
    {
        // The destructor runs before the memory is freed, so the COM references held by the worker
        // are released first.
        var worker = (CWorker*)(*(int*)self);
        if (worker != null)
        {
            CWorkerDestruct(worker);
            delete((void*)worker);
        }
    }

    /// <summary>
    /// This always returns null.
    /// </summary>
    internal static unsafe HBITMAP__* ClrControllerGetBitmap(ClrInterfaceCPP.ClrController* self, int rotated)
    {
        return null;
    }

    /// <summary>
    /// This always returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ClrControllerQueryFirst(ClrInterfaceCPP.ClrController* self)
    {
        return false;
    }

    /// <summary>
    /// This always returns false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ClrControllerQuerySecond(ClrInterfaceCPP.ClrController* self)
    {
        return false;
    }

    /// <summary>
    /// This always returns false, and the output pointers are not written.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ClrControllerPixelToAngleDelta(ClrInterfaceCPP.ClrController* self, double dX, double dY, double dAz, double dEl, double* pdAzDelta, double* pdElDelta)
    {
        return false;
    }

    /// <summary>
    /// This always returns false, and the output pointers are not written.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ClrControllerAngleDeltaToPixel(ClrInterfaceCPP.ClrController* self, double dAz, double dEl, double dAzDelta, double dElDelta, double* pdX, double* pdY)
    {
        return false;
    }

    internal static unsafe int ClrControllerGetKeyboardHookMask(ClrInterfaceCPP.ClrController* self)
    {
        DiagnosticLog.Instance.Log("ClrController::GetKeyboardHookMask");
        // The mask comes from the shared KeyboardHookClr instance, not from this controller.
        return (int)KeyboardHookClr.Instance.HookMask;
    }

    internal static unsafe void ScanMeasurementVectorDestruct(std.n* self)
    {
        // Every vector here keeps first at offset 4, last (one past the used elements) at 8, and
        // end of storage at 12. Offset 0 is never touched by these helpers.
        var first = (uint)(*(int*)((nint)self + 4));
        if (first != 0u)
        {
            delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    internal static unsafe uint ScanLineVectorSize(std.o* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            // A CScanLine is 128 bytes, so shifting the byte span right by 7 gives the element
            // count. For example, first = 0x1000 and last = 0x1180 give 384 bytes, which is 3
            // lines.
            result = *(int*)((nint)self + 8) - (int)first >> 7;
        }
        return (uint)result;
    }

    internal static unsafe CScanLine* ScanLineVectorAt(std.o* self, uint position)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        // Index checks use the same 128-byte stride as ScanLineVectorSize. An index equal to the
        // count fails, as does any index on an unallocated vector.
        if (first == 0u || position >= (uint)(*(int*)((nint)self + 8) - (int)first >> 7))
        {
            _invalid_parameter_noinfo();
        }
        // The element address is first + position * 128, computed in 32 bits.
        return (CScanLine*)((int)(position * 128u) + *(int*)((nint)self + 4));
    }

    internal static unsafe uint AzElRangeVectorSize(std.p* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            // A CAzElRange is three doubles, 24 bytes. A 72-byte span is 3 elements.
            result = (*(int*)((nint)self + 8) - (int)first) / 24;
        }
        return (uint)result;
    }

    internal static unsafe CAzElRange* AzElRangeVectorAt(std.p* self, uint position)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        if (first == 0u || position >= (uint)((*(int*)((nint)self + 8) - (int)first) / 24))
        {
            _invalid_parameter_noinfo();
        }
        return (CAzElRange*)((int)(position * 24u) + *(int*)((nint)self + 4));
    }

    /// <summary>
    /// The iterator holds the owning vector in its first word and the element pointer at offset 4.
    /// first must not exceed last.
    /// </summary>
    internal static unsafe std.k* ScanMeasurementVectorBegin(std.n* self, std.k* iterator)
    {
        var first = (CScanMeasurement*)(*(int*)((nint)self + 4));
        *(int*)iterator = 0;
        if (!((nuint)first <= (uint)(*(int*)((nint)self + 8))))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = (int)self;
        *(int*)((nint)iterator + 4) = (int)first;
        return iterator;
    }

    /// <summary>
    /// The end iterator points at last. A first beyond last goes to the invalid-parameter handler.
    /// </summary>
    internal static unsafe std.k* ScanMeasurementVectorEnd(std.n* self, std.k* iterator)
    {
        var last = (CScanMeasurement*)(*(int*)((nint)self + 8));
        *(int*)iterator = 0;
        if (!((uint)(*(int*)((nint)self + 4)) <= (nuint)last))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = (int)self;
        *(int*)((nint)iterator + 4) = (int)last;
        return iterator;
    }

    internal static unsafe uint ScanMeasurementVectorSize(std.n* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            // A CScanMeasurement is 56 bytes. A null first pointer means no storage, and the size
            // is 0.
            result = (*(int*)((nint)self + 8) - (int)first) / 56;
        }
        return (uint)result;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ScanMeasurementVectorBuy(std.n* self, uint capacity)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        // The vector is emptied before the size test, so a zero request leaves a valid empty
        // vector and reports false without allocating.
        if (capacity == 0u)
        {
            return false;
        }
        // The cap keeps capacity * 56 within 32 bits: 76695844 * 56 = 4294967264, just under 2^32,
        // so the end-of-storage sum on the next lines cannot wrap.
        if (capacity > 76695844u)
        {
            rc();
        }
        var buffer = re((std.q*)self, capacity);
        *(int*)((nint)self + 4) = (int)buffer;
        *(int*)((nint)self + 8) = (int)buffer;
        *(int*)((nint)self + 12) = (int)capacity * 56 + (int)buffer;
        return true;
    }

    internal static unsafe void ScanMeasurementVectorTidy(std.n* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        if (first != 0u)
        {
            delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    internal static unsafe void ScanMeasurementDeallocate(std.q* allocator, CScanMeasurement* pointer, uint count)
    {
        delete((void*)pointer);
    }

    /// <summary>
    /// The IUnknown taken here keeps the CTargetWorker reachable from native memory. It stays alive
    /// until CTargetDestruct releases it.
    /// </summary>
    internal static unsafe CTarget* CTargetConstruct(CTarget* self)
    {
        var value = Marshal.GetIUnknownForObject(new CTargetWorker(self));
        *(int*)((nint)self + 8) = (int)value.ToPointer();
        return self;
    }

    internal static unsafe void CTargetDestruct(CTarget* self)
    {
        // A zero slot means no wrapper was created; nothing is released then.
        var unknown = (uint)(*(int*)((nint)self + 8));
        if (unknown != 0u)
        {
            var value = new IntPtr(unknown);
            Marshal.Release(value);
        }
    }

    internal static unsafe void CTargetNoOperation(CTarget* self)
    {
    }

    /// <summary>
    /// This fails if offset 8 holds no CTargetWorker, so it must only be called on a target built
    /// by CTargetConstruct or CreateTarget.
    /// </summary>
    internal static unsafe void CTargetReset(CTarget* self)
    {
        var value = new IntPtr(*(int*)((nint)self + 8));
        ((CTargetWorker)Marshal.GetObjectForIUnknown(value)).GetTarget().Reset();
    }

    internal static unsafe void AzElRangeVectorDestruct(std.p* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        if (first != 0u)
        {
            delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    internal static unsafe CAzElRange* AzElRangeVectorAtConst(std.p* self, uint position)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        if (first == 0u || position >= (uint)((*(int*)((nint)self + 8) - (int)first) / 24))
        {
            _invalid_parameter_noinfo();
        }
        return (CAzElRange*)((int)(position * 24u) + *(int*)((nint)self + 4));
    }

    internal static unsafe void AzElRangeVectorClear(std.p* self)
    {
        var last = (CAzElRange*)(*(int*)((nint)self + 8));
        // Both checks require first <= last before anything is changed; a violation goes to the
        // invalid-parameter handler.
        if (!((uint)(*(int*)((nint)self + 4)) <= (nuint)last))
        {
            _invalid_parameter_noinfo();
        }
        var first = (CAzElRange*)(*(int*)((nint)self + 4));
        if (!((nuint)first <= (uint)(*(int*)((nint)self + 8))))
        {
            _invalid_parameter_noinfo();
        }
        // With last equal to the current end, the tail move copies nothing. The new end it returns
        // is first, which empties the vector without freeing storage.
        if (first != last)
        {
            *(int*)((nint)self + 8) = (int)tn(last, (CAzElRange*)(*(int*)((nint)self + 8)), first);
        }
    }

    internal static unsafe uint AzElRangePairVectorSize(std.av* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            // A CAzElRangePair is six doubles, 48 bytes.
            result = (*(int*)((nint)self + 8) - (int)first) / 48;
        }
        return (uint)result;
    }

    internal static unsafe CAzElRangePair* AzElRangePairVectorAt(std.av* self, uint position)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        if (first == 0u || position >= (uint)((*(int*)((nint)self + 8) - (int)first) / 48))
        {
            _invalid_parameter_noinfo();
        }
        return (CAzElRangePair*)((int)(position * 48u) + *(int*)((nint)self + 4));
    }

    internal static unsafe void AzElRangePairVectorClear(std.av* self)
    {
        var last = (CAzElRangePair*)(*(int*)((nint)self + 8));
        if (!((uint)(*(int*)((nint)self + 4)) <= (nuint)last))
        {
            _invalid_parameter_noinfo();
        }
        var first = (CAzElRangePair*)(*(int*)((nint)self + 4));
        if (!((nuint)first <= (uint)(*(int*)((nint)self + 8))))
        {
            _invalid_parameter_noinfo();
        }
        if (first != last)
        {
            *(int*)((nint)self + 8) = (int)to(last, (CAzElRangePair*)(*(int*)((nint)self + 8)), first);
        }
    }

    internal static unsafe uint AzElRangeVectorVectorSize(std.aw* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            // Each inner AzEl-range vector is 16 bytes (a 4-byte leading word plus
            // first/last/end), hence the shift by 4.
            result = *(int*)((nint)self + 8) - (int)first >> 4;
        }
        return (uint)result;
    }

    internal static unsafe std.p* AzElRangeVectorVectorAt(std.aw* self, uint position)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        if (first == 0u || position >= (uint)(*(int*)((nint)self + 8) - (int)first >> 4))
        {
            _invalid_parameter_noinfo();
        }
        return (std.p*)((int)(position * 16u) + *(int*)((nint)self + 4));
    }

    internal static unsafe void AzElRangeVectorVectorClear(std.aw* self)
    {
        var last = (std.p*)(*(int*)((nint)self + 8));
        if (!((uint)(*(int*)((nint)self + 4)) <= (nuint)last))
        {
            _invalid_parameter_noinfo();
        }
        var first = (std.p*)(*(int*)((nint)self + 4));
        if (!((nuint)first <= (uint)(*(int*)((nint)self + 8))))
        {
            _invalid_parameter_noinfo();
        }
        if (first != last)
        {
            // The tail copy puts newLast at first, so every inner vector from there to the old end
            // has its buffer freed before the end pointer moves back.
            var newLast = AzElRangeVectorCopy(last, (std.p*)(*(int*)((nint)self + 8)), first);
            AzElRangeVectorDestroyRange(newLast, (std.p*)(*(int*)((nint)self + 8)), (std.bd*)self);
            *(int*)((nint)self + 8) = (int)newLast;
        }
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool AzElRangeVectorBuy(std.p* self, uint capacity)
    {
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        if (capacity == 0u)
        {
            return false;
        }
        // The cap keeps capacity * 24 within 32 bits: 178956970 * 24 = 4294967280, just under
        // 2^32.
        if (capacity > 178956970u)
        {
            sy();
        }
        var buffer = ta((std.bb*)self, capacity);
        *(int*)((nint)self + 4) = (int)buffer;
        *(int*)((nint)self + 8) = (int)buffer;
        *(int*)((nint)self + 12) = (int)capacity * 24 + (int)buffer;
        return true;
    }

    internal static unsafe void AzElRangeVectorTidy(std.p* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        if (first != 0u)
        {
            delete((void*)first);
        }
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
    }

    internal static unsafe void AzElRangeDeallocate(std.bb* allocator, CAzElRange* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe void AzElRangePairDeallocate(std.bc* allocator, CAzElRangePair* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe void AzElRangeVectorVectorDestroy(std.aw* self, std.p* first, std.p* last)
    {
        AzElRangeVectorDestroyRange(first, last, (std.bd*)self);
    }

    internal static unsafe void AzElRangeVectorDeallocate(std.bd* allocator, std.p* pointer, uint count)
    {
        delete((void*)pointer);
    }

    /// <summary>
    /// This uses the same two-word iterator layout as the scan-measurement iterators.
    /// </summary>
    internal static unsafe std.au* AzElRangeVectorBegin(std.p* self, std.au* iterator)
    {
        var first = (CAzElRange*)(*(int*)((nint)self + 4));
        *(int*)iterator = 0;
        if (!((nuint)first <= (uint)(*(int*)((nint)self + 8))))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = (int)self;
        *(int*)((nint)iterator + 4) = (int)first;
        return iterator;
    }

    internal static unsafe std.au* AzElRangeVectorEnd(std.p* self, std.au* iterator)
    {
        var last = (CAzElRange*)(*(int*)((nint)self + 8));
        *(int*)iterator = 0;
        if (!((uint)(*(int*)((nint)self + 4)) <= (nuint)last))
        {
            _invalid_parameter_noinfo();
        }
        *(int*)iterator = (int)self;
        *(int*)((nint)iterator + 4) = (int)last;
        return iterator;
    }

    internal static unsafe std.p* AzElRangeVectorCopy(std.p* first, std.p* last, std.p* destination)
    {
        // The result is the destination advanced by the number of whole 16-byte elements. A
        // 48-byte range gives 3 elements, so the result is destination + 48.
        var result = (std.p*)((((nint)last - (nint)first) >> 4) * 16 + (nint)destination);
        var current = first;
        if (first != last)
        {
            // offset maps each source element to its destination counterpart. Elements are
            // assigned front to back, so an overlapping destination must lie below the source.
            var offset = (int)((nint)destination - (nint)first);
            do
            {
                AzElRangeVectorAssign((std.p*)(offset + (nint)current), current);
                current = (std.p*)((nint)current + 16);
            }
            while (current != last);
        }
        return result;
    }

    internal static unsafe void AzElRangeFill(CAzElRange* first, CAzElRange* last, CAzElRange* value)
    {
        var current = first;
        if (first != last)
        {
            var secondValue = (CAzElRange*)((nint)value + 8);
            var thirdValue = (CAzElRange*)((nint)value + 16);
            do
            {
                *(double*)current = *(double*)value;
                *(double*)((nint)current + 8) = *(double*)secondValue;
                *(double*)((nint)current + 16) = *(double*)thirdValue;
                current = (CAzElRange*)((nint)current + 24);
            }
            while (current != last);
        }
    }

    internal static unsafe void AzElRangeVectorDestroyRange(std.p* first, std.p* last, std.bd* allocator)
    {
        if (first != last)
        {
            // The walk starts at the first/last/end triple of each 16-byte element (offset 4). The
            // loop ends when that pointer, minus 4, reaches last.
            var current = (std.p*)((nint)first + 4);
            do
            {
                var buffer = (uint)(*(int*)current);
                if (buffer != 0u)
                {
                    delete((void*)buffer);
                }
                *(int*)current = 0;
                *(int*)((nint)current + 4) = 0;
                *(int*)((nint)current + 8) = 0;
                current = (std.p*)((nint)current + 16);
            }
            while ((nint)current - 4 != (nint)last);
        }
    }

    internal static unsafe std.p* AzElRangeVectorMoveBackward(std.p* first, std.p* last, std.p* destination)
    {
        // The result is destination moved back by the whole-element byte span. The range is walked
        // from the back, so an overlapping destination must lie above the source.
        var result = (std.p*)((nint)destination - (((nint)last - (nint)first) >> 4) * 16);
        var current = last;
        if (first != last)
        {
            var offset = (int)((nint)destination - (nint)last);
            do
            {
                current = (std.p*)((nint)current - 16);
                // Elements are swapped, not copied. Buffer ownership moves to the destination, and
                // the displaced triple comes back to the source slot.
                AzElRangeVectorSwap((std.p*)(offset + (nint)current), current);
            }
            while (current != first);
        }
        return result;
    }

    internal static unsafe CAzElRange* AzElRangeCopy(CAzElRange* first, CAzElRange* last, CAzElRange* destination, std.random_access_iterator_tag iteratorCategory, std._Nonscalar_ptr_iterator_tag pointerCategory, std._Range_checked_iterator_tag rangeChecked)
    {
        // Only whole 24-byte elements count toward the returned end. Copying runs front to back.
        var result = (CAzElRange*)(((nint)last - (nint)first) / 24 * 24 + (nint)destination);
        var source = first;
        if (first != last)
        {
            var target = destination;
            do
            {
                *(double*)target = *(double*)source;
                *(double*)((nint)target + 8) = *(double*)((nint)source + 8);
                *(double*)((nint)target + 16) = *(double*)((nint)source + 16);
                source = (CAzElRange*)((nint)source + 24);
                target = (CAzElRange*)((nint)target + 24);
            }
            while (source != last);
        }
        return result;
    }

    internal static unsafe void AzElRangePairFill(CAzElRangePair* first, CAzElRangePair* last, CAzElRangePair* value)
    {
        if (first != last)
        {
            do
            {
                *(double*)first = *(double*)value;
                *(double*)((nint)first + 8) = *(double*)((nint)value + 8);
                *(double*)((nint)first + 16) = *(double*)((nint)value + 16);
                *(double*)((nint)first + 24) = *(double*)((nint)value + 24);
                *(double*)((nint)first + 32) = *(double*)((nint)value + 32);
                *(double*)((nint)first + 40) = *(double*)((nint)value + 40);
                first = (CAzElRangePair*)((nint)first + 48);
            }
            while (first != last);
        }
    }

    internal static unsafe std.p* AzElRangeVectorAssign(std.p* self, std.p* right)
    {
        // Self-assignment is skipped. Otherwise the vector could free the buffer it is about to
        // copy from.
        if (self != right)
        {
            var rightFirst = (uint)(*(int*)((nint)right + 4));
            var rightLast = 0;
            var rightSize = 0;
            if (rightFirst != 0u)
            {
                rightLast = *(int*)((nint)right + 8);
                rightSize = (rightLast - (int)rightFirst) / 24;
            }
            // An empty or unallocated source clears this vector but keeps its storage.
            if (rightSize == 0)
            {
                AzElRangeVectorClear(self);
            }
            else
            {
                var selfFirst = (uint)(*(int*)((nint)self + 4));
                int selfSize;
                if (selfFirst == 0u)
                {
                    selfSize = 0;
                }
                else
                {
                    selfSize = (*(int*)((nint)self + 8) - (int)selfFirst) / 24;
                }
                // The source fits in the live elements. The source is copied over the front, and
                // the end is set to first + source size * 24.
                if ((uint)rightSize <= (uint)selfSize)
                {
                    tn((CAzElRange*)rightFirst, (CAzElRange*)rightLast, (CAzElRange*)selfFirst);
                    var newFirst = (uint)(*(int*)((nint)right + 4));
                    int newSize;
                    if (newFirst == 0u)
                    {
                        newSize = 0;
                    }
                    else
                    {
                        newSize = (*(int*)((nint)right + 8) - (int)newFirst) / 24;
                    }
                    *(int*)((nint)self + 8) = newSize * 24 + *(int*)((nint)self + 4);
                }
                else
                {
                    int selfCapacity;
                    if (selfFirst == 0u)
                    {
                        selfCapacity = 0;
                    }
                    else
                    {
                        selfCapacity = (*(int*)((nint)self + 12) - (int)selfFirst) / 24;
                    }
                    // The source fits in capacity but not in the live elements. The first selfSize
                    // source items overwrite the existing elements, and the rest are constructed
                    // in the spare space after the old end.
                    if ((uint)rightSize <= (uint)selfCapacity)
                    {
                        // middle is the source position that matches this vector's current end.
                        // Example: with 2 live elements, middle is rightFirst + 48.
                        var middle = (CAzElRange*)(AzElRangeVectorSize(self) * 24u + rightFirst);
                        tn((CAzElRange*)rightFirst, middle, (CAzElRange*)selfFirst);
                        *(int*)((nint)self + 8) = (int)uo(self, middle, (CAzElRange*)(*(int*)((nint)right + 8)), (CAzElRange*)(*(int*)((nint)self + 8)));
                    }
                    else
                    {
                        // The source exceeds capacity. The old buffer is freed first and then
                        // replaced by one sized exactly to the source; if the source size is 0,
                        // Buy leaves the vector empty.
                        if (selfFirst != 0u)
                        {
                            delete((void*)selfFirst);
                        }
                        if (AzElRangeVectorBuy(self, AzElRangeVectorSize(right)))
                        {
                            *(int*)((nint)self + 8) = (int)uo(self, (CAzElRange*)(*(int*)((nint)right + 4)), (CAzElRange*)(*(int*)((nint)right + 8)), (CAzElRange*)(*(int*)((nint)self + 4)));
                        }
                    }
                }
            }
        }
        return self;
    }

    /// <summary>
    /// A null target constructs nothing and counts as success. The cleanup path only runs if the
    /// copy throws, and the two-argument delete it calls does nothing.
    /// </summary>
    internal static unsafe void AzElRangeConstructAt(std.bb* allocator, CAzElRange* pointer, CAzElRange* value)
    {
        var constructed = false;
        try
        {
            if (pointer != null)
            {
                *(double*)pointer = *(double*)value;
                *(double*)((nint)pointer + 8) = *(double*)((nint)value + 8);
                *(double*)((nint)pointer + 16) = *(double*)((nint)value + 16);
                constructed = true;
            }
            else
            {
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    /// <summary>
    /// tk performs the element construction. A null pointer is passed over without error.
    /// </summary>
    internal static unsafe void AzElRangeVectorConstructAt(std.bd* allocator, std.p* pointer, std.p* value)
    {
        var constructed = false;
        try
        {
            if (pointer != null)
            {
                tk(pointer, value);
                constructed = true;
            }
            else
            {
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe void AzElRangeVectorDestroyAt(std.bd* allocator, std.p* pointer)
    {
        var first = (uint)(*(int*)((nint)pointer + 4));
        if (first != 0u)
        {
            delete((void*)first);
        }
        *(int*)((nint)pointer + 4) = 0;
        *(int*)((nint)pointer + 8) = 0;
        *(int*)((nint)pointer + 12) = 0;
    }

    /// <summary>
    /// This returns the destination one past the last element written.
    /// </summary>
    internal static unsafe CAzElRangePair* AzElRangePairCopy(CAzElRangePair* first, CAzElRangePair* last, CAzElRangePair* destination, std.forward_iterator_tag iteratorCategory, std._Nonscalar_ptr_iterator_tag pointerCategory, std._Range_checked_iterator_tag rangeChecked)
    {
        if (first != last)
        {
            do
            {
                *(double*)destination = *(double*)first;
                *(double*)((nint)destination + 8) = *(double*)((nint)first + 8);
                *(double*)((nint)destination + 16) = *(double*)((nint)first + 16);
                *(double*)((nint)destination + 24) = *(double*)((nint)first + 24);
                *(double*)((nint)destination + 32) = *(double*)((nint)first + 32);
                *(double*)((nint)destination + 40) = *(double*)((nint)first + 40);
                destination = (CAzElRangePair*)((nint)destination + 48);
                first = (CAzElRangePair*)((nint)first + 48);
            }
            while (first != last);
        }
        return destination;
    }

    internal static unsafe CAzElRange* AzElRangeCopyBackward(CAzElRange* first, CAzElRange* last, CAzElRange* destination, std.random_access_iterator_tag iteratorCategory, std._Nonscalar_ptr_iterator_tag pointerCategory, std._Range_checked_iterator_tag rangeChecked)
    {
        // The copy runs from the back, so the destination may overlap the upper part of the source
        // range.
        var result = (CAzElRange*)((nint)destination - ((nint)last - (nint)first) / 24 * 24);
        var source = last;
        if (first != last)
        {
            var target = destination;
            do
            {
                source = (CAzElRange*)((nint)source - 24);
                target = (CAzElRange*)((nint)target - 24);
                *(double*)target = *(double*)source;
                *(double*)((nint)target + 8) = *(double*)((nint)source + 8);
                *(double*)((nint)target + 16) = *(double*)((nint)source + 16);
            }
            while (source != first);
        }
        return result;
    }

    /// <summary>
    /// The returned pointer is the lowest destination element written, or the destination unchanged
    /// if the range is empty.
    /// </summary>
    internal static unsafe CAzElRangePair* AzElRangePairCopyBackward(CAzElRangePair* first, CAzElRangePair* last, CAzElRangePair* destination, std.forward_iterator_tag iteratorCategory, std._Nonscalar_ptr_iterator_tag pointerCategory, std._Range_checked_iterator_tag rangeChecked)
    {
        if (first != last)
        {
            do
            {
                last = (CAzElRangePair*)((nint)last - 48);
                destination = (CAzElRangePair*)((nint)destination - 48);
                *(double*)destination = *(double*)last;
                *(double*)((nint)destination + 8) = *(double*)((nint)last + 8);
                *(double*)((nint)destination + 16) = *(double*)((nint)last + 16);
                *(double*)((nint)destination + 24) = *(double*)((nint)last + 24);
                *(double*)((nint)destination + 32) = *(double*)((nint)last + 32);
                *(double*)((nint)destination + 40) = *(double*)((nint)last + 40);
            }
            while (last != first);
        }
        return destination;
    }

    /// <summary>
    /// Only the first/last/end triple at offsets 4..12 is exchanged. The word at offset 0 stays
    /// with each vector.
    /// </summary>
    internal static unsafe void AzElRangeVectorSwap(std.p* left, std.p* right)
    {
        var first = *(int*)((nint)left + 4);
        *(int*)((nint)left + 4) = *(int*)((nint)right + 4);
        *(int*)((nint)right + 4) = first;
        var last = *(int*)((nint)left + 8);
        *(int*)((nint)left + 8) = *(int*)((nint)right + 8);
        *(int*)((nint)right + 8) = last;
        var end = *(int*)((nint)left + 12);
        *(int*)((nint)left + 12) = *(int*)((nint)right + 12);
        *(int*)((nint)right + 12) = end;
    }

    /// <summary>
    /// This two-argument form releases nothing, so a failed in-place construction never frees
    /// memory it does not own.
    /// </summary>
    internal static unsafe void delete(void* pointer, void* place)
    {
    }

    internal static unsafe CTargetCatalog* CTargetCatalogConstruct(CTargetCatalog* self, CWorker* pWorker)
    {
        *(int*)self = (int)pWorker;
        return self;
    }

    /// <summary>
    /// This resolves a native target description to a managed target through the controller's
    /// catalog. It returns null if the name pair and parameters match no descriptor, or if the
    /// descriptor yields no instance.
    /// </summary>
    internal static unsafe CTarget* CreateTarget(CTargetDescription* description)
    {
        // The description's offset 40 holds the CWorker. Offset 32 of the worker holds the managed
        // controller's IUnknown.
        var worker = (CWorker*)(*(int*)((nint)description + 40));
        var controllerUnknown = new IntPtr(*(int*)((nint)worker + 32));
        var targetCatalog = ((Ralronix.CLR.Controller.ClrController)Marshal.GetObjectForIUnknown(controllerUnknown)).TargetCatalog;
        var parameters = new int[4];
        var index = 0;
        // Four consecutive ints from offset 12 form the parameter array passed to FindDescriptor.
        var current = (CTargetDescription*)((nint)description + 12);
        do
        {
            parameters[index] = *(int*)current;
            index++;
            current = (CTargetDescription*)((nint)current + 4);
        }
        while (index < 4);
        // The two strings are read from the string members at offsets 0 and 28 of the description.
        var targetDescriptor = targetCatalog.FindDescriptor(new string((char*)zi((ATL.al*)description)), new string((char*)zi((ATL.al*)((nint)description + 28))), parameters);
        if (targetDescriptor == null)
        {
            return null;
        }
        var target = targetDescriptor.CreateNewTargetInstance();
        if (target == null)
        {
            return null;
        }
        // A CTarget is 12 bytes. Offset 4 holds the owning worker, and offset 8 holds the IUnknown
        // of the CTargetWorker that carries the managed target.
        var memory = (CTarget*)@new(12u);
        var constructed = false;
        CTarget* result;
        try
        {
            if (memory != null)
            {
                var workerUnknown = Marshal.GetIUnknownForObject(new CTargetWorker(memory));
                *(int*)((nint)memory + 8) = (int)workerUnknown.ToPointer();
                result = memory;
                constructed = true;
            }
            else
            {
                result = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        *(int*)((nint)result + 4) = *(int*)((nint)description + 40);
        var targetWorkerUnknown = new IntPtr(*(int*)((nint)result + 8));
        ((CTargetWorker)Marshal.GetObjectForIUnknown(targetWorkerUnknown)).SetTarget(target);
        return result;
    }

    /// <summary>
    /// A null target is ignored. The IUnknown at offset 8 is released before the 12-byte block
    /// itself is freed.
    /// </summary>
    internal static unsafe void DeleteTarget(CTarget* pTarget)
    {
        if (pTarget != null)
        {
            var unknown = (uint)(*(int*)((nint)pTarget + 8));
            if (unknown != 0u)
            {
                var value = new IntPtr(unknown);
                Marshal.Release(value);
            }
            delete((void*)pTarget);
        }
    }

    internal static unsafe uint TargetDescriptionVectorSize(std.bj* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            result = (*(int*)((nint)self + 8) - (int)first) / 44;
        }
        return (uint)result;
    }

    internal static unsafe uint SettingDescriptionVectorSize(std.bk* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            result = (*(int*)((nint)self + 8) - (int)first) / 48;
        }
        return (uint)result;
    }

    internal static unsafe void TargetDescriptionVectorDestroy(std.bj* self, CTargetDescription* first, CTargetDescription* last)
    {
        var nonscalarPtrIteratorTag = new std._Nonscalar_ptr_iterator_tag();
        wc(first, last, (std.bl*)self, nonscalarPtrIteratorTag);
    }

    internal static unsafe void SettingDescriptionVectorDestroy(std.bk* self, CSettingDescription* first, CSettingDescription* last)
    {
        var nonscalarPtrIteratorTag = new std._Nonscalar_ptr_iterator_tag();
        wd(first, last, (std.bm*)self, nonscalarPtrIteratorTag);
    }

    internal static unsafe void TargetDescriptionDeallocate(std.bl* allocator, CTargetDescription* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe void SettingDescriptionDeallocate(std.bm* allocator, CSettingDescription* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe CTargetDescription* TargetDescriptionCopyRange(CTargetDescription* first, CTargetDescription* last, CTargetDescription* destination)
    {
        // The result counts only whole 44-byte records. A 132-byte range gives 3 records, so the
        // result is destination + 132.
        var result = (CTargetDescription*)(((nint)last - (nint)first) / 44 * 44 + (nint)destination);
        var current = first;
        if (first != last)
        {
            var offset = (int)((nint)destination - (nint)first);
            do
            {
                CTargetDescriptionAssign((CTargetDescription*)(offset + (nint)current), current);
                current = (CTargetDescription*)((nint)current + 44);
            }
            while (current != last);
        }
        return result;
    }

    internal static unsafe CSettingDescription* SettingDescriptionCopyRange(CSettingDescription* first, CSettingDescription* last, CSettingDescription* destination)
    {
        var result = (CSettingDescription*)(((nint)last - (nint)first) / 48 * 48 + (nint)destination);
        var current = first;
        if (first != last)
        {
            var offset = (int)((nint)destination - (nint)first);
            do
            {
                CSettingDescriptionAssign((CSettingDescription*)(offset + (nint)current), current);
                current = (CSettingDescription*)((nint)current + 48);
            }
            while (current != last);
        }
        return result;
    }

    internal static unsafe CTargetDescription* TargetDescriptionCopyBackward(CTargetDescription* first, CTargetDescription* last, CTargetDescription* destination)
    {
        // The copy runs backward, so the destination end may overlap the upper part of the source.
        var result = (CTargetDescription*)((nint)destination - ((nint)last - (nint)first) / 44 * 44);
        var current = last;
        if (first != last)
        {
            var offset = (int)((nint)destination - (nint)last);
            do
            {
                current = (CTargetDescription*)((nint)current - 44);
                CTargetDescriptionAssign((CTargetDescription*)(offset + (nint)current), current);
            }
            while (current != first);
        }
        return result;
    }

    internal static unsafe CSettingDescription* SettingDescriptionCopyBackward(CSettingDescription* first, CSettingDescription* last, CSettingDescription* destination)
    {
        // The copy runs backward in 48-byte steps; the result is the destination minus the
        // whole-record span.
        var result = (CSettingDescription*)((nint)destination - ((nint)last - (nint)first) / 48 * 48);
        var current = last;
        if (first != last)
        {
            var offset = (int)((nint)destination - (nint)last);
            do
            {
                current = (CSettingDescription*)((nint)current - 48);
                CSettingDescriptionAssign((CSettingDescription*)(offset + (nint)current), current);
            }
            while (current != first);
        }
        return result;
    }

    /// <summary>
    /// nl builds the copy in place. The cleanup in finally only matters if it throws.
    /// </summary>
    internal static unsafe void TargetDescriptionConstructAt(std.bl* allocator, CTargetDescription* pointer, CTargetDescription* value)
    {
        var constructed = false;
        try
        {
            if (pointer != null)
            {
                nl(pointer, value);
                constructed = true;
            }
            else
            {
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe void SettingDescriptionConstructAt(std.bm* allocator, CSettingDescription* pointer, CSettingDescription* value)
    {
        var constructed = false;
        try
        {
            if (pointer != null)
            {
                ni(pointer, value);
                constructed = true;
            }
            else
            {
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe uint AzElRangeQualityVectorSize(std.ax* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            // A CAzElRangeQuality is four doubles, 32 bytes, hence the shift by 5.
            result = *(int*)((nint)self + 8) - (int)first >> 5;
        }
        return (uint)result;
    }

    internal static unsafe uint VectorQualityVectorSize(std.ay* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            result = (*(int*)((nint)self + 8) - (int)first) / 56;
        }
        return (uint)result;
    }

    internal static unsafe uint FrameQualityVectorSize(std.ba* self)
    {
        var first = (uint)(*(int*)((nint)self + 4));
        int result;
        if (first == 0u)
        {
            result = 0;
        }
        else
        {
            result = (*(int*)((nint)self + 8) - (int)first) / 56;
        }
        return (uint)result;
    }

    internal static unsafe void AzElRangeQualityDeallocate(std.be* allocator, CAzElRangeQuality* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe void VectorQualityDeallocate(std.bf* allocator, CVectorQuality* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe void FrameQualityDeallocate(std.bg* allocator, CFrameQuality* pointer, uint count)
    {
        delete((void*)pointer);
    }

    internal static unsafe void AzElRangeQualityFill(CAzElRangeQuality* first, CAzElRangeQuality* last, CAzElRangeQuality* value)
    {
        if (first != last)
        {
            var current = first;
            do
            {
                *(double*)current = *(double*)value;
                *(double*)((nint)current + 8) = *(double*)((nint)value + 8);
                *(double*)((nint)current + 16) = *(double*)((nint)value + 16);
                *(double*)((nint)current + 24) = *(double*)((nint)value + 24);
                current = (CAzElRangeQuality*)((nint)current + 32);
            }
            while (current != last);
        }
    }

    internal static unsafe void VectorQualityFill(CVectorQuality* first, CVectorQuality* last, CVectorQuality* value)
    {
        if (first != last)
        {
            do
            {
                *(double*)first = *(double*)value;
                *(double*)((nint)first + 8) = *(double*)((nint)value + 8);
                *(double*)((nint)first + 16) = *(double*)((nint)value + 16);
                *(double*)((nint)first + 24) = *(double*)((nint)value + 24);
                *(double*)((nint)first + 32) = *(double*)((nint)value + 32);
                *(double*)((nint)first + 40) = *(double*)((nint)value + 40);
                *(double*)((nint)first + 48) = *(double*)((nint)value + 48);
                first = (CVectorQuality*)((nint)first + 56);
            }
            while (first != last);
        }
    }

    internal static unsafe void FrameQualityFill(CFrameQuality* first, CFrameQuality* last, CFrameQuality* value)
    {
        if (first != last)
        {
            do
            {
                *(double*)first = *(double*)value;
                *(double*)((nint)first + 8) = *(double*)((nint)value + 8);
                *(double*)((nint)first + 16) = *(double*)((nint)value + 16);
                *(double*)((nint)first + 24) = *(double*)((nint)value + 24);
                *(double*)((nint)first + 32) = *(double*)((nint)value + 32);
                *(double*)((nint)first + 40) = *(double*)((nint)value + 40);
                *(double*)((nint)first + 48) = *(double*)((nint)value + 48);
                first = (CFrameQuality*)((nint)first + 56);
            }
            while (first != last);
        }
    }

    internal static unsafe void AzElRangeQualityConstructAt(std.be* allocator, CAzElRangeQuality* pointer, CAzElRangeQuality* value)
    {
        var constructed = false;
        try
        {
            if (pointer != null)
            {
                *(double*)pointer = *(double*)value;
                *(double*)((nint)pointer + 8) = *(double*)((nint)value + 8);
                *(double*)((nint)pointer + 16) = *(double*)((nint)value + 16);
                *(double*)((nint)pointer + 24) = *(double*)((nint)value + 24);
                constructed = true;
            }
            else
            {
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    internal static unsafe CAzElRangeQuality* AzElRangeQualityCopyBackward(CAzElRangeQuality* first, CAzElRangeQuality* last, CAzElRangeQuality* destination, std.random_access_iterator_tag iteratorCategory, std._Nonscalar_ptr_iterator_tag pointerCategory, std._Range_checked_iterator_tag rangeChecked)
    {
        // The result moves back by whole 32-byte elements; a 96-byte range gives destination - 96.
        var result = (CAzElRangeQuality*)((nint)destination - (((nint)last - (nint)first) >> 5) * 32);
        var source = last;
        if (first != last)
        {
            var target = destination;
            do
            {
                source = (CAzElRangeQuality*)((nint)source - 32);
                target = (CAzElRangeQuality*)((nint)target - 32);
                *(double*)target = *(double*)source;
                *(double*)((nint)target + 8) = *(double*)((nint)source + 8);
                *(double*)((nint)target + 16) = *(double*)((nint)source + 16);
                *(double*)((nint)target + 24) = *(double*)((nint)source + 24);
            }
            while (source != first);
        }
        return result;
    }

    internal static unsafe void VectorQualityConstructAt(CVectorQuality* pointer, CVectorQuality* value)
    {
        var constructed = false;
        try
        {
            if (pointer != null)
            {
                *(double*)pointer = *(double*)value;
                *(double*)((nint)pointer + 8) = *(double*)((nint)value + 8);
                *(double*)((nint)pointer + 16) = *(double*)((nint)value + 16);
                *(double*)((nint)pointer + 24) = *(double*)((nint)value + 24);
                *(double*)((nint)pointer + 24 + 8) = *(double*)((nint)value + 24 + 8);
                *(double*)((nint)pointer + 24 + 16) = *(double*)((nint)value + 24 + 16);
                *(double*)((nint)pointer + 48) = *(double*)((nint)value + 48);
                constructed = true;
            }
            else
            {
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)pointer, (void*)pointer);
            }
        }
    }

    /// <summary>
    /// The copy runs in 56-byte steps from the back. The returned pointer is the lowest destination
    /// written.
    /// </summary>
    internal static unsafe CVectorQuality* VectorQualityCopyBackward(CVectorQuality* first, CVectorQuality* last, CVectorQuality* destination, std.forward_iterator_tag iteratorCategory, std._Nonscalar_ptr_iterator_tag pointerCategory, std._Range_checked_iterator_tag rangeChecked)
    {
        if (first != last)
        {
            do
            {
                last = (CVectorQuality*)((nint)last - 56);
                destination = (CVectorQuality*)((nint)destination - 56);
                *(double*)destination = *(double*)last;
                *(double*)((nint)destination + 8) = *(double*)((nint)last + 8);
                *(double*)((nint)destination + 16) = *(double*)((nint)last + 16);
                *(double*)((nint)destination + 24) = *(double*)((nint)last + 24);
                *(double*)((nint)destination + 32) = *(double*)((nint)last + 32);
                *(double*)((nint)destination + 40) = *(double*)((nint)last + 40);
                *(double*)((nint)destination + 48) = *(double*)((nint)last + 48);
            }
            while (last != first);
        }
        return destination;
    }

    internal static unsafe CFrameQuality* FrameQualityCopyBackward(CFrameQuality* first, CFrameQuality* last, CFrameQuality* destination, std.forward_iterator_tag iteratorCategory, std._Nonscalar_ptr_iterator_tag pointerCategory, std._Range_checked_iterator_tag rangeChecked)
    {
        if (first != last)
        {
            do
            {
                last = (CFrameQuality*)((nint)last - 56);
                destination = (CFrameQuality*)((nint)destination - 56);
                *(double*)destination = *(double*)last;
                *(double*)((nint)destination + 8) = *(double*)((nint)last + 8);
                *(double*)((nint)destination + 16) = *(double*)((nint)last + 16);
                *(double*)((nint)destination + 24) = *(double*)((nint)last + 24);
                *(double*)((nint)destination + 32) = *(double*)((nint)last + 32);
                *(double*)((nint)destination + 40) = *(double*)((nint)last + 40);
                *(double*)((nint)destination + 48) = *(double*)((nint)last + 48);
            }
            while (last != first);
        }
        return destination;
    }

    /// <summary>
    /// The CWorker layout is: 0 the catalog, 4..16 four interface slots, 20..28 three more, 32 the
    /// controller IUnknown, 36 the UI IUnknown, and 40 an event IUnknown. Every slot is zeroed here
    /// so that CWorkerDestruct can test it against 0.
    /// </summary>
    internal static unsafe CWorker* CWorkerConstruct(CWorker* self, HWND__* parent)
    {
        *(int*)((nint)self + 40) = 0;
        var controller = new Ralronix.CLR.Controller.ClrController();
        var unknown = Marshal.GetIUnknownForObject(controller);
        *(int*)((nint)self + 32) = (int)unknown.ToPointer();
        // The UI is built on the same controller instance whose IUnknown is stored at offset 32.
        var ui = new ClrUI(controller);
        unknown = Marshal.GetIUnknownForObject(ui);
        *(int*)((nint)self + 36) = (int)unknown.ToPointer();
        var parentHandle = new IntPtr((void*)parent);
        var nativeWindow = new NativeWindow();
        // The native parent window handle is wrapped so the managed UI can parent to it.
        nativeWindow.AssignHandle(parentHandle);
        ui.ParentWindow = nativeWindow;
        *(int*)((nint)self + 20) = 0;
        *(int*)((nint)self + 24) = 0;
        *(int*)((nint)self + 28) = 0;
        *(int*)((nint)self + 4) = 0;
        *(int*)((nint)self + 8) = 0;
        *(int*)((nint)self + 12) = 0;
        *(int*)((nint)self + 16) = 0;
        // The catalog is a single word pointing back to this worker. If the allocation fails,
        // offset 0 stays null.
        var memory = (CTargetCatalog*)@new(4u);
        var constructed = false;
        CTargetCatalog* result;
        try
        {
            if (memory != null)
            {
                *(int*)memory = (int)self;
                result = memory;
                constructed = true;
            }
            else
            {
                result = null;
                constructed = true;
            }
        }
        finally
        {
            if (!constructed)
            {
                delete((void*)memory);
            }
        }
        *(int*)self = (int)result;
        return self;
    }

    /// <summary>
    /// The shared keyboard hook is disabled first, so no hook callback reaches this worker while
    /// its references are being released.
    /// </summary>
    internal static unsafe void CWorkerDestruct(CWorker* self)
    {
        ((KeyboardHook)KeyboardHookClr.Instance).Enabled = false;
        var eventUnknown = (uint)(*(int*)((nint)self + 40));
        if (eventUnknown != 0u)
        {
            var value = new IntPtr(eventUnknown);
            Marshal.Release(value);
            *(int*)((nint)self + 40) = 0;
        }
        // Offsets 32 and 36 are released without a zero test. Construction always fills them.
        var controllerUnknown = new IntPtr(*(int*)((nint)self + 32));
        Marshal.Release(controllerUnknown);
        var uiUnknown = new IntPtr(*(int*)((nint)self + 36));
        Marshal.Release(uiUnknown);
        // Each optional slot is released only if set, then zeroed so it cannot be released twice.
        var first = (uint)(*(int*)((nint)self + 20));
        if (first != 0u)
        {
            var value = new IntPtr(first);
            Marshal.Release(value);
            *(int*)((nint)self + 20) = 0;
        }
        var second = (uint)(*(int*)((nint)self + 24));
        if (second != 0u)
        {
            var value = new IntPtr(second);
            Marshal.Release(value);
            *(int*)((nint)self + 24) = 0;
        }
        var third = (uint)(*(int*)((nint)self + 28));
        if (third != 0u)
        {
            var value = new IntPtr(third);
            Marshal.Release(value);
            *(int*)((nint)self + 28) = 0;
        }
        var slot = (CWorker*)((nint)self + 4);
        // The four slots at offsets 4, 8, 12 and 16 are walked in 4-byte steps.
        var remaining = 4u;
        do
        {
            var slotUnknown = (uint)(*(int*)slot);
            if (slotUnknown != 0u)
            {
                var value = new IntPtr(slotUnknown);
                Marshal.Release(value);
                *(int*)slot = 0;
            }
            slot = (CWorker*)((nint)slot + 4);
            remaining--;
        }
        while (remaining > 0u);
        // The catalog block at offset 0 is freed last, after every reference that could use the
        // worker is gone.
        delete((void*)(*(int*)self));
    }
}
