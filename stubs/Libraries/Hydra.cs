// Stand-in for the Hydra utility libraries: URI combination, a fluent HTTP request builder,
// HTTP and JSON helpers, enum attribute helpers and expression combination.
using System.ComponentModel;
using System.Linq.Expressions;
using System.Net.Http.Json;
using System.Reflection;

namespace Hydra.Uri.Extents
{
    public static class UriExtent
    {
        public static System.Uri Combine(System.Uri baseUri, bool endWithSlash, params string[] segments)
        {
            var path = string.Join('/', segments.Select(s => s.Trim('/')).Prepend(baseUri.AbsolutePath.TrimEnd('/')));
            return new UriBuilder(baseUri) { Path = endWithSlash ? path + "/" : path }.Uri;
        }
    }
}

namespace Hydra.Http
{
    public class RequestBuilder
    {
        private System.Uri? _url;
        private HttpMethod _method = HttpMethod.Get;
        private Dictionary<string, string> _headers = [];
        private Dictionary<string, object?> _urlParameters = [];
        private HttpContent? _content;

        public static RequestBuilder Create() => new();

        public RequestBuilder SetUrl(System.Uri url) { _url = url; return this; }

        public RequestBuilder SetHeaders(Dictionary<string, string> headers) { _headers = headers; return this; }

        public RequestBuilder SetMethod(HttpMethod method) { _method = method; return this; }

        public RequestBuilder SetUrlParameters(Dictionary<string, object?> urlParameters) { _urlParameters = urlParameters; return this; }

        public RequestBuilder SetJsonContent<T>(T content) { _content = JsonContent.Create(content); return this; }

        public HttpRequestMessage Build()
        {
            var query = string.Join('&', _urlParameters.Where(p => p.Value != null)
                .Select(p => $"{System.Uri.EscapeDataString(p.Key)}={System.Uri.EscapeDataString(Convert.ToString(p.Value)!)}"));
            var request = new HttpRequestMessage(_method, new UriBuilder(_url!) { Query = query }.Uri) { Content = _content };
            foreach (var (name, value) in _headers) request.Headers.TryAddWithoutValidation(name, value);
            return request;
        }
    }
}

namespace Hydra.Http.Extents
{
    public static class HttpClientExtent
    {
        public static Task<HttpResponseMessage> SendAsync(HttpClient client, HttpRequestMessage request) => client.SendAsync(request);

        public static Task<T?> ReadJsonContent<T>(this HttpResponseMessage response) => response.Content.ReadFromJsonAsync<T>();
    }
}

namespace Hydra.Enum.Extents
{
    public static class EnumExtent
    {
        public static TAttribute? GetAttribute<TAttribute>(this System.Enum value) where TAttribute : Attribute =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<TAttribute>();

        public static string GetDescription(this System.Enum value) =>
            value.GetAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}

namespace Hydra.LinQ
{
    public static class LinQUtils
    {
        /// <summary>Combines the criteria that are given (nulls are skipped) with AndAlso, on the first one's parameter.</summary>
        public static Expression<Func<T, bool>> CombineWithAnd<T>(IEnumerable<Expression<Func<T, bool>>?> expressions)
        {
            var criteria = expressions.OfType<Expression<Func<T, bool>>>().ToList();
            if (criteria.Count == 0) return _ => true;
            var parameter = criteria[0].Parameters[0];
            var body = criteria.Skip(1).Aggregate(criteria[0].Body, (left, right) =>
                Expression.AndAlso(left, new ParameterReplacer(right.Parameters[0], parameter).Visit(right.Body)));
            return Expression.Lambda<Func<T, bool>>(body, parameter);
        }

        private class ParameterReplacer(ParameterExpression from, ParameterExpression to) : ExpressionVisitor
        {
            protected override Expression VisitParameter(ParameterExpression node) => node == from ? to : node;
        }
    }
}
