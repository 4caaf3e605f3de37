using PipefyAddCompanies.Core.Models;
using PipefyAddCompanies.Core.Services;

namespace PipefyAddCompanies.Core.UseCases;
/// <summary>
/// Only companies whose ExisteNoPipefy is explicitly true are skipped; a null value (never checked)
/// counts as absent, so a record and a card are created for it.
/// </summary>
public class ProcessadorDeEmpresas
{
    private readonly PipefyService _pipefyService;

    public ProcessadorDeEmpresas(PipefyService pipefyService)
    {
        _pipefyService = pipefyService;
    }

    /// <summary>
    /// Metodo que trata os registros da Planilha e adiciona os cards no Pipefy.
    /// </summary>
    /// <param name="empresas"></param>
    /// <returns></returns>
    public async Task ProcessarAsync(IEnumerable<Empresa> empresas)
    {
        foreach (var empresa in empresas)
        {
            // Records and cards are created one at a time, in input order; the card links to the new
            // record through empresa_bd. A failed request throws and stops the remaining companies.
            if (!empresa.ExisteNoPipefy.GetValueOrDefault())
            {
                empresa.empresa_bd = await _pipefyService.CriarRecordNoPipefy(empresa.Nome);
                await _pipefyService.CriarCardNoPipefy(empresa);
            }
        }
    }
}
