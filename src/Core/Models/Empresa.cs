using PipefyAddCompanies.Core.Services;
using System.ComponentModel;
using System.Text.RegularExpressions;

namespace PipefyAddCompanies.Core.Models;
/// <summary>
/// One spreadsheet row; only ExisteNoPipefy raises PropertyChanged, the other setters do not notify
/// the UI.
/// </summary>
public class Empresa : INotifyPropertyChanged
{
    public string Nome { get; set; }
    public bool? ExisteNoPipefy { get; set; }
    public string ProspectanteEmail { get; set; }
    public string Cidade { get; set; }
    public string Estado { get; set; }
    public string RamoAtividade { get; set; }
    public string Comentarios { get; set; }
    public string TelefoneEmpresa { get; set; }
    public string ResponsavelEnergia { get; set; }
    public string AreaResponsavel { get; set; }
    public string TelefoneResponsavel { get; set; }
    public string CelularResponsavel { get; set; }
    public string EmailResponsavel { get; set; }
    public string Email2 { get; set; }
    public string Ambiente { get; set; }
    public string Distribuidora { get; set; }
    public decimal? ValorFatura { get; set; }
    public string empresa_bd { get; set; }
    public string cidade_uf { get; set; }


    // Evento para notificar alteração na UI
    public event PropertyChangedEventHandler PropertyChanged;
    protected virtual void OnPropertyChanged(string propertyName)
    {
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Metodo que formata nomes das empresas, usado para retirar quebras de linha e caracteres especiais.
    /// </summary>
    public void ValidarNome()
    {
        // Uppercases, then keeps only A–Z, digits and whitespace; accented letters are removed,
        // e.g. "São José Ltda." becomes "SO JOS LTDA". Throws if Nome is null.
        Nome = Regex.Replace(Nome.ToUpper(), @"[^A-Z0-9\s]", "");
    }

    /// <summary>
    /// Construtor da classe Empresa
    /// </summary>
    /// <param name="nome"></param>
    /// <param name="prospectanteEmail"></param>
    /// <param name="cidade"></param>
    /// <param name="estado"></param>
    /// <param name="ramoAtividade"></param>
    /// <param name="comentarios"></param>
    /// <param name="telefoneEmpresa"></param>
    /// <param name="responsavelEnergia"></param>
    /// <param name="areaResponsavel"></param>
    /// <param name="telefoneResponsavel"></param>
    /// <param name="celularResponsavel"></param>
    /// <param name="emailResponsavel"></param>
    /// <param name="email2"></param>
    /// <param name="ambiente"></param>
    /// <param name="distribuidora"></param>
    /// <param name="valorFatura"></param>
    public Empresa(string nome, string prospectanteEmail, string cidade, string estado, string ramoAtividade,
                   string comentarios, string telefoneEmpresa, string responsavelEnergia, string areaResponsavel,
                   string telefoneResponsavel, string celularResponsavel, string emailResponsavel, string email2,
                   string ambiente, string distribuidora, decimal? valorFatura = null)
    {
        // Throws on a null name; Cell.Text from the spreadsheet is never null.
        Nome = nome.ToUpperInvariant();
        ProspectanteEmail = prospectanteEmail;
        Cidade = cidade;
        Estado = estado;
        RamoAtividade = ramoAtividade;
        Comentarios = comentarios;
        TelefoneEmpresa = telefoneEmpresa;
        ResponsavelEnergia = responsavelEnergia;
        AreaResponsavel = areaResponsavel;
        TelefoneResponsavel = telefoneResponsavel;
        CelularResponsavel = celularResponsavel;
        EmailResponsavel = emailResponsavel;
        Email2 = email2;
        Ambiente = ambiente;
        Distribuidora = distribuidora;
        // With a null distributor the bill value is dropped regardless of the argument.
        ValorFatura = distribuidora == null ? null : valorFatura;
    }

    /// <summary>
    /// The lookup uses the already cleaned Nome, so it matches records created from cleaned names.
    /// </summary>
    public async Task AtualizarExistenciaAsync(PipefyService pipefyService)
    {
        ExisteNoPipefy = await pipefyService.VerificarRegistroEmpresaExistente(Nome);
        // Notifies bindings after the await; the result is true or false, never null, once this completes.
        OnPropertyChanged(nameof(ExisteNoPipefy));
    }
}
