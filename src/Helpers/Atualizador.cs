/*
 * Checks for a newer packaged release. VerificaAtualizacaoAsync downloads an App Installer
 * manifest, saves it to the temp folder and compares its root Version attribute with the running
 * assembly's version. If the remote version is greater and the user answers Yes,
 * ExecutarAtualizacao opens the saved file through explorer and shuts the application down. Any
 * failure on the way is logged, not rethrown.
 */
using Serilog;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace PrinoZo.Helpers
{
    public class Atualizador
    {
        private static readonly string AppInstallerUrl = "https://updates.example/package/MELVATIA.GerenciadorLeiloes.Package.appinstaller";
        private static readonly string AppInstallerLocalPath = Path.Combine(Path.GetTempPath(), "MELVATIA.GerenciadorLeiloes.Package.appinstaller");

        public static async Task VerificaAtualizacaoAsync()
        {
            try
            {
                var http = new HttpClient();
                var xml = await http.GetStringAsync(AppInstallerUrl);

                // The manifest is saved before parsing because ExecutarAtualizacao opens this
                // local copy, not the remote one.
                await File.WriteAllTextAsync(AppInstallerLocalPath, xml);

                var doc = XDocument.Parse(xml);
                var version = doc.Root?.Attribute("Version")?.Value;

                if (string.IsNullOrWhiteSpace(version))
                    return;

                // A malformed version string makes this constructor throw, which ends up logged by
                // the catch below.
                var versaoRemota = new Version(version);
                var versaoAtual = Assembly.GetExecutingAssembly().GetName().Version ?? new Version(0, 0, 0, 0);

                if (versaoRemota > versaoAtual)
                {
                    var resposta = MessageBox.Show(
                        $"Uma nova versão está disponível.\nSua versão atual é {versaoAtual}.\nDeseja instalar a versão {versaoRemota} agora?",
                        "Atualização disponível",
                        MessageBoxButton.YesNo,
                        MessageBoxImage.Information);

                    if (resposta == MessageBoxResult.Yes)
                        ExecutarAtualizacao();
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erro ao verificar atualizações");
            }
        }

        public static void ExecutarAtualizacao()
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "explorer.exe",
                    Arguments = $"\"{AppInstallerLocalPath}\"",
                    UseShellExecute = true
                });

                // This line runs only if Process.Start did not throw, since a failure jumps
                // straight to the catch and the application keeps running.
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
                Log.Error(ex, "Erro ao iniciar o processo de atualização");
            }
        }
    }
}
