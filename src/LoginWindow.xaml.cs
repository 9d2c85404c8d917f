/*
 * Collects email and password, posts them to the native-login endpoint and, on success, stores the
 * returned token with App.SaveToken and closes with DialogResult true, which App.OnStartup waits
 * for. On failure the window stays open with a message and the button re-enabled.
 */
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Windows;

namespace FiniteDraw;

/// <summary>Sign-in window — email+password.</summary>
public partial class LoginWindow : Window
{
    public LoginWindow()
    {
        InitializeComponent();
        Loaded += (_, _) => Email.Focus();
    }

    private async void OnSignIn(object sender, RoutedEventArgs e)
    {
        var email = Email.Text.Trim();
        var pw = Password.Password;
        // The password is not trimmed, only checked for being empty.
        if (email.Length == 0 || pw.Length == 0) { Error.Text = "Enter your email and password."; return; }

        // Disabled while the request runs so repeated clicks cannot send duplicate sign-ins.
        SignIn.IsEnabled = false;
        Error.Text = "Signing in…";
        try
        {
            // Uses a plain client rather than App.Http() because no token exists yet.
            using var c = new HttpClient { BaseAddress = new Uri(App.ApiBase + "/") };
            var resp = await c.PostAsJsonAsync("api/auth/native-login", new { email, password = pw });
            var body = await resp.Content.ReadAsStringAsync();
            if (!resp.IsSuccessStatusCode)
            {
                string msg = "Sign-in failed.";
                // Shows the server's "detail" text when the error body parses, otherwise the
                // generic message.
                try { msg = JsonDocument.Parse(body).RootElement.GetProperty("detail").GetString() ?? msg; } catch { }
                Error.Text = msg; SignIn.IsEnabled = true; return;
            }
            // A missing "token" property throws and lands in the catch below as a connection
            // message.
            var token = JsonDocument.Parse(body).RootElement.GetProperty("token").GetString();
            App.SaveToken(token!);
            // Setting DialogResult closes the window and makes ShowDialog return true.
            DialogResult = true;
        }
        catch (Exception)
        {
            Error.Text = "Can't reach the server. Check your connection."; SignIn.IsEnabled = true;
        }
    }
}
