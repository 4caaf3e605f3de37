/*
 * Posts GraphQL request bodies to the Pipefy API and returns the reply parsed as a dynamic object.
 * The endpoint and bearer token are read once, in the constructor, from appsettings.json in the
 * current working directory. The token is then fixed on the client's Authorization header for the
 * instance's lifetime.
 */
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using System.Net.Http.Headers;
using System.Net.Http;
using System.Text;

namespace PipefyAddCompanies.Core.Services
{
    public class HttpService
    {
        private readonly HttpClient _httpClient;
        private readonly string _apiUrl = string.Empty;
        private readonly string _token = string.Empty;

        public HttpService()
        {
            var config = new ConfigurationBuilder()
                .SetBasePath(Directory.GetCurrentDirectory())
                .AddJsonFile("appsettings.json", optional: false, reloadOnChange: true)
                .Build();

            // A missing key throws at construction, so no instance exists without an endpoint and
            // a token.
            _apiUrl = config["Pipefy:ApiUrl"] ?? throw new ArgumentNullException(nameof(_apiUrl));
            _token = config["Pipefy:Token"] ?? throw new ArgumentNullException(nameof(_token));
            _httpClient = new HttpClient();
            _httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        }

        /// <summary>
        /// Metodo responsavel por fazer uma requisição a API
        /// </summary>
        /// <param name="strQuery"></param>
        /// <returns></returns>
        internal async Task<dynamic> FazerRequisicaoApiAsync(string strQuery)
        {
            // strQuery must already be a complete JSON body with a query member; it is posted
            // unchanged.
            var content = new StringContent(strQuery, Encoding.UTF8, "application/json");
            // An error status or GraphQL errors in the body throw HttpRequestException, so no caller
            // takes a failed request for an empty answer.
            var response = await _httpClient.PostAsync(_apiUrl, content);
            response.EnsureSuccessStatusCode();
            var jsonResponse = await response.Content.ReadAsStringAsync();

            var resultado = JsonConvert.DeserializeObject<dynamic>(jsonResponse);
            // A reply with an errors member counts as failed even when it also carries data.
            if (resultado?.errors != null)
            {
                throw new HttpRequestException($"O Pipefy recusou a requisição: {jsonResponse}");
            }
            return resultado;
        }
    }
}
