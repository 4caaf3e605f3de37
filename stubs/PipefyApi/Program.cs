// Stand-in for Pipefy's GraphQL API: answers, from memory, the query and the two mutations that
// PipefyService sends. Not Pipefy: only what the program calls, for running and testing it here.
using GraphQL;
using GraphQL.Resolvers;
using GraphQL.SystemTextJson;
using GraphQL.Transport;
using GraphQL.Types;
using System.Text.Encodings.Web;
using System.Text.Json;

ServidorPipefy.Criar(args, new DadosPipefy()).Run();

/// <summary>
/// The records of each table and the cards of each pipe, kept in memory; ids are given in order.
/// </summary>
public class DadosPipefy
{
    private static readonly JsonSerializerOptions Legivel = new() { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
    private int _ultimoId;

    public List<ItemPipefy> Registros { get; } = new();
    public List<ItemPipefy> Cards { get; } = new();

    /// <summary>
    /// Adds a table record or a card and prints it as one line.
    /// </summary>
    public ItemPipefy Adicionar(List<ItemPipefy> itens, string tipo, string dono, string titulo, IDictionary<string, object> campos)
    {
        lock (this)
        {
            var item = new ItemPipefy((++_ultimoId).ToString(), dono, titulo, campos);
            itens.Add(item);
            Console.WriteLine($"{tipo} {dono}: {item.Id} {JsonSerializer.Serialize(titulo, Legivel)} {JsonSerializer.Serialize(campos, Legivel)}");
            return item;
        }
    }

    /// <summary>
    /// The records of a table whose title equals the searched one, ignoring case.
    /// </summary>
    public List<ItemPipefy> Buscar(string tabela, string titulo)
    {
        lock (this)
        {
            return Registros.Where(r => r.Dono == tabela && string.Equals(r.Title, titulo, StringComparison.OrdinalIgnoreCase)).ToList();
        }
    }
}

/// <summary>
/// A table record or a card: the table or pipe that holds it, its title and its fields by field id.
/// </summary>
public record ItemPipefy(string Id, string Dono, string Title, IDictionary<string, object> Campos);

public static class ServidorPipefy
{
    private const string Sdl = @"
        scalar UndefinedInput
        type Query { table_records(table_id: ID!, first: Int, search: RecordSearch): TableRecordConnection }
        input RecordSearch { title: String }
        type TableRecordConnection { pageInfo: PageInfo! edges: [TableRecordEdge!]! }
        type PageInfo { hasNextPage: Boolean! endCursor: String }
        type TableRecordEdge { node: TableRecord! }
        type TableRecord { id: ID! title: String record_fields: [TableRecordField!]! }
        type TableRecordField { field: Field! value: String array_value: [String] }
        type Field { id: ID! }
        type Card { id: ID! }
        input FieldValueInput { field_id: ID! field_value: [UndefinedInput] }
        input CreateTableRecordInput { table_id: ID! title: String fields_attributes: [FieldValueInput] }
        input CreateCardInput { pipe_id: ID! title: String fields_attributes: [FieldValueInput] }
        type CreateTableRecordPayload { table_record: TableRecord }
        type CreateCardPayload { card: Card }
        type Mutation {
            createTableRecord(input: CreateTableRecordInput!): CreateTableRecordPayload
            createCard(input: CreateCardInput!): CreateCardPayload
        }";

    /// <summary>
    /// Builds the server: POST /graphql on http://localhost:5080 unless --urls says otherwise, with the
    /// bearer token of the Token setting.
    /// </summary>
    public static WebApplication Criar(string[] args, DadosPipefy dados)
    {
        var builder = WebApplication.CreateBuilder(args);
        if (builder.Configuration["urls"] == null)
        {
            builder.WebHost.UseUrls("http://localhost:5080");
        }
        builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
        var app = builder.Build();
        var token = app.Configuration["Token"] ?? "token-de-desenvolvimento";
        var schema = CriarSchema(dados);
        var serializer = new GraphQLSerializer();

        app.MapPost("/graphql", async (HttpContext contexto) =>
        {
            contexto.Response.ContentType = "application/json";
            if (contexto.Request.Headers.Authorization != $"Bearer {token}")
            {
                contexto.Response.StatusCode = StatusCodes.Status401Unauthorized;
                await serializer.WriteAsync(contexto.Response.Body, new ExecutionResult { Errors = new() { new ExecutionError("Unauthorized") } });
                return;
            }
            var pedido = await serializer.ReadAsync<GraphQLRequest>(contexto.Request.Body);
            var resultado = await new DocumentExecuter().ExecuteAsync(o =>
            {
                o.Schema = schema;
                o.Query = pedido.Query;
                o.Variables = pedido.Variables;
            });
            await serializer.WriteAsync(contexto.Response.Body, resultado);
        });
        return app;
    }

    private static ISchema CriarSchema(DadosPipefy dados)
    {
        var schema = Schema.For(Sdl, construtor =>
        {
            construtor.Types.For("Query").FieldFor("table_records").Resolver = new FuncFieldResolver<object>(c =>
            {
                var encontrados = dados.Buscar(c.GetArgument<string>("table_id"), c.GetArgument<Dictionary<string, object>>("search")?["title"] as string);
                var pagina = encontrados.Take(c.GetArgument("first", int.MaxValue)).ToList();
                return new
                {
                    pageInfo = new { hasNextPage = pagina.Count < encontrados.Count, endCursor = pagina.LastOrDefault()?.Id },
                    edges = pagina.Select(r => new { node = new { id = r.Id, title = r.Title, record_fields = r.Campos.Select(CampoDoRegistro) } })
                };
            });
            construtor.Types.For("Mutation").FieldFor("createTableRecord").Resolver = new FuncFieldResolver<object>(c =>
            {
                var input = c.GetArgument<Dictionary<string, object>>("input");
                var registro = dados.Adicionar(dados.Registros, "table", input["table_id"].ToString(), input.GetValueOrDefault("title") as string, Campos(input));
                return new { table_record = new { id = registro.Id, title = registro.Title } };
            });
            construtor.Types.For("Mutation").FieldFor("createCard").Resolver = new FuncFieldResolver<object>(c =>
            {
                var input = c.GetArgument<Dictionary<string, object>>("input");
                var card = dados.Adicionar(dados.Cards, "pipe", input["pipe_id"].ToString(), input.GetValueOrDefault("title") as string, Campos(input));
                return new { card = new { id = card.Id } };
            });
        });
        schema.RegisterType(new ComplexScalarGraphType { Name = "UndefinedInput" });
        return schema;
    }

    // Each field_value arrives as a list (a single value is coerced into a list of one) or null.
    private static IDictionary<string, object> Campos(Dictionary<string, object> input) =>
        ((input.GetValueOrDefault("fields_attributes") as IEnumerable<object>) ?? [])
            .Cast<IDictionary<string, object>>()
            .ToDictionary(a => (string)a["field_id"], a => a["field_value"]);

    private static object CampoDoRegistro(KeyValuePair<string, object> campo)
    {
        var valores = (campo.Value as IEnumerable<object>)?.Select(v => v?.ToString()).ToList();
        return new { field = new { id = campo.Key }, value = valores == null ? null : string.Join(", ", valores), array_value = valores };
    }
}
