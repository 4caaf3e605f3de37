using OfficeOpenXml;
using PipefyAddCompanies.Core.Models;
using System.IO;

namespace PipefyAddCompanies.Core.Services;

/// <summary>
/// Reads the first worksheet of an .xlsx file into Empresa objects.
/// </summary>
public static class PlanilhaService
{
    /// <summary>
    /// Metodo que abre o arquivo passado pelo usuário e faz a leitura das células importantes, assim iniciando o primeiro tratamento de dados.
    /// </summary>
    /// <param name="caminhoArquivo"></param>
    /// <returns></returns>
    public static List<Empresa> LerPlanilha(string caminhoArquivo)
    {
        var empresas = new List<Empresa>();
        // EPPlus refuses to open files until a license context is set.
        ExcelPackage.LicenseContext = LicenseContext.Commercial;
        using (var package = new ExcelPackage(new FileInfo(caminhoArquivo)))
        {
            if (package.Workbook.Worksheets.Count == 0)
            {
                throw new InvalidOperationException("O arquivo Excel não contém nenhuma planilha.");
            }
            var worksheet = package.Workbook.Worksheets[0];
            // Dimension is null on an empty sheet, giving zero rows and an empty result.
            int rowCount = worksheet.Dimension?.Rows ?? 0;

            // Data starts on row 3 (rows 1 and 2 are headers); columns B through P map in order to
            // the Empresa constructor parameters.
            for (int row = 3; row <= rowCount; row++)
            {
                var empresa = new Empresa(
                    worksheet.Cells[row, 2].Text,
                    worksheet.Cells[row, 3].Text,
                    worksheet.Cells[row, 4].Text,
                    worksheet.Cells[row, 5].Text,
                    worksheet.Cells[row, 6].Text,
                    worksheet.Cells[row, 7].Text,
                    worksheet.Cells[row, 8].Text,
                    worksheet.Cells[row, 9].Text,
                    worksheet.Cells[row, 10].Text,
                    worksheet.Cells[row, 11].Text,
                    worksheet.Cells[row, 12].Text,
                    worksheet.Cells[row, 13].Text,
                    worksheet.Cells[row, 14].Text,
                    worksheet.Cells[row, 15].Text,
                    worksheet.Cells[row, 16].Text
                );

                string valorFatura = worksheet.Cells[row, 17].Text;

                // The bill value is kept only when a distributor is filled in and the cell text
                // parses as a decimal in the current culture; otherwise ValorFatura stays null.
                if (!string.IsNullOrEmpty(empresa.Distribuidora) && decimal.TryParse(valorFatura, out decimal valorFaturaDecimal))
                {
                    empresa.ValorFatura = valorFaturaDecimal;
                }

                // Names are normalised before filtering, so the comparison with "EMPRESA MODELO"
                // sees the cleaned form.
                empresa.ValidarNome();
                empresas.Add(empresa);
            }
        }
        // Retorna a lista de todos os registros, com exceção dos cards de registros com nomes nulos ou nomes iguais a "EMPRESA MODELO"
        return empresas.Where(x => !string.IsNullOrEmpty(x.Nome) && x.Nome != "EMPRESA MODELO").ToList();
    }
}
