// Stand-in for the Unity engine's WWW and WWWForm: posts the form for real without holding up the
// loop. The setting GAME_SERVER (such as http://127.0.0.1:5080) puts its scheme and host in place
// of the request's, so that the game's server stand-in on this machine answers.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace UnityEngine
{
    public class WWWForm
    {
        internal readonly List<KeyValuePair<string, string>> fields = new List<KeyValuePair<string, string>>();
        public void AddField(string fieldName, string value) => fields.Add(new KeyValuePair<string, string>(fieldName, value));
    }

    public class WWW
    {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        static int inFlight;
        /// <summary>Requests not yet answered.</summary>
        public static int InFlight => inFlight;
        readonly Task<(string text, string error)> request;

        public WWW(string url, WWWForm form)
        {
            string server = Environment.GetEnvironmentVariable("GAME_SERVER");
            var uri = new Uri(url);
            if (!string.IsNullOrEmpty(server)) uri = new Uri(new Uri(server), uri.PathAndQuery);
            Interlocked.Increment(ref inFlight);
            request = Post(uri, form);
            request.ContinueWith(_ => Interlocked.Decrement(ref inFlight), TaskContinuationOptions.ExecuteSynchronously);
        }

        static async Task<(string, string)> Post(Uri uri, WWWForm form)
        {
            try
            {
                using HttpResponseMessage answer = await client.PostAsync(uri, new FormUrlEncodedContent(form.fields));
                string body = await answer.Content.ReadAsStringAsync();
                return answer.IsSuccessStatusCode ? (body, null) : (body, (int)answer.StatusCode + " " + answer.ReasonPhrase);
            }
            catch (Exception e)
            {
                return ("", e.Message);
            }
        }

        public bool isDone => request.IsCompleted;
        public string text => request.Result.text;
        public string error => request.Result.error;
    }
}
