using Microsoft.Win32;
using PipefyAddCompanies.Core.Models;
using PipefyAddCompanies.Core.Services;
using PipefyAddCompanies.Core.UseCases;
using System.Collections.ObjectModel;
using System.Windows;

namespace PipefyAddCompanies.UI;

/// <summary>
/// The window's data: the companies of the loaded spreadsheet and the commands that load, check and
/// send them. One PipefyService serves the window, created at its first use.
/// </summary>
public class MainViewModel
{
    private PipefyService _pipefyService;

    public MainViewModel()
    {
        CarregarPlanilhaCommand = new RelayCommand(async () => await Executar(CarregarPlanilha));
        VerificarCommand = new RelayCommand(async () => await Executar(Verificar), () => Empresas.Count > 0);
        EnviarCommand = new RelayCommand(async () => await Executar(Enviar), () => Empresas.Count > 0);
    }

    public ObservableCollection<Empresa> Empresas { get; } = new();
    public RelayCommand CarregarPlanilhaCommand { get; }
    public RelayCommand VerificarCommand { get; }
    public RelayCommand EnviarCommand { get; }

    private PipefyService PipefyService => _pipefyService ??= new PipefyService();

    /// <summary>
    /// Runs a command, showing what it throws in a message box instead of closing the program.
    /// </summary>
    private static async Task Executar(Func<Task> acao)
    {
        try
        {
            await acao();
        }
        catch (Exception erro)
        {
            MessageBox.Show(erro.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private Task CarregarPlanilha()
    {
        var dialogo = new OpenFileDialog { Filter = "Planilhas do Excel (*.xlsx)|*.xlsx" };
        if (dialogo.ShowDialog() == true)
        {
            var empresas = PlanilhaService.LerPlanilha(dialogo.FileName);
            Empresas.Clear();
            foreach (var empresa in empresas)
            {
                Empresas.Add(empresa);
            }
        }
        return Task.CompletedTask;
    }

    private async Task Verificar()
    {
        foreach (var empresa in Empresas.ToList())
        {
            await empresa.AtualizarExistenciaAsync(PipefyService);
        }
    }

    private Task Enviar() => new ProcessadorDeEmpresas(PipefyService).ProcessarAsync(Empresas.ToList());
}
