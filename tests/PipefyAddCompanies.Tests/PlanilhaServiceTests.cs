/*
 * Workbooks are written with ClosedXML into a temporary folder for each instance, and Dispose
 * deletes that folder. One test builds a sheet with a title row, a header row, a full data row and
 * rows that must be skipped. It checks the cleaned names, the mapping of columns B through Q and
 * the parsed invoice amount. The other tests cover a sheet with no cells and a path with no file.
 */
using ClosedXML.Excel;
using PipefyAddCompanies.Core.Services;
using Xunit;

namespace PipefyAddCompanies.Tests;

public class PlanilhaServiceTests : IDisposable
{
    private readonly string _pasta = Directory.CreateTempSubdirectory().FullName;

    public void Dispose() => Directory.Delete(_pasta, true);

    private string Salvar(Action<IXLWorksheet> preencher)
    {
        // Every call writes to the same path, so each test saves only one workbook.
        var caminho = Path.Combine(_pasta, "empresas.xlsx");
        using var workbook = new XLWorkbook();
        preencher(workbook.AddWorksheet("Empresas"));
        workbook.SaveAs(caminho);
        return caminho;
    }

    [Fact]
    public void LerPlanilha_LimpaNomesFiltraLinhasEMapeiaAsColunas()
    {
        var caminho = Salvar(ws =>
        {
            // Rows 1 and 2 hold a title and the header, and neither is expected among the results.
            ws.Cell(1, 2).Value = "Cadastro de prospects";
            ws.Cell(2, 2).Value = "Empresa";
            // Fifteen values fill columns B through P, and the name carries accents, a comma and a
            // period to show the cleaning.
            var colunas = new[] { "são josé comércio, ltda.", "prospectante@x.com", "Belo Horizonte", "MG", "Indústria",
                                  "Ligar \"amanhã\"", "3133334444", "Ana", "Financeiro", "3133335555", "31999990000",
                                  "ana@x.com", "ana2@x.com", "Livre", "CEMIG" };
            for (int i = 0; i < colunas.Length; i++)
                ws.Cell(3, i + 2).Value = colunas[i];
            ws.Cell(3, 17).Value = 1234.5;
            ws.Cell(4, 2).Value = "Empresa Modelo";
            ws.Cell(5, 3).Value = "sem-nome@x.com";
            ws.Cell(6, 2).Value = "Beta";
            ws.Cell(6, 17).Value = 999;
        });

        var empresas = PlanilhaService.LerPlanilha(caminho);

        // Names come back in upper case with non-ASCII letters and punctuation dropped, so "são
        // josé comércio, ltda." becomes SO JOS COMRCIO LTDA, and rows 4 and 5 are left out.
        Assert.Equal(new[] { "SO JOS COMRCIO LTDA", "BETA" }, empresas.Select(e => e.Nome));
        var primeira = empresas[0];
        Assert.Equal(new[] { "prospectante@x.com", "Belo Horizonte", "MG", "Indústria", "Ligar \"amanhã\"", "3133334444",
                             "Ana", "Financeiro", "3133335555", "31999990000", "ana@x.com", "ana2@x.com", "Livre", "CEMIG" },
                     new[] { primeira.ProspectanteEmail, primeira.Cidade, primeira.Estado, primeira.RamoAtividade,
                             primeira.Comentarios, primeira.TelefoneEmpresa, primeira.ResponsavelEnergia,
                             primeira.AreaResponsavel, primeira.TelefoneResponsavel, primeira.CelularResponsavel,
                             primeira.EmailResponsavel, primeira.Email2, primeira.Ambiente, primeira.Distribuidora });
        // The number in column Q is read into a decimal.
        Assert.Equal(1234.5m, primeira.ValorFatura);
        Assert.Null(empresas[1].ValorFatura);
    }

    [Fact]
    public void LerPlanilha_PlanilhaVaziaDaListaVazia()
    {
        // A sheet with no cells gives an empty list rather than an error.
        Assert.Empty(PlanilhaService.LerPlanilha(Salvar(_ => { })));
    }

    [Fact]
    public void LerPlanilha_ArquivoSemPlanilhaLancaErro()
    {
        // ExcelPackage opens a path with no file as a workbook with no worksheets, and LerPlanilha
        // reports that with this message.
        var erro = Assert.Throws<InvalidOperationException>(() => PlanilhaService.LerPlanilha(Path.Combine(_pasta, "nao-existe.xlsx")));
        Assert.Equal("O arquivo Excel não contém nenhuma planilha.", erro.Message);
    }
}
