// Stands in for the game's server: answers the game's POST requests in-process (handed over by
// UnityWebRequest), each answer computed from the request; every request must carry the
// signature CommManager.SignData makes (header X-Signature: HMAC-SHA256 over the form values in
// order, joined by '|', with the shared secret, as lowercase hex).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

public static class GameServer
{
    public class Response
    {
        public long status;
        public string text;
    }

    // The secret shared with the game (the game keeps it in AppConfig.SigningSecret)
    public static string SigningSecret = "c0ffee-signing-secret-7d1e";

    // Every request served: "POST /path -> status"
    public static readonly List<string> Log = new List<string>();

    private const string TokenSecret = "server-only-token-secret-41b9";

    private static readonly string[] theNames = { "Nova", "Orbit", "Comet", "Pixel", "Luna", "Atlas", "Vega", "Quark", "Nebula", "Zephyr", "Echo", "Astra" };
    private static readonly string[] theLanguages = { "en", "de", "fr", "es", "it", "nl" };
    private static readonly Random theRandom = new Random();

    public static Response Handle(string method, string url, Dictionary<string, string> headers, byte[] body)
    {
        Uri uri;
        if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || (uri.Scheme != "https" && uri.Scheme != "http"))
            return null;

        Response response = Answer(method, uri.AbsolutePath, headers, ParseForm(body));
        Log.Add(method + " " + uri.AbsolutePath + " -> " + response.status);
        return response;
    }

    public static string Sign(IEnumerable<string> values)
    {
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(SigningSecret)))
            return Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(string.Join("|", values)))).ToLowerInvariant();
    }

    private static Response Answer(string method, string path, Dictionary<string, string> headers, List<KeyValuePair<string, string>> form)
    {
        if (method != "POST")
            return Error(405, "method not allowed");

        string signature = Header(headers, "X-Signature");
        if (signature == null || signature != Sign(form.Select(f => f.Value)))
            return Error(401, "invalid signature");

        var fields = new Dictionary<string, string>();
        foreach (var f in form)
            fields[f.Key] = f.Value;

        switch (path)
        {
            case "/profile/create": return CreateProfile(fields);
            case "/profile/update": return UpdateProfile(fields, headers);
            case "/game/result": return GameResult(fields);
            case "/subscription/validate": return ValidateSubscription(fields);
            case "/versus/match": return VersusMatch(fields);
            case "/versus/result": return VersusResult(fields);
            default: return Error(404, "not found");
        }
    }

    // lang [, name] -> {"p": {"id", "n", "i", "l", "t"}}
    private static Response CreateProfile(Dictionary<string, string> f)
    {
        string lang;
        if (!f.TryGetValue("lang", out lang) || lang.Length == 0)
            return Error(400, "missing lang");

        string id = Guid.NewGuid().ToString("N").Substring(0, 12);
        string name;
        if (!f.TryGetValue("name", out name) || name.Length == 0)
            name = theNames[theRandom.Next(theNames.Length)];
        return Ok(new JsonObject { ["p"] = Profile(id, name, theRandom.Next(12), lang, MakeToken(id)) });
    }

    // header ...Auth: token; name, icon, lang -> {"p": {...}}
    private static Response UpdateProfile(Dictionary<string, string> f, Dictionary<string, string> headers)
    {
        string token = headers.Where(h => h.Key.EndsWith("Auth", StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault();
        string id = ReadToken(token);
        if (id == null)
            return Error(401, "invalid token");

        string name, lang;
        int icon;
        if (!f.TryGetValue("name", out name) || !f.TryGetValue("lang", out lang) || !TryInt(f, "icon", out icon))
            return Error(400, "missing fields");
        return Ok(new JsonObject { ["p"] = Profile(id, name, icon, lang, token) });
    }

    // date (seconds since 1970), content, level, difficulty, time, moves, minmoves, excludes, hints, retries, first, expert
    private static Response GameResult(Dictionary<string, string> f)
    {
        int level, difficulty, time, moves, minMoves, excludes, hints, retries, first, expert;
        if (!double.TryParse(f.GetValueOrDefault("date"), NumberStyles.Float, CultureInfo.InvariantCulture, out _) || !f.ContainsKey("content") ||
            !TryInt(f, "level", out level) || !TryInt(f, "difficulty", out difficulty) || !TryInt(f, "time", out time) ||
            !TryInt(f, "moves", out moves) || !TryInt(f, "minmoves", out minMoves) || !TryInt(f, "excludes", out excludes) ||
            !TryInt(f, "hints", out hints) || !TryInt(f, "retries", out retries) || !TryInt(f, "first", out first) ||
            !TryInt(f, "expert", out expert))
            return Error(400, "missing fields");

        return Ok(new JsonObject {
            ["ok"] = true, ["content"] = f["content"], ["level"] = level, ["difficulty"] = difficulty,
            ["time"] = time, ["extraMoves"] = moves - minMoves
        });
    }

    // receipts: a JSON array of store receipts -> {"code": 0 valid, 1 no receipt data, 11 verification failed};
    // no store here takes payment, so only while a test has set the store paid is a well-formed receipt valid
    private static Response ValidateSubscription(Dictionary<string, string> f)
    {
        JsonArray receipts = null;
        string text;
        if (f.TryGetValue("receipts", out text))
        {
            try { receipts = JsonNode.Parse(text) as JsonArray; }
            catch (Exception) { receipts = null; }
        }
        if (receipts == null || receipts.Count == 0)
            return Ok(new JsonObject { ["code"] = 1 });

        foreach (JsonNode receipt in receipts)
        {
            JsonObject parsed = null;
            try { parsed = receipt != null ? JsonNode.Parse((string)receipt) as JsonObject : null; }
            catch (Exception) { parsed = null; }

            string store = parsed != null && parsed["Store"] != null ? parsed["Store"].ToString() : null;
            string payload = parsed != null && parsed["Payload"] != null ? parsed["Payload"].ToString() : null;
            if (string.IsNullOrEmpty(store) || string.IsNullOrEmpty(payload))
                return Ok(new JsonObject { ["code"] = 11 });
        }
        return Ok(new JsonObject { ["code"] = UnityEngine.Purchasing.StandInStore.CompletePurchases ? 0 : 11 });
    }

    // round (wins so far in the run), lang -> {"m": {"r", "o": {"id", "n", "i", "l"}, "lvl", "t", "d", "b"}}
    private static Response VersusMatch(Dictionary<string, string> f)
    {
        int round;
        if (!TryInt(f, "round", out round) || round < 0)
            return Error(400, "missing round");

        int difficulty = Math.Min(6, 2 + round);
        int cols = 3 + difficulty / 2;
        int rows = cols;
        string board = MakeBoard(cols, rows);

        // The opponent needs about 1.2 to 2.4 s per cell at the first round, less in later rounds
        double perCell = 1200 + theRandom.NextDouble() * 1200 + difficulty * 200;
        int time = (int)(cols * rows * perCell * (1.0 - 0.08 * round));

        string id = Guid.NewGuid().ToString("N").Substring(0, 12);
        var opponent = new JsonObject {
            ["id"] = id, ["n"] = theNames[theRandom.Next(theNames.Length)], ["i"] = theRandom.Next(12),
            ["l"] = theLanguages[theRandom.Next(theLanguages.Length)]
        };
        return Ok(new JsonObject { ["m"] = new JsonObject {
            ["r"] = round, ["o"] = opponent, ["lvl"] = theRandom.Next(30), ["t"] = time, ["d"] = difficulty, ["b"] = board
        } });
    }

    // round, time, opponentTime, hints -> {"win", "round"}
    private static Response VersusResult(Dictionary<string, string> f)
    {
        int round, time, opponentTime, hints;
        if (!TryInt(f, "round", out round) || !TryInt(f, "time", out time) || !TryInt(f, "opponentTime", out opponentTime) ||
            !TryInt(f, "hints", out hints))
            return Error(400, "missing fields");
        return Ok(new JsonObject { ["win"] = time < opponentTime, ["round"] = round });
    }

    // A random board: values 1..9, at least one kept cell in every row and column, and no other cells meeting its targets
    private static string MakeBoard(int cols, int rows)
    {
        var grid = new int[cols, rows];
        var keep = new bool[cols, rows];
        do
        {
            for (int c = 0; c < cols; ++c)
                for (int r = 0; r < rows; ++r)
                {
                    grid[c, r] = theRandom.Next(1, 10);
                    keep[c, r] = theRandom.Next(2) == 0;
                }
            for (int r = 0; r < rows; ++r)
                if (!Enumerable.Range(0, cols).Any(c => keep[c, r]))
                    keep[theRandom.Next(cols), r] = true;
            for (int c = 0; c < cols; ++c)
                if (!Enumerable.Range(0, rows).Any(r => keep[c, r]))
                    keep[c, theRandom.Next(rows)] = true;
        }
        while (!HasOneSolution(grid, keep));

        var gridRows = new JsonArray();
        var solutionRows = new JsonArray();
        for (int r = 0; r < rows; ++r)
        {
            var gridRow = new JsonArray();
            var solutionRow = new JsonArray();
            for (int c = 0; c < cols; ++c)
            {
                gridRow.Add(grid[c, r]);
                solutionRow.Add(keep[c, r] ? 1 : 0);
            }
            gridRows.Add(gridRow);
            solutionRows.Add(solutionRow);
        }
        return new JsonObject {
            ["cols"] = cols, ["rows"] = rows, ["grid"] = gridRows, ["solution"] = solutionRows,
            ["rowTargets"] = true, ["colTargets"] = true
        }.ToJsonString();
    }

    private static bool HasOneSolution(int[,] grid, bool[,] keep)
    {
        int cols = grid.GetLength(0), rows = grid.GetLength(1);
        int[] rowLeft = new int[rows], colLeft = new int[cols], rowRest = new int[rows], colRest = new int[cols];
        for (int c = 0; c < cols; ++c)
            for (int r = 0; r < rows; ++r)
            {
                rowRest[r] += grid[c, r];
                colRest[c] += grid[c, r];
                rowLeft[r] += keep[c, r] ? grid[c, r] : 0;
                colLeft[c] += keep[c, r] ? grid[c, r] : 0;
            }
        int budget = 1000000;
        return Solutions(grid, 0, rowLeft, colLeft, rowRest, colRest, ref budget) == 1 && budget > 0;
    }

    // Ways to decide the cells from this one on (counted up to 2), cell by cell: what each row and column still
    // needs kept must lie between 0 and the sum of its undecided values.
    private static int Solutions(int[,] grid, int cell, int[] rowLeft, int[] colLeft, int[] rowRest, int[] colRest, ref int budget)
    {
        int cols = grid.GetLength(0);
        if (cell == grid.Length)
            return 1;
        if (--budget <= 0)
            return 2;
        int c = cell % cols, r = cell / cols, value = grid[c, r], found = 0;
        rowRest[r] -= value;
        colRest[c] -= value;
        for (int kept = 0; kept <= value && found < 2; kept += value)
        {
            rowLeft[r] -= kept;
            colLeft[c] -= kept;
            if (rowLeft[r] >= 0 && colLeft[c] >= 0 && rowLeft[r] <= rowRest[r] && colLeft[c] <= colRest[c])
                found += Solutions(grid, cell + 1, rowLeft, colLeft, rowRest, colRest, ref budget);
            rowLeft[r] += kept;
            colLeft[c] += kept;
        }
        rowRest[r] += value;
        colRest[c] += value;
        return found;
    }

    private static JsonObject Profile(string id, string name, int icon, string lang, string token)
    {
        return new JsonObject { ["id"] = id, ["n"] = name, ["i"] = icon, ["l"] = lang, ["t"] = token };
    }

    private static string MakeToken(string id)
    {
        using (var hmac = new HMACSHA256(Encoding.UTF8.GetBytes(TokenSecret)))
            return id + "." + Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(id))).ToLowerInvariant().Substring(0, 24);
    }

    private static string ReadToken(string token)
    {
        if (string.IsNullOrEmpty(token) || token.IndexOf('.') <= 0)
            return null;
        string id = token.Substring(0, token.IndexOf('.'));
        return MakeToken(id) == token ? id : null;
    }

    private static List<KeyValuePair<string, string>> ParseForm(byte[] body)
    {
        var form = new List<KeyValuePair<string, string>>();
        string text = body != null ? Encoding.UTF8.GetString(body) : string.Empty;
        foreach (string pair in text.Split('&', StringSplitOptions.RemoveEmptyEntries))
        {
            int eq = pair.IndexOf('=');
            string key = eq < 0 ? pair : pair.Substring(0, eq);
            string value = eq < 0 ? string.Empty : pair.Substring(eq + 1);
            form.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(key.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' '))));
        }
        return form;
    }

    private static string Header(Dictionary<string, string> headers, string name)
    {
        foreach (var h in headers)
            if (string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase))
                return h.Value;
        return null;
    }

    private static bool TryInt(Dictionary<string, string> f, string key, out int value)
    {
        value = 0;
        string text;
        return f.TryGetValue(key, out text) && int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value);
    }

    private static Response Ok(JsonObject json)
    {
        return new Response { status = 200, text = json.ToJsonString() };
    }

    private static Response Error(long status, string message)
    {
        return new Response { status = status, text = new JsonObject { ["error"] = message }.ToJsonString() };
    }
}
