/*
 * Posts events as form-encoded key/value pairs to the configured URL and keeps failed posts in a
 * static queue, which each later call retries first. A single-slot semaphore lets one call at a
 * time work on the queue. A new event is posted directly only once the whole backlog has gone
 * through; otherwise it is appended behind the backlog, so delivery keeps call order.
 */
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

using System;

namespace StatsMyGameValheim
{
    class StatsUploader
    {
        /// <summary>
        /// Payloads that failed to post, oldest first. An entry leaves only after a successful
        /// retry.
        /// </summary>
        private static List<Dictionary<string, string>> todo = new List<Dictionary<string, string>>();

        /// <summary>
        /// One HttpClient is shared by all calls.
        /// </summary>
        private static readonly HttpClient client = new HttpClient();

        /// <summary>
        /// Lets one Send at a time walk and change the queue, so that overlapping sends keep the order.
        /// </summary>
        private static readonly SemaphoreSlim gate = new SemaphoreSlim(1, 1);

        public static async Task<bool> Send(params string[] list)
        {
            // The key and timestamp are taken before waiting on the gate, so a queued event keeps
            // the UTC time of its call, not of its eventual delivery.
            var values = new Dictionary<string, string>
            {
                { "k", Mod.Key.Value },
                { "d", DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") }
            };
            // Positional fields become p1, p2, and so on: Send("death", "12") produces k, d,
            // p1=death, p2=12.
            int p = 0;
            foreach (string str in list)
            {
                p++;
                values.Add("p" + p, str);
            }

            var url = Mod.Url.Value;
            await gate.WaitAsync();

            // try all failed tries
            var sent = new List<Dictionary<string, string>>();
            // On the first failed retry, the new event is appended behind the backlog and break
            // ends the enumeration straight away, so the loop never moves on over the changed
            // list.
            foreach (var queued in todo)
            {
                try
                {
                    var content = new FormUrlEncodedContent(queued);
                    var response = await client.PostAsync(url, content);
                    response.EnsureSuccessStatusCode();
                    await response.Content.ReadAsStringAsync();
                    sent.Add(queued);
                } catch (Exception e)
                {
                    todo.Add(values);
                    e.ToString();
                    break;
                }
            }
            // Sent entries are removed only after the loop, because removing them inside it would
            // change the list being enumerated.
            foreach (var queued in sent)
            {
                todo.Remove(queued);
            }
            // A remaining backlog means a retry failed and the new event was already queued in the
            // catch, so it is not posted now, which keeps the order.
            if (todo.Count > 0)
            {
                gate.Release();
                return true;
            }

            // try current value
            try
            {
                var content = new FormUrlEncodedContent(values);
                var response = await client.PostAsync(url, content);
                response.EnsureSuccessStatusCode();
                await response.Content.ReadAsStringAsync();
            }
            catch (Exception e)
            {
                // A failed new post joins the queue, and the next call retries it.
                todo.Add(values);
                e.ToString();
            }
            // Every path releases the gate before returning, and true is returned whether or not
            // the post succeeded.
            gate.Release();
            return true;
        }
    }
}
