namespace Windows.Win32
{
    /// <summary>
    /// Contains managed declarations of native functions related to COM.
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.360+505d80fc4e.RR")]
    internal static class PInvoke
    {
        /// <summary>
        /// A value passed in a call to indicate that an API should wait indefinitely for
        /// completion.
        /// </summary>
        internal const uint INFINITE = 4294967295;

        internal const uint WM_QUIT = 18;

        /// <summary>
        /// <para>Places (posts) a message in the message queue associated with the thread that
        /// created the specified window and returns without waiting for</para>
        /// <para>the thread to process the message.</para>
        /// </summary>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "PostMessageW", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL PostMessage([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWnd, uint Msg, global::Windows.Win32.Foundation.WPARAM wParam, global::Windows.Win32.Foundation.LPARAM lParam);

        /// <summary>
        /// <para>Dispatches a message to a window procedure. It is typically used to dispatch a message
        /// retrieved by the <a href="/windows/win32/api/winuser/nf-winuser-getmessagew">GetMessage</a>
        /// function.</para>
        /// </summary>
        /// <returns>
        /// <para>The return value specifies the value returned by the window procedure. Although its meaning depends on the message being dispatched, the return value generally is ignored.</para>
        /// </returns>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "DispatchMessageW", ExactSpelling = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern unsafe global::Windows.Win32.Foundation.LRESULT DispatchMessage(global::Windows.Win32.UI.WindowsAndMessaging.MSG* lpMsg);

        /// <summary>
        /// <para>The <b>FindWindowEx</b> function retrieves a handle
        /// to a window whose class name and window name match the
        /// specified strings. The function searches child windows,
        /// beginning with the one following the specified child
        /// window. This function does not perform a
        /// case-sensitive search.</para>
        /// </summary>
        /// <returns>
        /// <para>If the function succeeds, the return value is a handle
        /// to the window that has the specified class and window
        /// names.</para>
        /// <para>If the function fails, the return value is <b>NULL</b>.
        /// To get extended error information, call <a href="/windows/win32/api/errhandlingapi/nf-errhandlingapi-getlasterror">GetLastError</a>.</para>
        /// </returns>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "FindWindowExW", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.HWND FindWindowEx([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndParent, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndChildAfter, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpszClass, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.PCWSTR lpszWindow);

        /// <summary>
        /// <para>Retrieves the identifier of the thread that created the
        /// specified window and, optionally, the identifier of the
        /// process that created the window.</para>
        /// </summary>
        /// <returns>
        /// <para>The return value is the identifier of the thread that
        /// created the window.</para>
        /// </returns>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "GetWindowThreadProcessId", ExactSpelling = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern unsafe uint GetWindowThreadProcessId(global::Windows.Win32.Foundation.HWND hWnd, [global::System.Runtime.InteropServices.Optional] uint* lpdwProcessId);

        /// <summary>
        /// <para>The <b>GetCurrentThreadId</b> function retrieves the
        /// thread identifier of the calling thread.</para>
        /// </summary>
        /// <returns>
        /// <para>The return value is the thread identifier of the calling
        /// thread.</para>
        /// </returns>
        [global::System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "GetCurrentThreadId", ExactSpelling = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.1.2600")]
        internal static extern uint GetCurrentThreadId();

        /// <summary>
        /// <para>The <b>MsgWaitForMultipleObjectsEx</b> function waits until one or all of the specified objects are in the signaled state, an I/O completion routine or asynchronous
        /// procedure call (<b>APC</b>) is queued to the thread, or the time-out interval elapses.</para>
        /// </summary>
        /// <returns>
        /// <para>If the function succeeds, the return value indicates the event that caused the function to return.</para>
        /// <para>If the function fails, the return value is <see cref="F:Windows.Win32.Foundation.WAIT_FAILED" />. To get extended error information, call the <a href="/windows/win32/api/errhandlingapi/nf-errhandlingapi-getlasterror">GetLastError</a> function.</para>
        /// </returns>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "MsgWaitForMultipleObjectsEx", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.1.2600")]
        internal static extern unsafe global::Windows.Win32.Foundation.WAIT_EVENT MsgWaitForMultipleObjectsEx(uint nCount, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HANDLE* pHandles, uint dwMilliseconds, global::Windows.Win32.UI.WindowsAndMessaging.QUEUE_STATUS_FLAGS dwWakeMask, global::Windows.Win32.UI.WindowsAndMessaging.MSG_WAIT_FOR_MULTIPLE_OBJECTS_EX_FLAGS dwFlags);

        /// <summary>
        /// <para>Closes an open object handle.</para>
        /// </summary>
        /// <msdn-id>ms724211</msdn-id>
        /// <unmanaged>BOOL CloseHandle([In] HANDLE hObject)</unmanaged>
        /// <unmanaged-short>CloseHandle</unmanaged-short>
        [global::System.Runtime.InteropServices.DllImportAttribute("KERNEL32.dll", EntryPoint = "CloseHandle", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern global::Windows.Win32.Foundation.BOOL CloseHandle(global::Windows.Win32.Foundation.HANDLE hObject);

        /// <summary>
        /// <para>The <c>PeekMessage</c> function checks a thread message queue for a message and places the message (if any) in the specified structure.</para>
        /// </summary>
        /// <msdn-id>ms644943</msdn-id>
        /// <unmanaged>BOOL PeekMessageW([Out] MSG* lpMsg,[In, Optional] HWND hWnd,[In] unsigned int wMsgFilterMin,[In] unsigned int wMsgFilterMax,[In] PEEK_MESSAGE_REMOVE_TYPE wRemoveMsg)</unmanaged>
        /// <unmanaged-short>PeekMessage</unmanaged-short>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "PeekMessageW", ExactSpelling = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern unsafe global::Windows.Win32.Foundation.BOOL PeekMessage(global::Windows.Win32.UI.WindowsAndMessaging.MSG* lpMsg, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax, global::Windows.Win32.UI.WindowsAndMessaging.PEEK_MESSAGE_REMOVE_TYPE wRemoveMsg);

        /// <summary>
        /// <para>Indicates to the system that a thread has made a request to terminate (quit).</para>
        /// </summary>
        /// <msdn-id>ms644945</msdn-id>
        /// <unmanaged>void PostQuitMessage([In] int nExitCode)</unmanaged>
        /// <unmanaged-short>PostQuitMessage</unmanaged-short>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "PostQuitMessage", ExactSpelling = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern void PostQuitMessage(int nExitCode);

        /// <summary>
        /// <para>Defines a new window message that is guaranteed to be unique throughout the system.
        /// The message value can be used when sending or posting messages.</para>
        /// </summary>
        /// <returns>
        /// <para>If the message is successfully registered, the return value is a message identifier
        /// in the range 0xC000 through 0xFFFF.</para>
        /// <para>If the function fails, the return value is zero. To get extended error information,
        /// call <a href="/windows/win32/api/errhandlingapi/nf-errhandlingapi-getlasterror">GetLastError</a>.</para>
        /// </returns>
        /// <msdn-id>ms644947</msdn-id>
        /// <unmanaged>unsigned int RegisterWindowMessageW([In] const wchar_t* lpString)</unmanaged>
        /// <unmanaged-short>RegisterWindowMessage</unmanaged-short>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "RegisterWindowMessageW", ExactSpelling = true, SetLastError = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern uint RegisterWindowMessage(global::Windows.Win32.Foundation.PCWSTR lpString);

        /// <summary>
        /// <para>Translates virtual-key messages into character messages. The character messages are posted to the calling thread's message queue, to be read the next time the thread calls the <a href="/windows/win32/api/winuser/nf-winuser-getmessagew">GetMessage</a> or <a href="/windows/win32/api/winuser/nf-winuser-peekmessagew">PeekMessage</a> function.</para>
        /// </summary>
        /// <returns>
        /// <para>If the message is translated (that is, a character message is posted to the thread's message queue), the return value is nonzero.</para>
        /// <para>If the message is WM_KEYDOWN, WM_KEYUP, WM_SYSKEYDOWN, or WM_SYSKEYUP, the return value is nonzero, regardless of the translation. </para>
        /// <para>If the message is not translated (that is, a character message is not posted to the thread's message queue), the return value is zero. </para>
        /// </returns>
        /// <msdn-id>ms644955</msdn-id>
        /// <unmanaged>BOOL TranslateMessage([In] const MSG* lpMsg)</unmanaged>
        /// <unmanaged-short>TranslateMessage</unmanaged-short>
        [global::System.Runtime.InteropServices.DllImportAttribute("USER32.dll", EntryPoint = "TranslateMessage", ExactSpelling = true)]
        [global::System.Runtime.InteropServices.DefaultDllImportSearchPathsAttribute(global::System.Runtime.InteropServices.DllImportSearchPath.System32)]
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static extern unsafe global::Windows.Win32.Foundation.BOOL TranslateMessage(global::Windows.Win32.UI.WindowsAndMessaging.MSG* lpMsg);

        /// <inheritdoc cref="DispatchMessage" />
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe global::Windows.Win32.Foundation.LRESULT DispatchMessage(in global::Windows.Win32.UI.WindowsAndMessaging.MSG lpMsg)
        {
            fixed (global::Windows.Win32.UI.WindowsAndMessaging.MSG* pLpMsg = &lpMsg)
            return PInvoke.DispatchMessage(pLpMsg);
        }

        /// <inheritdoc cref="FindWindowEx" />
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe global::Windows.Win32.Foundation.HWND FindWindowEx([global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndParent, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWndChildAfter, [global::System.Runtime.InteropServices.Optional] string lpszClass, [global::System.Runtime.InteropServices.Optional] string lpszWindow)
        {
            fixed (char* pLpszWindow = lpszWindow)
            fixed (char* pLpszClass = lpszClass)
            return PInvoke.FindWindowEx(hWndParent, hWndChildAfter, (global::Windows.Win32.Foundation.PCWSTR)pLpszClass, (global::Windows.Win32.Foundation.PCWSTR)pLpszWindow);
        }

        /// <inheritdoc cref="GetWindowThreadProcessId" />
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe uint GetWindowThreadProcessId(global::Windows.Win32.Foundation.HWND hWnd, out uint lpdwProcessId)
        {
            fixed (uint* pLpdwProcessId = &lpdwProcessId)
            return PInvoke.GetWindowThreadProcessId(hWnd, pLpdwProcessId);
        }

        /// <inheritdoc cref="GetWindowThreadProcessId" />
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        internal static unsafe uint GetWindowThreadProcessId(global::Windows.Win32.Foundation.HWND hWnd)
        {
            uint __result = PInvoke.GetWindowThreadProcessId(hWnd, (uint*)0);
            return __result;
        }

        /// <inheritdoc cref="MsgWaitForMultipleObjectsEx" />
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.1.2600")]
        internal static unsafe global::Windows.Win32.Foundation.WAIT_EVENT MsgWaitForMultipleObjectsEx([global::System.Runtime.InteropServices.Optional] global::System.ReadOnlySpan<global::Windows.Win32.Foundation.HANDLE> pHandles, uint dwMilliseconds, global::Windows.Win32.UI.WindowsAndMessaging.QUEUE_STATUS_FLAGS dwWakeMask, global::Windows.Win32.UI.WindowsAndMessaging.MSG_WAIT_FOR_MULTIPLE_OBJECTS_EX_FLAGS dwFlags)
        {
            fixed (global::Windows.Win32.Foundation.HANDLE* pPHandles = &pHandles.GetPinnableReference())
            return PInvoke.MsgWaitForMultipleObjectsEx((uint)pHandles.Length, pPHandles, dwMilliseconds, dwWakeMask, dwFlags);
        }

        /// <inheritdoc cref="PeekMessage" />
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe global::Windows.Win32.Foundation.BOOL PeekMessage(out global::Windows.Win32.UI.WindowsAndMessaging.MSG lpMsg, [global::System.Runtime.InteropServices.Optional] global::Windows.Win32.Foundation.HWND hWnd, uint wMsgFilterMin, uint wMsgFilterMax, global::Windows.Win32.UI.WindowsAndMessaging.PEEK_MESSAGE_REMOVE_TYPE wRemoveMsg)
        {
            fixed (global::Windows.Win32.UI.WindowsAndMessaging.MSG* pLpMsg = &lpMsg)
            return PInvoke.PeekMessage(pLpMsg, hWnd, wMsgFilterMin, wMsgFilterMax, wRemoveMsg);
        }

        /// <inheritdoc cref="RegisterWindowMessage" />
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe uint RegisterWindowMessage(string lpString)
        {
            fixed (char* pLpString = lpString)
            return PInvoke.RegisterWindowMessage((global::Windows.Win32.Foundation.PCWSTR)pLpString);
        }

        /// <inheritdoc cref="TranslateMessage" />
        [global::System.Runtime.Versioning.SupportedOSPlatformAttribute("windows5.0")]
        [global::System.Runtime.CompilerServices.OverloadResolutionPriority(1)]
        internal static unsafe global::Windows.Win32.Foundation.BOOL TranslateMessage(in global::Windows.Win32.UI.WindowsAndMessaging.MSG lpMsg)
        {
            fixed (global::Windows.Win32.UI.WindowsAndMessaging.MSG* pLpMsg = &lpMsg)
            return PInvoke.TranslateMessage(pLpMsg);
        }
    }
}

namespace Windows.Win32.Foundation
{
    [global::System.Diagnostics.DebuggerDisplayAttribute("{Value}")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.360+505d80fc4e.RR")]
    internal readonly struct HANDLE : global::System.IEquatable<global::Windows.Win32.Foundation.HANDLE>
    {
        internal readonly unsafe void* Value;

        internal unsafe HANDLE(void* value)
        {
            Value = value;
        }

        internal unsafe HANDLE(nint value)
        : this((void*)value)
        {
        }

        internal static global::Windows.Win32.Foundation.HANDLE Null => default;

        internal unsafe bool IsNull => (nuint)Value == 0;

        public static unsafe implicit operator void*(global::Windows.Win32.Foundation.HANDLE value) => value.Value;

        public static unsafe explicit operator global::Windows.Win32.Foundation.HANDLE(void* value) => new global::Windows.Win32.Foundation.HANDLE(value);

        public static unsafe bool operator ==(global::Windows.Win32.Foundation.HANDLE left, global::Windows.Win32.Foundation.HANDLE right) => left.Value == right.Value;

        public static bool operator !=(global::Windows.Win32.Foundation.HANDLE left, global::Windows.Win32.Foundation.HANDLE right) => !(left == right);

        /// <inheritdoc />
        public unsafe bool Equals(global::Windows.Win32.Foundation.HANDLE other) => Value == other.Value;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is global::Windows.Win32.Foundation.HANDLE other && Equals(other);

        /// <inheritdoc />
        public override unsafe int GetHashCode() => unchecked((int)Value);

        /// <inheritdoc />
        public override unsafe string ToString() => $"0x{(nuint)Value:x}";

        public static unsafe implicit operator nint(global::Windows.Win32.Foundation.HANDLE value) => new global::System.IntPtr(value.Value);

        public static unsafe explicit operator global::Windows.Win32.Foundation.HANDLE(nint value) => new global::Windows.Win32.Foundation.HANDLE(value.ToPointer());

        public static unsafe explicit operator global::Windows.Win32.Foundation.HANDLE(nuint value) => new global::Windows.Win32.Foundation.HANDLE(value.ToPointer());
    }

    [global::System.Diagnostics.DebuggerDisplayAttribute("{Value}")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.360+505d80fc4e.RR")]
    internal readonly struct HWND : global::System.IEquatable<global::Windows.Win32.Foundation.HWND>
    {
        internal readonly unsafe void* Value;

        internal unsafe HWND(void* value)
        {
            Value = value;
        }

        internal unsafe HWND(nint value)
        : this((void*)value)
        {
        }

        internal static global::Windows.Win32.Foundation.HWND Null => default;

        internal unsafe bool IsNull => (nuint)Value == 0;

        public static unsafe implicit operator void*(global::Windows.Win32.Foundation.HWND value) => value.Value;

        public static unsafe explicit operator global::Windows.Win32.Foundation.HWND(void* value) => new global::Windows.Win32.Foundation.HWND(value);

        public static unsafe bool operator ==(global::Windows.Win32.Foundation.HWND left, global::Windows.Win32.Foundation.HWND right) => left.Value == right.Value;

        public static bool operator !=(global::Windows.Win32.Foundation.HWND left, global::Windows.Win32.Foundation.HWND right) => !(left == right);

        /// <inheritdoc />
        public unsafe bool Equals(global::Windows.Win32.Foundation.HWND other) => Value == other.Value;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is global::Windows.Win32.Foundation.HWND other && Equals(other);

        /// <inheritdoc />
        public override unsafe int GetHashCode() => unchecked((int)Value);

        /// <inheritdoc />
        public override unsafe string ToString() => $"0x{(nuint)Value:x}";

        public static unsafe implicit operator nint(global::Windows.Win32.Foundation.HWND value) => new global::System.IntPtr(value.Value);

        public static unsafe explicit operator global::Windows.Win32.Foundation.HWND(nint value) => new global::Windows.Win32.Foundation.HWND(value.ToPointer());

        public static unsafe explicit operator global::Windows.Win32.Foundation.HWND(nuint value) => new global::Windows.Win32.Foundation.HWND(value.ToPointer());

        public static unsafe implicit operator global::Windows.Win32.Foundation.HANDLE(global::Windows.Win32.Foundation.HWND value) => new global::Windows.Win32.Foundation.HANDLE(value.Value);
    }
}

namespace Windows.Win32.Foundation
{
    /// <summary>
    /// <para>A pointer to a constant null-terminated string of 16-bit Unicode characters.</para>
    /// </summary>
    /// <unmanaged>const wchar_t* PCWSTR</unmanaged>
    /// <unmanaged-short>PCWSTR</unmanaged-short>
    [global::System.Diagnostics.DebuggerDisplayAttribute("{DebuggerDisplay}")]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Windows.CsWin32", "0.3.360+505d80fc4e.RR")]
    internal readonly unsafe struct PCWSTR : global::System.IEquatable<global::Windows.Win32.Foundation.PCWSTR>
    {
        internal readonly char* Value;

        /// <summary>
        /// Initializes a new instance of the <see cref="PCWSTR"/> struct.
        /// </summary>
        /// <param name="value">A pointer to a null-terminated UTF-16 encoded string.</param>
        internal PCWSTR(char* value)
        {
            Value = value;
        }

        /// <summary>
        /// Returns a pointer to a null-terminated UTF-16 encoded string.
        /// </summary>
        /// <param name="value">A <see cref="PCWSTR" /> instance.</param>
        /// <returns>A pointer to a null-terminated UTF-16 encoded string.</returns>
        public static explicit operator char*(global::Windows.Win32.Foundation.PCWSTR value) => value.Value;

        /// <summary>
        /// Returns a <see cref="PCWSTR" /> representation of a specified value.
        /// </summary>
        /// <param name="value">A pointer to a null-terminated UTF-16 encoded string.</param>
        /// <returns>Instance of the <see cref="PCWSTR" /> struct.</returns>
        public static implicit operator global::Windows.Win32.Foundation.PCWSTR(char* value) => new global::Windows.Win32.Foundation.PCWSTR(value);

        /// <inheritdoc />
        public bool Equals(global::Windows.Win32.Foundation.PCWSTR other) => Value == other.Value;

        /// <inheritdoc />
        public override bool Equals(object obj) => obj is global::Windows.Win32.Foundation.PCWSTR attr && Equals(attr);

        /// <inheritdoc />
        public override int GetHashCode() => unchecked((int)Value);

        internal int Length
        {
            get
            {
                char* pStartAddress = Value;

                if (pStartAddress == null)
                {
                    return 0;
                }

                while (*pStartAddress != 0)
                {
                    ++pStartAddress;
                }

                return checked((int)(pStartAddress - Value));
            }
        }

        /// <inheritdoc />
        public override string ToString() => Value == null ? default : new string(Value);

        internal global::System.ReadOnlySpan<char> AsSpan()
        {
            return Value == null ? default : new global::System.ReadOnlySpan<char>(Value, Length);
        }

        private string DebuggerDisplay => ToString();
    }
}
