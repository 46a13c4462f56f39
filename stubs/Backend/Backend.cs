// Stand-in for the game's outside services (not their code): one small HTTP server on 127.0.0.1
// answering, in the form the game parses,
// - the REST backend (Mibelia/RestNetwork.cs): POST /auth/token never gives a token (the licence
//   is always refused), POST /sessions and PATCH /sessions/{id} store sessions,
//   GET /leaderboards/{id}/top lists the ended ones by points;
// - the GraphQL backend (Mibelia/Network.cs, GraphQlClient): GET /connection/ (the connection
//   check) and POST /graphql, {"query": ..., "variables": ...} answered with {"data": ...} or
//   {"errors": [{"message": ...}]} from what it stores (game sessions, scores, prize wins, log-in
//   tokens); validateLicense always answers an error. A guest score's callbackURL is
//   GET /claim/{scoreId}?player={identifier} here, which claims it for that player (what the
//   player's phone does after scanning the score's QR code);
// - the weather service (Mibelia/WeatherReader.cs): GET /data/2.5/weather?q=town[,country];
// - the download host (UILauncherUpdate): GET /version_win.txt and /version_mac.txt, the latest version.
// Players, locations, the weather and the version come from BackendData.json beside the program (or
// in the --data folder, if one is there). What it is sent lives in memory and, given a folder
// (--data), in backend-state.json there.
// Usage: Backend.exe [--port N] [--data FOLDER]; port 0 (the default) takes a free one. It writes
// "Backend stand-in listening on http://127.0.0.1:N/" to standard output, then one line per
// request it answers to standard error.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class Backend
{
    class State
    {
        public List<JObject> sessions = new List<JObject>();
        public List<JObject> games = new List<JObject>();
        public List<JObject> scores = new List<JObject>();
        public List<JObject> wins = new List<JObject>();
        public Dictionary<string, string> tokens = new Dictionary<string, string>();
    }

    class GraphQlError : Exception
    {
        public GraphQlError(string message) : base(message) { }
    }

    static JObject data;
    static State state = new State();
    static string stateFile;

    static int Main(string[] args)
    {
        int port = 0;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--port") port = int.Parse(args[i + 1]);
            else if (args[i] == "--data") stateFile = Path.Combine(Directory.CreateDirectory(args[i + 1]).FullName, "backend-state.json");
        }
        string own = stateFile == null ? null : Path.Combine(Path.GetDirectoryName(stateFile), "BackendData.json");
        data = JObject.Parse(File.ReadAllText(File.Exists(own) ? own : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BackendData.json")));
        if (stateFile != null && File.Exists(stateFile)) state = JsonConvert.DeserializeObject<State>(File.ReadAllText(stateFile));
        if (port == 0)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var listener = new HttpListener();
        listener.Prefixes.Add($"http://127.0.0.1:{port}/");
        listener.Start();
        Console.WriteLine($"Backend stand-in listening on http://127.0.0.1:{port}/");
        while (true)
        {
            var context = listener.GetContext();
            try { Handle(context); }
            catch (Exception e) { Answer(context, 500, "text/plain", e.Message, "failed: " + e.Message); }
        }
    }

    static void Handle(HttpListenerContext context)
    {
        var request = context.Request;
        string body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
        string[] path = request.Url.AbsolutePath.Trim('/').Split('/');
        string route = request.HttpMethod + " " + path[0];
        if (route == "GET connection")
            Answer(context, 200, "text/html", "<html><body>Rehaboo game service: connected</body></html>", "connection check answered");
        else if (route == "POST auth")
            Answer(context, 200, "application/json", "{\"access_token\": \"\", \"leaderboard\": null}", "licence refused: no token");
        else if (route == "POST sessions")
            StartSession(context, JObject.Parse(body));
        else if (route == "PATCH sessions" && path.Length == 2)
            EndSession(context, path[1], JObject.Parse(body));
        else if (route == "GET leaderboards" && path.Length == 3 && path[2] == "top")
            TopList(context, path[1], int.TryParse(request.QueryString["limit"], out int limit) ? limit : 100);
        else if (route == "POST graphql")
            GraphQl(context, body);
        else if (route == "GET claim" && path.Length == 2)
            Claim(context, path[1], request.QueryString["player"]);
        else if (request.Url.AbsolutePath == "/data/2.5/weather")
            Weather(context, request.QueryString["q"] ?? "");
        else if (route == "GET version_win.txt" || route == "GET version_mac.txt")
            Answer(context, 200, "text/plain", (string)data["version"], "version " + data["version"]);
        else
            Answer(context, 404, "text/plain", "Not found", "not found");
    }

    static void Answer(HttpListenerContext context, int code, string contentType, string body, string note)
    {
        Console.Error.WriteLine($"[backend] {context.Request.HttpMethod} {context.Request.Url.PathAndQuery} -> {code} {note}");
        byte[] bytes = Encoding.UTF8.GetBytes(body);
        context.Response.StatusCode = code;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    static void Json(HttpListenerContext context, int code, JToken body, string note) => Answer(context, code, "application/json", body.ToString(Formatting.None), note);

    static void Save()
    {
        if (stateFile != null) File.WriteAllText(stateFile, JsonConvert.SerializeObject(state, Formatting.Indented));
    }

    static string NewId() => Guid.NewGuid().ToString("N").Substring(0, 12);
    static string Now() => DateTime.UtcNow.ToString("o");

    // REST backend

    static void StartSession(HttpListenerContext context, JObject request)
    {
        var session = new JObject
        {
            ["id"] = NewId(), ["player_id"] = null, ["leaderboard_id"] = (string)request["leaderboard_id"] ?? "", ["installation_id"] = null,
            ["points"] = 0, ["start_time"] = Now(), ["end_time"] = null, ["metadata"] = request["metadata"], ["ended"] = false,
        };
        state.sessions.Add(session);
        Save();
        Json(context, 201, session, "session " + session["id"] + " started");
    }

    static void EndSession(HttpListenerContext context, string id, JObject update)
    {
        var session = state.sessions.FirstOrDefault(s => (string)s["id"] == id);
        if (session == null)
        {
            Json(context, 404, new JObject { ["detail"] = "Session not found" }, "no session " + id);
            return;
        }
        session["points"] = update["points"] ?? session["points"];
        if ((bool?)update["ended"] == true) { session["ended"] = true; session["end_time"] = Now(); }
        Save();
        Json(context, 200, session, "session " + id + " updated, " + session["points"] + " points");
    }

    static void TopList(HttpListenerContext context, string leaderboardId, int limit)
    {
        var top = state.sessions.Where(s => (bool)s["ended"] && (string)s["leaderboard_id"] == leaderboardId)
            .OrderByDescending(s => (int)s["points"]).Take(limit)
            .Select(s => new JObject
            {
                // A guest's session has an empty name.
                ["session_id"] = s["id"], ["player_id"] = s["player_id"], ["username"] = Player((string)s["player_id"])?["displayName"] ?? "",
                ["points"] = s["points"], ["end_time"] = s["end_time"],
            });
        var list = new JArray(top);
        Json(context, 200, list, list.Count + " scores");
    }

    // Weather

    static void Weather(HttpListenerContext context, string q)
    {
        string[] place = q.Split(',');
        var found = data["weather"].FirstOrDefault(w => string.Equals((string)w["name"], place[0].Trim(), StringComparison.OrdinalIgnoreCase)
            && (place.Length < 2 || string.Equals((string)w["sys"]["country"], place[1].Trim(), StringComparison.OrdinalIgnoreCase)));
        if (found == null)
        {
            Json(context, 404, new JObject { ["cod"] = "404", ["message"] = "city not found" }, "no weather for " + q);
            return;
        }
        var weather = (JObject)found.DeepClone();
        weather["dt"] = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        weather["cod"] = 200;
        Json(context, 200, weather, $"weather for {weather["name"]}: {weather["main"]["temp"]} C, {weather["weather"][0]["description"]}");
    }

    // GraphQL backend

    static void Claim(HttpListenerContext context, string scoreId, string playerId)
    {
        var score = state.scores.FirstOrDefault(s => (string)s["id"] == scoreId);
        if (score == null || Player(playerId) == null)
        {
            Answer(context, 404, "text/plain", "No such score or player", "claim failed");
            return;
        }
        score["claimedBy"] = playerId;
        Save();
        Answer(context, 200, "text/plain", "Score claimed", $"score {scoreId} claimed by {Player(playerId)["displayName"]}");
    }

    static JToken Player(string identifier) => identifier == null ? null : data["players"].FirstOrDefault(p => (string)p["identifier"] == identifier);

    /// <summary>What the service tells of a player: no e-mail, no password.</summary>
    static JObject User(JToken player) => player == null ? null : new JObject
    {
        ["displayName"] = player["displayName"], ["identifier"] = player["identifier"], ["picture"] = player["picture"],
    };

    static void GraphQl(HttpListenerContext context, string body)
    {
        string field = "?";
        try
        {
            var request = JObject.Parse(body);
            var (key, name, args) = RootField((string)request["query"] ?? "", request["variables"] as JObject ?? new JObject());
            field = name;
            string auth = context.Request.Headers["Authorization"] ?? "";
            var value = Resolve(name, args, auth.StartsWith("JWT ") ? auth.Substring(4) : null, context.Request.Headers["Host"]);
            Save();
            // The resolved value goes out whole, whatever subfields the query selected, where a
            // GraphQL server returns exactly the selected fields. For example, "me { displayName
            // }" still receives identifier and picture.
            Json(context, 200, new JObject { ["data"] = new JObject { [key] = value } }, name + " answered");
        }
        catch (Exception e) when (e is GraphQlError || e is JsonException)
        {
            Json(context, 200, new JObject { ["errors"] = new JArray(new JObject { ["message"] = e.Message }) }, field + ": " + e.Message);
        }
    }

    static JToken Arg(Dictionary<string, JToken> args, string name) => args.TryGetValue(name, out var v) ? v : null;

    static JObject Game(Dictionary<string, JToken> args)
    {
        var game = state.games.FirstOrDefault(g => (string)g["id"] == (string)Arg(args, "gameSessionId"));
        if (game == null) throw new GraphQlError("Game session not found");
        if ((bool)game["finished"]) throw new GraphQlError("Game session already finished");
        return game;
    }

    static JObject ScoreOut(JObject score) => new JObject
    {
        ["id"] = score["id"], ["score"] = score["score"], ["anonymousAvatar"] = score["anonymousAvatar"], ["createdOn"] = score["createdOn"],
        // A guest's score is shown under the name "Guest", as the game's score lists look for it.
        ["user"] = User(Player((string)score["playerId"])) ?? new JObject { ["displayName"] = "Guest" },
    };

    /// <summary>A prize win as the game reads it (PriteFen.RandomWin): its location is kept under a name of its own.</summary>
    static JObject WinOut(JObject win) => new JObject
    {
        ["competitionName"] = (string)win["competitionName"], ["prize"] = (string)win["prize"], ["createdOn"] = win["createdOn"],
    };

    static JToken Resolve(string field, Dictionary<string, JToken> args, string token, string host)
    {
        int location = (int?)Arg(args, "location") ?? 0;
        switch (field)
        {
            case "startNewGame":
                var game = new JObject
                {
                    ["id"] = NewId(), ["playerId"] = Arg(args, "playerId"), ["locationId"] = Arg(args, "locationId"), ["totemId"] = Arg(args, "totemId"),
                    ["license"] = Arg(args, "license") != null, ["finished"] = false, ["metadata"] = null,
                };
                state.games.Add(game);
                return new JObject { ["gameSessionId"] = game["id"] };
            case "constantUpdates":
            case "leaveGameEarly":
                game = Game(args);
                game["metadata"] = Arg(args, "metadata");
                game["finished"] = field == "leaveGameEarly";
                return new JObject { ["result"] = 1 };
            case "finishGame":
                game = Game(args);
                game["finished"] = true;
                var score = new JObject { ["id"] = NewId(), ["playerId"] = game["playerId"], ["locationId"] = game["locationId"], ["createdOn"] = Now(), ["claimedBy"] = null };
                foreach (var name in new[] { "score", "timePlayed", "stars", "distance", "events", "metadata", "exercise" }) score[name] = Arg(args, name);
                state.scores.Add(score);
                if (Player((string)game["playerId"]) != null) return new JObject { ["result"] = 1 };
                return new JObject { ["result"] = 1, ["callbackURL"] = $"http://{host}/claim/{score["id"]}", ["guestScoreID"] = score["id"] };
            case "scores":
                return new JArray(state.scores.Where(s => (int?)s["locationId"] == location).OrderByDescending(s => (string)s["createdOn"]).Select(ScoreOut));
            case "topScores":
                return new JArray(state.scores.Where(s => (int?)s["locationId"] == location).OrderByDescending(s => (int)s["score"]).Select(ScoreOut));
            case "claimedScore":
                var claimed = state.scores.FirstOrDefault(s => (string)s["id"] == (string)Arg(args, "scoreId") && s["claimedBy"].Type != JTokenType.Null);
                return claimed == null ? null : new JObject { ["id"] = claimed["id"], ["score"] = claimed["score"], ["user"] = User(Player((string)claimed["claimedBy"])) };
            case "validateLicense":
                throw new GraphQlError("License is invalid");
            case "tokenAuth":
                var player = data["players"].FirstOrDefault(p => (string)p["email"] == (string)Arg(args, "email") && (string)p["password"] == (string)Arg(args, "password"));
                if (player == null) throw new GraphQlError("Please enter valid credentials");
                token = NewId() + NewId();
                state.tokens[token] = (string)player["identifier"];
                return new JObject { ["token"] = token };
            case "me":
                if (token == null || !state.tokens.TryGetValue(token, out var identifier)) throw new GraphQlError("You do not have permission to perform this action");
                return User(Player(identifier));
            case "player":
                return User(Player((string)Arg(args, "playerId")));
            case "newRandomWinChance":
                var win = new JObject { ["competitionName"] = Arg(args, "competitionName"), ["prize"] = Arg(args, "prize"), ["locationId"] = location, ["createdOn"] = Now() };
                state.wins.Add(win);
                return new JObject { ["randomWinChance"] = WinOut(win) };
            case "randomWinChances":
                return new JArray(state.wins.Where(w => (int?)w["locationId"] == location).Select(WinOut));
            case "location":
                return data["locations"].FirstOrDefault(l => (int)l["id"] == ((int?)Arg(args, "locationId") ?? 0))?.DeepClone();
            default:
                throw new GraphQlError($"Cannot query field \"{field}\".");
        }
    }

    /// <summary>The operation's root field: its response key (alias or name), its name and its
    /// arguments, written as literals or as $variables.</summary>
    static (string key, string name, Dictionary<string, JToken> args) RootField(string query, JObject variables)
    {
        // Unlike a GraphQL server, this reads only the first field after the first opening brace,
        // with its alias and arguments. Any further root fields, fragments and directives are
        // ignored, and the field's own selection set is never parsed.
        int i = query.IndexOf('{') + 1;
        if (i == 0) throw new GraphQlError("Syntax Error: no selection set");
        string key = Name(query, ref i), name = key;
        if (Peek(query, ref i) == ':') { i++; name = Name(query, ref i); }
        var args = new Dictionary<string, JToken>();
        if (Peek(query, ref i) != '(') return (key, name, args);
        i++;
        while (Peek(query, ref i) != ')')
        {
            string arg = Name(query, ref i);
            if (Peek(query, ref i) != ':') throw new GraphQlError("Syntax Error: expected ':' after " + arg);
            i++;
            Peek(query, ref i);
            args[arg] = Value(query, ref i, variables);
        }
        return (key, name, args);
    }

    /// <summary>The next character past white space and commas (commas are white space in GraphQL), or '\0' at the end.</summary>
    static char Peek(string s, ref int i)
    {
        while (i < s.Length && (char.IsWhiteSpace(s[i]) || s[i] == ',')) i++;
        return i < s.Length ? s[i] : '\0';
    }

    static string Name(string s, ref int i)
    {
        Peek(s, ref i);
        int start = i;
        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '_')) i++;
        if (i == start) throw new GraphQlError("Syntax Error: expected a name at " + start);
        return s.Substring(start, i - start);
    }

    static JToken Value(string s, ref int i, JObject variables)
    {
        int start = i;
        if (s[i] == '$')
        {
            i++;
            // Variables are not checked against their declared types here. A name missing from
            // variables simply gives null, where a GraphQL server rejects a missing required
            // variable.
            return variables[Name(s, ref i)];
        }
        if (s[i] == '"')
        {
            for (i++; i < s.Length && s[i] != '"'; i++) if (s[i] == '\\') i++;
            i++;
            return JToken.Parse(s.Substring(start, i - start));
        }
        while (i < s.Length && (char.IsLetterOrDigit(s[i]) || "-+._".IndexOf(s[i]) >= 0)) i++;
        string literal = s.Substring(start, i - start);
        // List and object literals ([...] and {...}) cannot be read: their first character stops
        // the scan with nothing taken, so they end in this syntax error, though GraphQL allows
        // them as argument values.
        if (literal == "") throw new GraphQlError("Syntax Error: unexpected character at " + start);
        // Enum values and any other bare names become plain strings, so an enum argument reads the
        // same as a quoted string.
        return char.IsDigit(literal[0]) || literal[0] == '-' || literal is "true" or "false" or "null" ? JToken.Parse(literal) : new JValue(literal);
    }
}
