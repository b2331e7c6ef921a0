// Stand-in for the game's HTTP server and bundle server (not rebuilt): it computes every answer
// from the request and the in-memory accounts below.
using System;
using System.Collections.Generic;

namespace GameServer
{
    /// <summary>One player as the server keeps it. Changed only while the server holds its lock;
    /// every change of a request is made before its answer is sent.</summary>
    public class Account
    {
        public int Id { get; set; }
        public string UserId { get; set; } = "";
        public string DeviceId { get; set; } = "";
        public string FacebookId { get; set; } = "";
        public string TwitterId { get; set; } = "";
        public string LanguageCode { get; set; } = "";
        public string Token { get; set; } = "";
        public int KeyCount { get; set; }
        public int GemCount { get; set; }
        public int DailyRewardTimes { get; set; }
        /// <summary>True until update_daily_login_reward_api.php is collected.</summary>
        public bool IsFirstLogin { get; set; } = true;
        public bool IsPayUser { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime LoginDate { get; set; }
        /// <summary>UTC time of the next free key.</summary>
        public DateTime FreeKeyDate { get; set; }
        /// <summary>UTC day on which DailyRewardTimes was last refilled.</summary>
        public DateTime DailyRefillDay { get; set; }
        public List<ActionRow> Actions { get; } = new List<ActionRow>();
        public List<BookStatusRow> BookStatus { get; } = new List<BookStatusRow>();
        public List<DependencyRow> Dependencies { get; } = new List<DependencyRow>();
        public List<string> Receipts { get; } = new List<string>();

        public BookStatusRow FindStatus(int bookId, int chapterId)
        {
            return BookStatus.Find(r => r.book_id == bookId && r.chapter_id == chapterId);
        }

        public BookStatusRow GetOrAddStatus(int bookId, int chapterId)
        {
            BookStatusRow row = FindStatus(bookId, chapterId);
            if (row == null)
            {
                row = new BookStatusRow { user_id = UserId, book_id = bookId, chapter_id = chapterId };
                BookStatus.Add(row);
            }
            return row;
        }
    }

    // Rows keep the game's JSON field names (UserActionData, BookStatusData, DependencyData).
    public class ActionRow
    {
        public string user_id = "";
        public string action_type = "";
        public string action_content = "";
        public int book_id;
        public int chapter_id;
        public int price;
    }

    public class BookStatusRow
    {
        public string user_id = "";
        public int book_id;
        public int chapter_id;
        public int chapter_index;
        public int complete_count;
        public int reset_count;
        public int is_completed_chapter;
        public string game_name = "";
        public string game_face_id = "";
        public string game_hair_id = "";
        public string game_outfit_id = "";
    }

    public class DependencyRow
    {
        public string dependency_key = "";
        public string dependency_value = "";
    }

    /// <summary>One request as received and answered.</summary>
    public class RecordedRequest
    {
        /// <summary>Last path segment, e.g. "update_user_action_api.php"; "bundles/&lt;name&gt;" for a bundle.</summary>
        public string Endpoint { get; set; } = "";
        public Dictionary<string, string> Form { get; set; } = new Dictionary<string, string>();
        public int StatusCode { get; set; }
        /// <summary>The answer body (for a bundle, a short description of the zip).</summary>
        public string Answer { get; set; } = "";

        public string Field(string name)
        {
            return Form.TryGetValue(name, out string v) ? v : null;
        }

        public override string ToString()
        {
            return Endpoint + " -> " + StatusCode + " " + Answer;
        }
    }
}
