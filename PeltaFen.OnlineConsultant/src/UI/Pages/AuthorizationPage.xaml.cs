/*
 * Sign-in page whose Login and Password dependency properties are bound through a DataContext set
 * to the page itself. The Password setter writes into the PasswordBox instead of the property. The
 * PasswordChanged handler then copies the box's trimmed text back into the property, so reading
 * Password always returns the trimmed value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PeltaFen.OnlineConsultant.Communication;

namespace PeltaFen.OnlineConsultant.UI.Pages
{
    /// <summary>
    /// Логика взаимодействия для AuthorizationPage.xaml
    /// </summary>
    public partial class AuthorizationPage: Page
    {
        private static readonly DependencyProperty LoginProperty = 
            DependencyProperty.Register("Login", typeof(string), typeof(AuthorizationPage), new PropertyMetadata(String.Empty));

        public string Login
        {
            get 
            {
                return (string)GetValue(LoginProperty); 
            }
            set 
            {
                SetValue(LoginProperty, value); 
            }
        }
        private static readonly DependencyProperty PasswordProperty =
            DependencyProperty.Register("Password", typeof(string), typeof(AuthorizationPage), new PropertyMetadata(String.Empty));

        public string Password
        {
            get
            {
                return (string)GetValue(PasswordProperty);
            }
            set
            {
                passwordBox.Password = value;
            }
        }

        public AuthorizationPage()
        {
            InitializeComponent();
            DataContext = this;
        }

        private void passwordBox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // This runs both for typing and for the Password setter; for example, " abc " is
            // stored as "abc".
            SetValue(PasswordProperty, passwordBox.Password.Trim());
        }

        private void TextBox_GotFocus(object sender, RoutedEventArgs e)
        {
            // Focusing any sign-in field turns off automatic reconnection and selects the existing
            // text so it can be typed over.
            ComManager.Instance.ReconnectionEnabled = false;

            if (sender is TextBox)
                ((TextBox)sender).SelectAll();
            else if (sender is PasswordBox)
                ((PasswordBox)sender).SelectAll();
        }
    }
}
