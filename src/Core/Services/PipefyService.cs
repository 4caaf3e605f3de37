/*
 * Registers companies in one Pipefy table and one pipe by sending requests through HttpService. A
 * company is first looked up among the table's records, using its name as the title. When it is
 * absent, a record titled with the name is created and its id returned. The caller can store that
 * id in empresa_bd before a card is built in the pipe from the company's fields. Table and pipe
 * ids come from appsettings.json in the current directory.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using PipefyAddCompanies.Core.Models;

namespace PipefyAddCompanies.Core.Services;
public class PipefyService
{
    private readonly HttpService _httpService;
    /// <summary>
    /// Sent as the pipe_id of every card; _table_id identifies the table where records are searched
    /// for and created.
    /// </summary>
    private readonly string _pipeId;
    private readonly string _table_id;

    public PipefyService()
    {
        var config = new ConfigurationBuilder()
               .SetBasePath(Directory.GetCurrentDirectory())
               .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
               .Build();

        // A missing PipeId or TableId becomes an empty string instead of throwing, unlike the
        // endpoint and token that HttpService requires.
        _pipeId = config["Pipefy:PipeId"] ?? string.Empty;
        _table_id = config["Pipefy:TableId"] ?? string.Empty;

        // HttpService builds its own configuration, so appsettings.json is read a second time
        // here.
        _httpService = new HttpService();
    }

    /// <summary>
    /// Metodo que verifica se o card da empresa já existe no Pipefy
    /// </summary>
    /// <param name="nomeEmpresa"></param>
    /// <returns></returns>
    public async Task<bool> VerificarRegistroEmpresaExistente(string nomeEmpresa)
    {
        // The lookup searches records in the table, not cards in the pipe. The name travels as a
        // GraphQL variable rather than inside the query text, so quotes or backslashes in it need
        // no escaping. Only whether any edge comes back is used, so the first:50 limit, pageInfo
        // and record_fields do not change the result.
        var query = new
        {
            query = @"query GetRecords($table_id: ID!, $title: String!)
                                {
                                    table_records(table_id: $table_id, first:50, search: {title: $title})
                                    {
                                        pageInfo{
                                            hasNextPage
                                            endCursor
                                        }
                                        edges{
                                            node{
                                                record_fields{
                                                    field {
                                                        id
                                                    }
                                                    value
                                                    array_value
                                                }
                                            }
                                        }
                                    }
                                }",
            variables = new
            {
                table_id = _table_id,
                title = nomeEmpresa
            }
        };

        // Serializing the anonymous object yields a body with query and variables members, whose
        // table_id and title keys must match the $table_id and $title declared in the query text.
        var response = await _httpService.FazerRequisicaoApiAsync(JsonConvert.SerializeObject(query));
        // An error response throws in HttpService; each step here is null-conditional, so missing
        // data yields null instead of throwing.
        var edges = response?.data?.table_records?.edges;

        // A null or empty edge list both give false.
        return edges?.Count > 0;
    }

    /// <summary>
    /// Metodo que cria o registro da empresa na Tabela do Pipefy
    /// </summary>
    /// <param name="nomeEmpresa"></param>
    /// <returns></returns>
    public async Task<string> CriarRecordNoPipefy(string nomeEmpresa)
    {
        // The company name fills both the record title and its nome_da_empresa field. As in the
        // lookup, values go in as variables, whose property names must match the $ declarations.
        var mutation = new
        {
            query = @"
                            mutation($table_id: ID!, $field_id: ID!, $field_value: [UndefinedInput!], $title: String!)
                            {
                                createTableRecord
                                (
                                input:
                                {
                                    table_id: $table_id
                                    fields_attributes:
                                    [
                                    {
                                        field_id: $field_id,
                                        field_value: $field_value
                                    }
                                    ]
                                    title: $title
                                }
                                )
                                {
                                table_record{
                                    id
                                    title
                                }
                                }
                            }",
            variables = new
            {
                table_id = _table_id,
                field_id = "nome_da_empresa",
                field_value = nomeEmpresa,
                title = nomeEmpresa
            }
        };
        // An error reply throws inside HttpService before the id is read, so an empty id below
        // comes only from a successful reply without the expected shape.
        var response = await _httpService.FazerRequisicaoApiAsync(JsonConvert.SerializeObject(mutation));

        // A JValue id is cast to its string form. If the reply lacks a record or an id, an empty
        // string is returned instead, and ProcessadorDeEmpresas stores it in empresa_bd unchanged.
        return (string)(response?.data?.createTableRecord?.table_record?.id ?? "");
    }

    /// <summary>
    /// Metodo que cria o card no Pipefy
    /// </summary>
    /// <param name="empresa"></param>
    /// <returns></returns>
    public async Task CriarCardNoPipefy(Empresa empresa)
    {
        // Unlike the two methods above, this mutation writes values directly into its text instead
        // of passing variables. Each company value goes through JsonConvert.SerializeObject, which
        // wraps strings in quotes, escapes quotes and control characters, and writes null for a
        // null property, so the text stays parseable. ValorFatura becomes a bare number or null.
        // _pipeId is inserted raw, without quotes. Doubled braces are literal braces in the
        // interpolated string. The respons_vel field receives the same fixed two-number list for
        // every card.
        var mutation = 
            $@"
            mutation{{
                createCard(
                input:
                {{
                    pipe_id: {_pipeId},
                    title: {JsonConvert.SerializeObject(empresa.Nome)},
                    fields_attributes:
                    [
                    {{
                        field_id: ""respons_vel"",
                        field_value:
                        [
                        302409638,
                        99999999
                        ]
                    }}
                    {{
                        field_id: ""cidade_importa_o"",
                        field_value: {JsonConvert.SerializeObject(empresa.Cidade)}
                    }}
                    {{
                        field_id: ""estado_importa_o"",
                        field_value: {JsonConvert.SerializeObject(empresa.Estado)}
                    }}
                    {{
                        field_id: ""ramo_de_atividade"",
                        field_value: {JsonConvert.SerializeObject(empresa.RamoAtividade)}
                    }}
                    {{
                        field_id: ""coment_rios"",
                        field_value: {JsonConvert.SerializeObject(empresa.Comentarios)}
                    }}
                    {{
                        field_id: ""telefone_da_empresa_1"",
                        field_value: {JsonConvert.SerializeObject(empresa.TelefoneEmpresa)}
                    }}
                    {{
                        field_id: ""nome_do_respons_vel_por_energia"",
                        field_value: {JsonConvert.SerializeObject(empresa.ResponsavelEnergia)}
                    }}
                    {{
                        field_id: ""rea_do_respons_vel"",
                        field_value: {JsonConvert.SerializeObject(empresa.AreaResponsavel)}
                    }}
                    {{
                        field_id: ""telefone_do_respons_vel"",
                        field_value: {JsonConvert.SerializeObject(empresa.TelefoneResponsavel)}
                    }}
                    {{
                        field_id: ""celular_respons_vel"",
                        field_value: {JsonConvert.SerializeObject(empresa.CelularResponsavel)}
                    }}
                    {{
                        field_id: ""email_do_respons_vel"",
                        field_value: {JsonConvert.SerializeObject(empresa.EmailResponsavel)}
                    }}
                    {{
                        field_id: ""e_mail_2"",
                        field_value: {JsonConvert.SerializeObject(empresa.Email2)}
                    }}
                    {{
                        field_id: ""ambiente_de_contrata_o"",
                        field_value: {JsonConvert.SerializeObject(empresa.Ambiente)}
                    }}
                    {{
                        field_id: ""distribuidora"",
                        field_value: {JsonConvert.SerializeObject(empresa.Distribuidora)}
                    }}
                    {{
                        field_id: ""valor_da_fatura_1"",
                        field_value: {JsonConvert.SerializeObject(empresa.ValorFatura)}
                    }}
                    {{
                        field_id: ""empresa_bd"",
                        field_value: {JsonConvert.SerializeObject(empresa.empresa_bd)}
                    }}
                    {{
                        field_id: ""cidade_uf"",
                        field_value: {JsonConvert.SerializeObject(empresa.cidade_uf)}
                    }}
                    ]
                }}
                )
                {{
                card
                {{
                    id
                }}
                }}
            }}";
        // The whole mutation is wrapped as the "query" member of a JSON body; GraphQL errors or an
        // error status throw in HttpService, and the card id is not read.
        await _httpService.FazerRequisicaoApiAsync(JsonConvert.SerializeObject(new { query = mutation }));
    }
}
