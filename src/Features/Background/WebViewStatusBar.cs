/*
 * Redirects Photino.Native's imported WebView2 environment factory so that controllers created
 * inside the environment callback get their link status bar turned off before Photino's own
 * handler receives them. Disable calls Install once; Install loads the native module, finds the
 * import address table entry by walking its PE import directory, and swaps in
 * HookedCreateEnvironment. That hook wraps the caller's completion handler in a small native
 * object whose vtable calls back into managed code. EnvironmentInvoke then briefly redirects the
 * environment's CreateController slot, so the controller handler is wrapped too, and
 * ControllerInvoke disables the status bar before forwarding.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Text;

namespace LorsaLio.LocalMoney.Features.Background;

/// <summary>
/// Disables the WebView's native link status bar before any window HWND is created.
/// Photino exposes status-bar visibility only after WebView2 initialization, leaving
/// a visible hover/focus interval. This patches Photino.Native's import table so every
/// WebView2 controller it creates gets its status bar disabled as soon as it exists.
/// </summary>
internal static class WebViewStatusBar
{
    private static readonly Guid IidIUnknown = new("00000000-0000-0000-C000-000000000046");
    private static readonly Guid IidAgileObject = new("94ea2b94-e9cc-49e0-c0ff-ee64ca8f5b90");
    /// <summary>
    /// QueryInterface accepts these identifiers and no others, so one wrapper layout can serve both
    /// the environment and the controller completion handlers.
    /// </summary>
    private static readonly Guid IidEnvironmentCompleted = new("4e8a3389-c9d8-4bd2-b6b5-124fee6cc14d");
    private static readonly Guid IidControllerCompleted = new("6c4819f3-c9b7-4260-8127-c9f5bde7f68c");

    // Stable ABI slots in Microsoft's ICoreWebView2Environment and
    // ICoreWebView2Controller interface-specification tables.
    private const int CreateControllerSlot = 3;
    /// <summary>
    /// Slots 0 to 2 of every COM vtable are QueryInterface, AddRef and Release, so the first
    /// interface-specific method, Invoke or get_Settings here, is at slot 3.
    /// </summary>
    private const int InvokeSlot = 3;
    private const int GetSettingsSlot = 3;
    private const int PutStatusBarEnabledSlot = 10;
    private const int GetCoreWebView2Slot = 25;
    /// <summary>
    /// Size of one IMAGE_IMPORT_DESCRIPTOR, which is five 32-bit fields.
    /// </summary>
    private const int ImportDescriptorSize = 20;
    private const uint PageReadWrite = 0x04;
    private const int ENoInterface = unchecked((int)0x80004002);
    private const int EPointer = unchecked((int)0x80004003);

    /// <summary>
    /// Serialises Install so two callers cannot both read and overwrite the same import slot.
    /// </summary>
    private static readonly object InstallLock = new();
    /// <summary>
    /// Delegates handed to native code as function pointers must stay reachable, or the garbage
    /// collector could free the thunks that those pointers target; these static fields keep them
    /// alive.
    /// </summary>
    private static QueryInterfaceDelegate _queryInterface = null!;
    private static AddRefDelegate _addRef = null!;
    private static ReleaseDelegate _release = null!;
    private static CompletedDelegate _environmentInvoke = null!;
    private static CompletedDelegate _controllerInvoke = null!;
    private static CreateEnvironmentDelegate _hookedCreateEnvironment = null!;
    /// <summary>
    /// Filled from the import slot before it is overwritten, and called by HookedCreateEnvironment
    /// to reach the real loader function.
    /// </summary>
    private static CreateEnvironmentDelegate? _originalCreateEnvironment;
    private static CreateControllerDelegate _hookedCreateController = null!;
    /// <summary>
    /// Replaced every time an environment callback patches its vtable, so it always holds the
    /// CreateController taken from the most recent environment.
    /// </summary>
    private static CreateControllerDelegate? _originalCreateController;
    private static IntPtr _environmentVtable;
    private static IntPtr _controllerVtable;
    private static bool _installed;

    /// <summary>
    /// Installs the native status-bar hooks. The result is null on success, or a
    /// human-readable reason if the loaded Photino.Native build no longer exposes a
    /// WebView2Loader import that this implementation can patch.
    /// </summary>
    public static string? Disable()
    {
        if (!RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            return null;

        try
        {
            Install();
            return null;
        }
        catch (Exception ex)
        {
            return ex.Message;
        }
    }

    private static void Install()
    {
        lock (InstallLock)
        {
            // _installed is set only after the slot is written, so a failed attempt leaves the
            // flag clear and a later call can try again.
            if (_installed)
                return;
            if (IntPtr.Size != 8)
                throw new InvalidOperationException("The link status bar can only be hidden in a 64-bit window.");

            // Delegates and vtables must exist before the import slot points at
            // HookedCreateEnvironment, since the next native call may go straight into it.
            EnsureDelegates();
            var module = LoadPhotinoNative();
            var slot = FindImportSlot(module, "WebView2Loader.dll", "CreateCoreWebView2EnvironmentWithOptions");
            // The previous slot value is the loader function itself, kept so the hook can still
            // create the environment.
            var previous = Marshal.ReadIntPtr(slot);
            _originalCreateEnvironment = Marshal.GetDelegateForFunctionPointer<CreateEnvironmentDelegate>(previous);
            WritePointer(slot, Marshal.GetFunctionPointerForDelegate(_hookedCreateEnvironment));
            _installed = true;
        }
    }

    /// <summary>
    /// Search order is the application base directory, then the Photino.NET assembly folder, each
    /// checked first flat and then under runtimes/&lt;rid&gt;/native; if none exists, NativeLibrary
    /// resolves the name relative to that assembly. The returned handle is the module's base
    /// address, which FindImportSlot parses as a PE image.
    /// </summary>
    private static IntPtr LoadPhotinoNative()
    {
        var runtimeFolder = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.X64 => "win-x64",
            Architecture.Arm64 => "win-arm64",
            _ => null
        };
        var assemblyFolder = Path.GetDirectoryName(typeof(Photino.NET.PhotinoWindow).Assembly.Location);
        string?[] roots = [AppContext.BaseDirectory, assemblyFolder];
        foreach (var root in roots)
        {
            if (string.IsNullOrEmpty(root))
                continue;
            var flatPath = Path.Combine(root, "Photino.Native.dll");
            if (File.Exists(flatPath))
                return NativeLibrary.Load(flatPath);
            if (runtimeFolder is not null)
            {
                var nestedPath = Path.Combine(root, "runtimes", runtimeFolder, "native", "Photino.Native.dll");
                if (File.Exists(nestedPath))
                    return NativeLibrary.Load(nestedPath);
            }
        }
        if (NativeLibrary.TryLoad("Photino.Native", typeof(Photino.NET.PhotinoWindow).Assembly, null, out var module))
            return module;
        throw new InvalidOperationException("Photino.Native.dll was not found.");
    }

    private static void EnsureDelegates()
    {
        // The environment vtable is created last, so a non-zero value means every delegate field
        // is already set.
        if (_environmentVtable != IntPtr.Zero)
            return;
        _queryInterface = QueryInterface;
        _addRef = AddRef;
        _release = Release;
        _environmentInvoke = EnvironmentInvoke;
        _controllerInvoke = ControllerInvoke;
        _hookedCreateEnvironment = HookedCreateEnvironment;
        _hookedCreateController = HookedCreateController;
        _environmentVtable = CreateVtable(_environmentInvoke);
        _controllerVtable = CreateVtable(_controllerInvoke);
    }

    /// <summary>
    /// Builds a four-entry table: the three shared IUnknown methods followed by the given Invoke at
    /// slot 3, which matches InvokeSlot.
    /// </summary>
    private static IntPtr CreateVtable(CompletedDelegate invoke)
    {
        var table = Marshal.AllocHGlobal(IntPtr.Size * 4);
        var index = 0;
        Marshal.WriteIntPtr(table, index * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_queryInterface));
        index++;
        Marshal.WriteIntPtr(table, index * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_addRef));
        index++;
        Marshal.WriteIntPtr(table, index * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(_release));
        index++;
        Marshal.WriteIntPtr(table, index * IntPtr.Size, Marshal.GetFunctionPointerForDelegate(invoke));
        return table;
    }

    /// <summary>
    /// Replaces the loader export. If the wrapper cannot be allocated, the caller's handler is
    /// passed through unwrapped, so the environment is still created, only without the status-bar
    /// hook.
    /// </summary>
    private static int HookedCreateEnvironment(
        IntPtr browserExecutableFolder,
        IntPtr userDataFolder,
        IntPtr environmentOptions,
        IntPtr environmentCreatedHandler)
    {
        IntPtr wrapper;
        try
        {
            wrapper = AllocateWrapper(_environmentVtable, environmentCreatedHandler);
        }
        catch
        {
            return _originalCreateEnvironment!(
                browserExecutableFolder,
                userDataFolder,
                environmentOptions,
                environmentCreatedHandler);
        }
        return _originalCreateEnvironment!(
            browserExecutableFolder,
            userDataFolder,
            environmentOptions,
            wrapper);
    }

    /// <summary>
    /// Installed into the environment vtable only while EnvironmentInvoke runs; it wraps the
    /// controller completion handler the same way HookedCreateEnvironment wraps the environment
    /// handler.
    /// </summary>
    private static int HookedCreateController(IntPtr self, IntPtr parentWindow, IntPtr handler)
    {
        IntPtr wrapper;
        try
        {
            wrapper = AllocateWrapper(_controllerVtable, handler);
        }
        catch
        {
            return _originalCreateController!(self, parentWindow, handler);
        }
        return _originalCreateController!(self, parentWindow, wrapper);
    }

    /// <summary>
    /// Because the vtable is patched only around Forward and restored in the finally block, the
    /// controller hook sees only CreateController calls that Photino makes synchronously inside its
    /// environment callback; calls made later go to the original method.
    /// </summary>
    private static int EnvironmentInvoke(IntPtr self, int errorCode, IntPtr environment)
    {
        IntPtr patchedSlot = IntPtr.Zero;
        IntPtr previousController = IntPtr.Zero;
        // A failed HRESULT or a null environment gives no vtable to patch, so the result is only
        // forwarded.
        if (errorCode == 0 && environment != IntPtr.Zero)
        {
            try
            {
                patchedSlot = PatchCreateController(environment, out previousController);
            }
            catch
            {
                // A patching failure must not stop the callback from reaching Photino; a zero slot
                // also tells the finally block there is nothing to restore.
                patchedSlot = IntPtr.Zero;
            }
        }
        try
        {
            return Forward(self, errorCode, environment);
        }
        finally
        {
            if (patchedSlot != IntPtr.Zero)
            {
                try
                {
                    WritePointer(patchedSlot, previousController);
                }
                catch
                {
                    // Restoring the original slot is best-effort.
                }
            }
        }
    }

    private static int ControllerInvoke(IntPtr self, int errorCode, IntPtr controller)
    {
        // The status bar is hidden before forwarding, so Photino's handler already receives a
        // controller with the setting off.
        if (errorCode == 0 && controller != IntPtr.Zero)
        {
            try
            {
                HideStatusBar(controller);
            }
            catch
            {
                // Native creation must continue even when a future WebView2 ABI rejects the hint.
            }
        }
        return Forward(self, errorCode, controller);
    }

    /// <summary>
    /// Writes into the vtable that the environment object points at, so the change affects every
    /// object sharing that vtable until EnvironmentInvoke restores the previous pointer.
    /// </summary>
    private static IntPtr PatchCreateController(IntPtr environment, out IntPtr previous)
    {
        var virtualTable = Marshal.ReadIntPtr(environment);
        var slot = virtualTable + CreateControllerSlot * IntPtr.Size;
        previous = Marshal.ReadIntPtr(slot);
        _originalCreateController = Marshal.GetDelegateForFunctionPointer<CreateControllerDelegate>(previous);
        WritePointer(slot, Marshal.GetFunctionPointerForDelegate(_hookedCreateController));
        return slot;
    }

    /// <summary>
    /// Follows controller, get_CoreWebView2, get_Settings and put_IsStatusBarEnabled(FALSE). Each
    /// interface obtained along the way is released in its own finally block, innermost first, even
    /// if a later step fails.
    /// </summary>
    private static void HideStatusBar(IntPtr controller)
    {
        if (!TryGetComObject(controller, GetCoreWebView2Slot, out var core))
            return;
        try
        {
            if (!TryGetComObject(core, GetSettingsSlot, out var settings))
                return;
            try
            {
                var pointer = ReadSlot(settings, PutStatusBarEnabledSlot);
                var put = Marshal.GetDelegateForFunctionPointer<PutBoolDelegate>(pointer);
                put(settings, 0);
            }
            finally
            {
                ReleaseCom(settings);
            }
        }
        finally
        {
            ReleaseCom(core);
        }
    }

    /// <summary>
    /// Calls a getter that returns an interface pointer. It reports false both for a failed HRESULT
    /// and for a success that yields null, and leaves result zero in either case.
    /// </summary>
    private static bool TryGetComObject(IntPtr comObject, int slot, out IntPtr result)
    {
        result = IntPtr.Zero;
        var pointer = ReadSlot(comObject, slot);
        var get = Marshal.GetDelegateForFunctionPointer<GetComPtrDelegate>(pointer);
        var hr = get(comObject, out result);
        if (hr != 0)
        {
            result = IntPtr.Zero;
            return false;
        }
        return result != IntPtr.Zero;
    }

    /// <summary>
    /// The wrapper stores the real handler in its second pointer. That handler's Invoke receives
    /// the same error code and result, and its HRESULT is returned. The Release afterwards balances
    /// the AddRef taken in AllocateWrapper.
    /// </summary>
    private static int Forward(IntPtr self, int errorCode, IntPtr result)
    {
        var original = Marshal.ReadIntPtr(self, IntPtr.Size);
        try
        {
            var pointer = ReadSlot(original, InvokeSlot);
            var invoke = Marshal.GetDelegateForFunctionPointer<CompletedDelegate>(pointer);
            return invoke(original, errorCode, result);
        }
        finally
        {
            ReleaseCom(original);
        }
    }

    /// <summary>
    /// Lays out a minimal native COM object of two pointers, 16 bytes on x64: the shared vtable at
    /// offset 0 and the wrapped handler at offset 8. The handler is AddRef'd so it outlives the
    /// wait until Forward releases it.
    /// </summary>
    private static IntPtr AllocateWrapper(IntPtr vtable, IntPtr original)
    {
        AddRefCom(original);
        var objectSize = IntPtr.Size * 2;
        var instance = Marshal.AllocHGlobal(objectSize);
        Marshal.WriteIntPtr(instance, 0, vtable);
        Marshal.WriteIntPtr(instance, IntPtr.Size, original);
        return instance;
    }

    private static int QueryInterface(IntPtr self, IntPtr riid, IntPtr ppv)
    {
        // Clears the out pointer before any identifier check, so callers never see a stale value
        // on E_NOINTERFACE.
        if (ppv == IntPtr.Zero)
            return EPointer;
        Marshal.WriteIntPtr(ppv, IntPtr.Zero);
        if (riid == IntPtr.Zero)
            return ENoInterface;
        var iid = Marshal.PtrToStructure<Guid>(riid);
        if (iid != IidIUnknown && iid != IidAgileObject
            && iid != IidEnvironmentCompleted && iid != IidControllerCompleted)
            return ENoInterface;
        Marshal.WriteIntPtr(ppv, self);
        AddRef(self);
        return 0;
    }

    /// <summary>
    /// Reference counting is nominal: neither method changes any state, and the returned counts are
    /// fixed values.
    /// </summary>
    private static uint AddRef(IntPtr self) => 2;
    private static uint Release(IntPtr self) => 1;

    /// <summary>
    /// A COM object's first pointer-sized field is its vtable; slot n is n pointers further along,
    /// so with 8-byte pointers slot 10 sits at byte 80.
    /// </summary>
    private static IntPtr ReadSlot(IntPtr comObject, int slot)
    {
        var virtualTable = Marshal.ReadIntPtr(comObject);
        return Marshal.ReadIntPtr(virtualTable, slot * IntPtr.Size);
    }

    private static void AddRefCom(IntPtr comObject)
    {
        if (comObject == IntPtr.Zero)
            return;
        var pointer = ReadSlot(comObject, 1);
        var addRef = Marshal.GetDelegateForFunctionPointer<AddRefDelegate>(pointer);
        addRef(comObject);
    }

    private static void ReleaseCom(IntPtr comObject)
    {
        if (comObject == IntPtr.Zero)
            return;
        var pointer = ReadSlot(comObject, 2);
        var release = Marshal.GetDelegateForFunctionPointer<ReleaseDelegate>(pointer);
        release(comObject);
    }

    private static IntPtr FindImportSlot(IntPtr module, string dllName, string functionName)
    {
        // Offset 0x3C of the DOS header holds the offset of the NT headers. The optional header
        // begins 24 bytes in, after the 4-byte signature and the 20-byte file header, and 0x020B
        // there marks PE32+.
        var ntOffset = Marshal.ReadInt32(module, 0x3C);
        var nt = module + ntOffset;
        var magic = Marshal.ReadInt16(nt, 24);
        if (magic != 0x020B)
            throw new InvalidOperationException("Photino.Native.dll is not a 64-bit image.");
        // In a PE32+ optional header the data directories start at offset 112, and the import
        // directory is the second 8-byte entry: 24 + 112 + 8 gives 144.
        var importRva = Marshal.ReadInt32(nt, 144);
        if (importRva == 0)
            throw new InvalidOperationException("Photino.Native.dll has no imports.");
        var descriptor = module + importRva;
        while (true)
        {
            var nameThunk = Marshal.ReadInt32(descriptor, 0);
            var dllNameRva = Marshal.ReadInt32(descriptor, 12);
            var addressThunk = Marshal.ReadInt32(descriptor, 16);
            // The descriptor list ends with an all-zero entry.
            if (nameThunk == 0 && dllNameRva == 0 && addressThunk == 0)
                break;
            var currentDllName = ReadAscii(module + dllNameRva);
            if (string.Equals(currentDllName, dllName, StringComparison.OrdinalIgnoreCase))
            {
                // Names are read from the lookup table when one is present, otherwise from the
                // address table. The matching entry in the address table, at the same index, is
                // what the loader filled with the resolved function pointer.
                var lookup = nameThunk != 0 ? nameThunk : addressThunk;
                var index = 0;
                while (true)
                {
                    var value = Marshal.ReadInt64(module + lookup + index * IntPtr.Size);
                    if (value == 0)
                        break;
                    // 64-bit thunks with the top bit set import by ordinal and have no name to
                    // compare, so only non-negative values are treated as name RVAs.
                    if (value >= 0)
                    {
                        // IMAGE_IMPORT_BY_NAME contains a 16-bit ordinal before the NUL-terminated name.
                        var currentFunctionName = ReadAscii(module + (int)value + 2);
                        if (currentFunctionName == functionName)
                            return module + addressThunk + index * IntPtr.Size;
                    }
                    index++;
                }
            }
            descriptor += ImportDescriptorSize;
        }
        throw new InvalidOperationException("WebView2 environment import was not found.");
    }

    private static string ReadAscii(IntPtr address)
    {
        var builder = new StringBuilder();
        // Reading stops at the NUL terminator or after 260 bytes, and each byte becomes one char
        // without any code-page conversion.
        for (var index = 0; index < 260; index++)
        {
            var value = Marshal.ReadByte(address, index);
            if (value == 0)
                break;
            builder.Append((char)value);
        }
        return builder.ToString();
    }

    private static void WritePointer(IntPtr address, IntPtr value)
    {
        // Import tables and vtables may sit on read-only pages, so the page is made writable for
        // the write and its previous protection is put back afterwards. If VirtualProtect fails at
        // the start, the thrown exception carries the recorded Win32 error.
        if (!VirtualProtect(address, (nuint)IntPtr.Size, PageReadWrite, out var previous))
            throw new Win32Exception(Marshal.GetLastWin32Error());
        try
        {
            Marshal.WriteIntPtr(address, value);
        }
        finally
        {
            VirtualProtect(address, (nuint)IntPtr.Size, previous, out _);
        }
    }

    [DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool VirtualProtect(
        IntPtr address,
        nuint size,
        uint newProtect,
        out uint oldProtect);

    /// <summary>
    /// Winapi selects stdcall on x86 and the platform default on x64, matching how COM and the
    /// loader call these functions.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int QueryInterfaceDelegate(IntPtr self, IntPtr riid, IntPtr ppv);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate uint AddRefDelegate(IntPtr self);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate uint ReleaseDelegate(IntPtr self);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int CompletedDelegate(IntPtr self, int errorCode, IntPtr result);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int CreateEnvironmentDelegate(
        IntPtr browserExecutableFolder,
        IntPtr userDataFolder,
        IntPtr environmentOptions,
        IntPtr environmentCreatedHandler);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int CreateControllerDelegate(IntPtr self, IntPtr parentWindow, IntPtr handler);

    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int GetComPtrDelegate(IntPtr self, out IntPtr result);

    /// <summary>
    /// The value is a Win32 BOOL, 4 bytes wide, where zero means false.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Winapi)]
    private delegate int PutBoolDelegate(IntPtr self, int value);
}
