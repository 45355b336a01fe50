/*
 * Progress window shown during sign-in and owned by a native window handle. Cancel cancels the
 * CancellationTokenSource passed in by the caller.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;
using System.Threading;
using LUX.Utils;

namespace LUX.UI
{
    public partial class SignInProgressWindow : Window
    {
        private readonly CancellationTokenSource _cts;

        public SignInProgressWindow(nint ownerHandle, CancellationTokenSource cts)
        {
            InitializeComponent();
            _cts = cts;

            var helper = new WindowInteropHelper(this);
            helper.Owner = ownerHandle;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Disabling the button first stops later clicks from calling Cancel again.
            CancelButton.IsEnabled = false;
            _cts.Cancel();
        }
    }
}
