using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Lleap.EventHub.Handler.Services.LleapEventHubHandler;
using SimStore.SimStore2020.Dtos;
using SimStore.SimStore2020.ViewModels;

namespace SimStore.SimStore2020
{
    /// <summary>
    /// Interaction logic for SignInWindow.xaml
    /// </summary>
    public partial class SignInWindow : Window
    {
        /// <summary>
        /// The user of the last sign-in window. Each new window starts it over with an empty DTO,
        /// which the view model fills on a successful sign-in.
        /// </summary>
        public static UserDataDto _userdata = null;

        // Telemetry service of the host suite. Nothing is sent from this window.
        private readonly LleapEventHubHandlerService _eventHubHandlerService;
        private readonly SignInWindowViewModel _viewModel;

        public SignInWindow(LleapEventHubHandlerService eventHubHandlerService)
        {
            InitializeComponent();
            _eventHubHandlerService = eventHubHandlerService;
            _userdata = new UserDataDto();
            _viewModel = new SignInWindowViewModel(GigyaBrowser._apiKey, _userdata);
            _viewModel.ProcessEndEvent += ViewModel_ProcessEndEvent;
            DataContext = _viewModel;
        }

        private void ViewModel_ProcessEndEvent()
        {
            Dispatcher.Invoke(() => Close());
        }

        /// <summary>
        /// PasswordBox.Password cannot be bound, so every change is copied to the view model.
        /// </summary>
        private void PasswordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            _viewModel.Password = ((PasswordBox)sender).Password;
        }

        /// <summary>
        /// A focused button handles Enter itself, so only Enter pressed elsewhere arrives here.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                _viewModel.HandleEnterKeyPress();
                e.Handled = true;
            }
        }
    }
}
