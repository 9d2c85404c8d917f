/*
 * Starts the desktop app by checking a cached bearer token against the server's api/me endpoint,
 * showing the sign-in dialog only if that check fails, then opening the main window. Token is
 * shared static state: SaveToken and LoadToken fill it, and Http() reads it each time it builds a
 * client.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Json;
using System.Windows;

namespace FiniteDraw;

/// <summary>Desktop client — signs in, caches the token, and launches the app.</summary>
public partial class App : Application
{
    public const string ClientVersion = "0.1.0";
    public const string AppSlug = "draw";

    /// <summary>
    /// A null or empty value makes Http() send requests without an Authorization header.
    /// </summary>
    public static string? Token;

    /// <summary>
    /// The trailing slash is trimmed so the "/" appended in Http() leaves exactly one before
    /// relative paths.
    /// </summary>
    public static string ApiBase =>
        Environment.GetEnvironmentVariable("ZENDATIA_API")?.TrimEnd('/') ?? "https://app.example";


    // ---- token cache (per-user, local) ----
    private static string TokenPath => Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ZendaTia", "draw.token");
    public static void SaveToken(string t) { Token = t; Directory.CreateDirectory(Path.GetDirectoryName(TokenPath)!); File.WriteAllText(TokenPath, t); }
    /// <summary>
    /// Delete errors are swallowed so clearing never throws.
    /// </summary>
    public static void ClearToken() { Token = null; try { File.Delete(TokenPath); } catch { } }
    /// <summary>
    /// Any read failure counts as having no cached token, which leads to sign-in.
    /// </summary>
    private static string? LoadToken() { try { return File.Exists(TokenPath) ? File.ReadAllText(TokenPath).Trim() : null; } catch { return null; } }

    public static HttpClient Http()
    {
        // Each call returns a new client that the caller must dispose.
        var c = new HttpClient { BaseAddress = new Uri(ApiBase + "/") };
        if (!string.IsNullOrEmpty(Token))
            c.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Token);
        return c;
    }

    protected override async void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Until the main window exists, closing the sign-in dialog must not end the application.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;

        // Try the cached token first; verify it against /api/me.
        Token = LoadToken();
        bool ok = false;
        if (!string.IsNullOrEmpty(Token))
        {
            // Network errors and non-success statuses both leave ok false.
            try { using var c = Http(); ok = (await c.GetAsync("api/me")).IsSuccessStatusCode; }
            catch { }
        }

        if (!ok)
        {
            // Drops the rejected token so the next launch does not retry it.
            ClearToken();
            var login = new LoginWindow();
            if (login.ShowDialog() != true) { Shutdown(); return; }
        }

        MainWindow = new MainWindow();
        // Switched only after the main window exists, so closing that window now ends the app.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        MainWindow.Show();
    }
}
