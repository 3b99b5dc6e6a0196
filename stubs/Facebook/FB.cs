// Stand-in for the Facebook SDK (Facebook.Unity): sign-in is not rebuilt. Nobody is ever logged in,
// and every Graph call is answered with an error.
using System.Collections.Generic;

namespace Facebook.Unity
{
    public enum HttpMethod { GET, POST, DELETE }

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public interface IResult
    {
        string Error { get; }
        bool Cancelled { get; }
        IDictionary<string, object> ResultDictionary { get; }
    }

    public interface IGraphResult : IResult { }

    public class AccessToken
    {
        public static AccessToken CurrentAccessToken { get; } = null;
        public string UserId { get; }
    }

    public static class FB
    {
        public static bool IsLoggedIn => false;

        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            callback(new GraphError());
        }

        class GraphError : IGraphResult
        {
            public string Error => "Not logged in";
            public bool Cancelled => false;
            public IDictionary<string, object> ResultDictionary { get; } = new Dictionary<string, object>();
        }
    }
}
