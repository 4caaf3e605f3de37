/*
 * Before each test, the in-memory GraphQL server from ServidorPipefy starts on a free loopback
 * port, and it is disposed after the test, so every test begins with an empty DadosPipefy. Each
 * service is built inside a temporary working directory whose appsettings.json has a Pipefy
 * section pointing at that server. Tests check the results through the DadosPipefy lists or by
 * querying back through the service. The failing cases cover a refused card, a wrong bearer token
 * and a configuration without a token.
 */
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json;
using PipefyAddCompanies.Core.Models;
using PipefyAddCompanies.Core.Services;
using PipefyAddCompanies.Core.UseCases;
using Xunit;

namespace PipefyAddCompanies.Tests;

/// <summary>
/// Jobs 2 and 3 over HTTP, against the Pipefy stand-in started on loopback for each test. The
/// services read appsettings.json from the working directory, so these tests share one class and
/// run one at a time.
/// </summary>
public class PipefyServiceTests : IAsyncLifetime
{
    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own store, and assertions
    /// read the records and cards the server added to it.
    /// </summary>
    private readonly DadosPipefy _dados = new();
    private WebApplication _servidor;
    private string _url;

    public async Task InitializeAsync()
    {
        // Port 0 lets the system choose a free port, and --Token becomes the Token setting that
        // the server compares with the Authorization header.
        _servidor = ServidorPipefy.Criar(new[] { "--urls", "http://127.0.0.1:0", "--Token", "token-de-teste" }, _dados);
        await _servidor.StartAsync();
        _url = _servidor.Urls.First() + "/graphql";
    }

    public async Task DisposeAsync() => await _servidor.DisposeAsync();

    /// <summary>
    /// Runs criar with the temporary folder as the working directory, then restores the previous
    /// directory and deletes the folder even if criar throws, so the file exists only while criar
    /// runs.
    /// </summary>
    private static T ComConfiguracao<T>(object pipefy, Func<T> criar)
    {
        var pasta = Directory.CreateTempSubdirectory().FullName;
        var anterior = Directory.GetCurrentDirectory();
        File.WriteAllText(Path.Combine(pasta, "appsettings.json"), JsonConvert.SerializeObject(new { Pipefy = pipefy }));
        Directory.SetCurrentDirectory(pasta);
        try
        {
            return criar();
        }
        finally
        {
            Directory.SetCurrentDirectory(anterior);
            Directory.Delete(pasta, true);
        }
    }

    /// <summary>
    /// The default token matches the server's token, and the pipe id 4242 is the one the card
    /// assertion expects.
    /// </summary>
    private PipefyService Servico(string token = "token-de-teste", string pipeId = "4242") =>
        ComConfiguracao(new { ApiUrl = _url, Token = token, PipeId = pipeId, TableId = "empresas" }, () => new PipefyService());

    private static Empresa NovaEmpresa(string nome, bool? existe, string comentarios = "") =>
        new(nome, "p@x.com", "Recife", "PE", "Varejo", comentarios, "", "", "", "", "", "", "", "Livre", "CELPE", 1234.5m)
        { ExisteNoPipefy = existe };

    [Fact]
    public async Task VerificarRegistro_AchaSoOQueCriarRecordCriou()
    {
        var servico = Servico();
        Assert.False(await servico.VerificarRegistroEmpresaExistente("ACME LTDA"));

        Assert.NotEqual("", await servico.CriarRecordNoPipefy("ACME LTDA"));

        // Lower case on purpose: the server matches titles ignoring case, so this name finds the
        // record created as ACME LTDA.
        var empresa = NovaEmpresa("acme ltda", null);
        var avisos = new List<string>();
        // Collects every change notice, so the test can show that the check raises exactly one,
        // for ExisteNoPipefy.
        empresa.PropertyChanged += (_, e) => avisos.Add(e.PropertyName);
        await empresa.AtualizarExistenciaAsync(servico);
        Assert.True(empresa.ExisteNoPipefy);
        Assert.Equal(new[] { nameof(Empresa.ExisteNoPipefy) }, avisos);
    }

    [Fact]
    public async Task ProcessarAsync_CriaRegistroECardSoParaAsQueFaltam()
    {
        var servico = Servico();
        var empresas = new[]
        {
            NovaEmpresa("JA EXISTE", true),
            NovaEmpresa("NOVA UM", false, "Ligar \"amanhã\"\nàs 9h"),
            NovaEmpresa("NOVA DOIS", null)
        };

        await new ProcessadorDeEmpresas(servico).ProcessarAsync(empresas);

        // Only the companies not marked true get a record and a card, in input order.
        Assert.Equal(new[] { "NOVA UM", "NOVA DOIS" }, _dados.Registros.Select(r => r.Title));
        Assert.Equal(new[] { "NOVA UM", "NOVA DOIS" }, _dados.Cards.Select(c => c.Title));
        var card = _dados.Cards[0];
        Assert.Equal("4242", card.Dono);
        // Quotes, accents and a newline must arrive unchanged, as a one-item list, because the
        // server keeps each field_value as a list.
        Assert.Equal(new object[] { "Ligar \"amanhã\"\nàs 9h" }, card.Campos["coment_rios"]);
        // The decimal 1234.5 arrives as a JSON number, which the server reads as a double.
        Assert.Equal(1234.5, Assert.IsType<double>(Assert.Single((IEnumerable<object>)card.Campos["valor_da_fatura_1"])));
        // The id of the created record is written back into the company, and the card links to it
        // through empresa_bd.
        Assert.Equal(_dados.Registros[0].Id, empresas[1].empresa_bd);
        Assert.Equal(new object[] { empresas[1].empresa_bd }, card.Campos["empresa_bd"]);
        Assert.True(await servico.VerificarRegistroEmpresaExistente("NOVA UM"));
        Assert.True(await servico.VerificarRegistroEmpresaExistente("NOVA DOIS"));
    }

    [Fact]
    public async Task CardRecusado_ProcessarAsyncLanca()
    {
        var processador = new ProcessadorDeEmpresas(Servico(pipeId: ""));

        // With an empty pipe id, the processing is expected to throw, and no card may be stored.
        await Assert.ThrowsAsync<HttpRequestException>(() => processador.ProcessarAsync(new[] { NovaEmpresa("SEM PIPE", false) }));
        Assert.Empty(_dados.Cards);
    }

    [Fact]
    public async Task TokenErrado_ConsultaLanca()
    {
        // The record exists first, so the lookup below can fail only because the server answers
        // 401 to the wrong token.
        await Servico().CriarRecordNoPipefy("COM TOKEN");

        await Assert.ThrowsAsync<HttpRequestException>(() => Servico("token-errado").VerificarRegistroEmpresaExistente("COM TOKEN"));
    }

    [Fact]
    public void ConfiguracaoSemToken_HttpServiceLancaArgumentNullException()
    {
        Assert.Throws<ArgumentNullException>(() => ComConfiguracao(new { ApiUrl = _url }, () => new HttpService()));
    }
}
