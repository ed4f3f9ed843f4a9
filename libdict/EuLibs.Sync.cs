/*
 * Keeps the study data in step with the account on the server. SyncAsync works out under the lock
 * what changed since the last sync, comparing LocalSyncItems with _user.Synced in SyncChanges, and
 * posts it. On a 200 answer, ApplySynced replaces the local word books, ratings and notes with the
 * merged lists and stores them as the new _user.Synced. Items are matched by SyncKey within three
 * lists, carry times in Unix milliseconds, and stay as deleted entries once removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;

namespace libdict
{
    public partial class EuLibs
    {
        #region Sync and account

        private const string TokenSettingKey = "token";
        /// <summary>
        /// The three list names used in both the request body and the answer.
        /// </summary>
        private static readonly string[] SyncLists = { "ratings", "books", "notes" };

        /// <summary>
        /// Sends the study ratings (book -1: the study list itself, other books: word books),
        /// word books and notes changed since the last sync, each with its time, and takes the
        /// account's merged lists back as the local ones. Answers the HTTP status (-1: no answer).
        /// </summary>
        public IAsyncOperation<int> StartSync()
        {
            // Wraps the task as a Windows Runtime async operation.
            return SyncAsync().AsAsyncOperation();
        }

        public Task LogOut(bool cleanLocalWords)
        {
            lock (_sync)
            {
                // Dropping the last-sync snapshot makes the next sync treat every local item as
                // new.
                _user.Synced = null;
                if (cleanLocalWords)
                {
                    // cleanLocalWords also removes ratings and notes, since both live on the word
                    // records; history stays.
                    _user.Words.Clear();
                    _user.Categories.Clear();
                    _user.DefaultCategory = 0;
                }
                SaveUserData();
            }
            // The work is synchronous, so the task is already complete.
            return Task.CompletedTask;
        }

        /// <summary>
        /// The Authorization header of the logged-in account (the token the login stored); null without one.
        /// </summary>
        public string GenerateAuthorizationHead(string url)
        {
            // The token is read from local settings under "token"; a value that is not a string
            // counts as none.
            var token = ApplicationData.Current.LocalSettings.Values[TokenSettingKey] as string;
            return string.IsNullOrEmpty(token) ? null : "Bearer " + token;
        }

        private async Task<int> SyncAsync()
        {
            string body;
            lock (_sync)
            {
                // The body is built under the lock so it reads one consistent state; the request
                // itself runs unlocked.
                body = SyncChanges().ToJsonString();
            }
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, ApiBase + "sync") { Content = new StringContent(body, Encoding.UTF8, "application/json") })
                {
                    var auth = GenerateAuthorizationHead(ApiBase + "sync");
                    if (auth != null)
                    {
                        request.Headers.TryAddWithoutValidation("Authorization", auth);
                    }
                    var response = await Http.SendAsync(request);
                    if (response.StatusCode == HttpStatusCode.OK)
                    {
                        // The answer must be an object holding an array under each list name; any
                        // other exception than HttpRequestException faults the returned task.
                        var answer = JsonNode.Parse(await response.Content.ReadAsStringAsync()).AsObject();
                        lock (_sync)
                        {
                            ApplySynced(answer);
                            SaveUserData();
                        }
                    }
                    // A status other than 200 is returned without touching local data.
                    return (int)response.StatusCode;
                }
            }
            catch (HttpRequestException)
            {
                // Only HttpRequestException becomes -1.
                return -1;
            }
        }

        /// <summary>
        /// The items that differ from the last sync: a changed one keeps its own time when that
        /// is newer than the synced one's, else it takes now; a removed one goes as deleted.
        /// </summary>
        private JsonObject SyncChanges()
        {
            // One timestamp serves every item stamped in this sync.
            var now = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var local = LocalSyncItems();
            var sent = new JsonObject();
            foreach (var list in SyncLists)
            {
                // With no previous sync, every local item counts as changed.
                var old = _user.Synced?[list] as JsonObject ?? new JsonObject();
                var changed = new JsonArray();
                foreach (var pair in local[list])
                {
                    var was = old[pair.Key] as JsonObject;
                    // An item that differs only in time is skipped. An item whose synced copy is
                    // deleted has been added again, so it is sent.
                    if (was != null && !IsDeleted(was) && JsonNode.DeepEquals(Content(was), Content(pair.Value)))
                    {
                        continue;
                    }
                    // Example: a rating with time 1000 over a synced 2000 is sent with now, so it
                    // counts as newest. Books always carry 0, so a new or changed book always
                    // takes now.
                    if (SyncTime(pair.Value) <= (was == null ? 0 : SyncTime(was)))
                    {
                        // Writes into the local item, which is the very object sent.
                        pair.Value["time"] = now;
                    }
                    changed.Add(pair.Value);
                }
                // Items present at the last sync but gone locally are sent as deleted with now;
                // ones already deleted are not sent again.
                foreach (var pair in old.Where(p => !local[list].ContainsKey(p.Key) && !IsDeleted((JsonObject)p.Value)))
                {
                    // Cloned so the stored snapshot stays unchanged until ApplySynced replaces it.
                    var gone = pair.Value.DeepClone().AsObject();
                    gone["deleted"] = true;
                    gone["time"] = now;
                    changed.Add(gone);
                }
                sent[list] = changed;
            }
            return sent;
        }

        private Dictionary<string, Dictionary<string, JsonObject>> LocalSyncItems()
        {
            // Each list is keyed by SyncKey, so a later item with the same key replaces an earlier
            // one.
            var items = SyncLists.ToDictionary(l => l, l => new Dictionary<string, JsonObject>());
            Action<string, JsonObject> put = (list, item) => items[list][SyncKey(list, item)] = item;
            foreach (var c in _user.Categories)
            {
                put("books", new JsonObject { ["id"] = c.Id, ["name"] = c.Name, ["time"] = 0L });
            }
            foreach (var w in _user.Words)
            {
                if (w.Rating > 0)
                {
                    // A rated word gives one entry for book -1 with its rating, plus one entry
                    // without a rating per book it is in. All of them carry the rating time.
                    put("ratings", new JsonObject { ["book"] = StudyAllId, ["word"] = w.Word, ["dic"] = w.Dic, ["rating"] = w.Rating, ["time"] = Ms(w.RatingTime) });
                    foreach (var book in w.Categories)
                    {
                        put("ratings", new JsonObject { ["book"] = book, ["word"] = w.Word, ["dic"] = w.Dic, ["time"] = Ms(w.RatingTime) });
                    }
                }
                if (!string.IsNullOrEmpty(w.Note))
                {
                    // Only non-empty notes are listed, so clearing a note shows up as a deletion.
                    put("notes", new JsonObject { ["word"] = w.Word, ["dic"] = w.Dic, ["note"] = w.Note, ["time"] = Ms(w.NoteTime) });
                }
            }
            return items;
        }

        /// <summary>
        /// Makes the merged lists the local word books, ratings and notes, and keeps them as the last sync.
        /// </summary>
        private void ApplySynced(JsonObject answer)
        {
            // synced keeps every item, deleted ones included; live keeps only items not deleted.
            var synced = new JsonObject();
            var live = new Dictionary<string, List<JsonObject>>();
            foreach (var list in SyncLists)
            {
                var items = new JsonObject();
                foreach (var item in answer[list].AsArray().OfType<JsonObject>())
                {
                    // Cloned so the stored snapshot does not share nodes with the answer.
                    items[SyncKey(list, item)] = item.DeepClone();
                }
                synced[list] = items;
                live[list] = items.Select(p => p.Value.AsObject()).Where(i => !IsDeleted(i)).ToList();
            }
            _user.Synced = synced;
            // Each book needs an id and a name; books are kept in id order.
            _user.Categories = live["books"].Select(b => new EuCategoryRecord { Id = (long)b["id"], Name = (string)b["name"] }).OrderBy(c => c.Id).ToList();
            // Words rated before the merge keep their own RatingTime below; other words take the
            // server's.
            var rated = _user.Words.Where(w => w.Rating > 0).ToList();
            foreach (var w in _user.Words)
            {
                // Every rating, book membership and note is cleared, then rebuilt from the live
                // lists. Records are not removed.
                w.Rating = 0;
                w.Categories.Clear();
                w.Note = null;
            }
            // Ordering by book puts -1 ahead of higher ids, so a word's rating is set before its
            // books are checked. Example: entries for book 3 and book -1 of one word apply -1
            // first, then book 3 is added because the rating is now above 0.
            foreach (var r in live["ratings"].OrderBy(r => (long)r["book"]))
            {
                var book = (long)r["book"];
                // Only study entries create a missing word record; a book entry for an unknown
                // word gives null and is skipped.
                var w = SyncWord(r, book == StudyAllId);
                if (book == StudyAllId)
                {
                    // Matched by reference against the records rated before the merge.
                    if (!rated.Contains(w))
                    {
                        w.RatingTime = FromMs(r);
                    }
                    w.Rating = (int)r["rating"];
                }
                else if (w != null && w.Rating > 0 && _user.Categories.Any(c => c.Id == book))
                {
                    // Added only when the word is rated and the book is among the merged books.
                    w.Categories.Add(book);
                }
            }
            foreach (var n in live["notes"])
            {
                // A note creates its word record when missing.
                var w = SyncWord(n, true);
                w.Note = (string)n["note"];
                w.NoteTime = FromMs(n);
            }
        }

        private EuWordRecord SyncWord(JsonObject item, bool create)
        {
            // The item must hold dic and word; the casts throw otherwise.
            var index = new EuDBIndex { DicId = (int)item["dic"], Word = (string)item["word"] };
            var record = _user.FindWord(index);
            if (record == null && create)
            {
                record = new EuWordRecord { Dic = index.DicId, Word = index.Word };
                _user.Words.Add(record);
            }
            return record;
        }

        private static string SyncKey(string list, JsonObject item)
        {
            // Example: a rating of "cat" in book 3 keys as 3, a unit separator, then cat. Notes
            // key by word alone and books by id, so dic is not part of any key.
            return list == "books" ? item["id"].ToString() : list == "notes" ? (string)item["word"] : item["book"] + "\u001f" + (string)item["word"];
        }

        private static JsonObject Content(JsonObject item)
        {
            // Drops time and deleted so only real edits count as changes.
            var copy = item.DeepClone().AsObject();
            copy.Remove("time");
            copy.Remove("deleted");
            return copy;
        }

        private static bool IsDeleted(JsonObject item)
        {
            // A missing or false deleted field counts as live.
            return (bool?)item["deleted"] == true;
        }

        private static long SyncTime(JsonObject item)
        {
            // A missing time counts as 0.
            return (long?)item["time"] ?? 0;
        }

        private static long Ms(DateTime time)
        {
            // Treats the stored time as UTC whatever its Kind says.
            return new DateTimeOffset(DateTime.SpecifyKind(time, DateTimeKind.Utc)).ToUnixTimeMilliseconds();
        }

        private static DateTime FromMs(JsonObject item)
        {
            return DateTimeOffset.FromUnixTimeMilliseconds(SyncTime(item)).UtcDateTime;
        }

        #endregion
    }
}
