// Replaces the REDCap API for local runs: an HTTP server that imports and exports the records of
// one project per API token, kept in memory until it stops.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Web;

public class RedcapServer
{
    /// <summary>
    /// Each token's project: its records by record ID, each a flat map of field to value.
    /// </summary>
    public readonly Dictionary<string, Dictionary<string, Dictionary<string, string>>> projects =
        new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();

    private readonly HttpListener listener = new HttpListener();

    public RedcapServer(string prefix)
    {
        listener.Prefixes.Add(prefix);
    }

    public static void Main(string[] args)
    {
        RedcapServer server = new RedcapServer(args.Length > 0 ? args[0] : "http://localhost:5080/");
        server.Start();
        Console.WriteLine("REDCap replacement listening on " + server.listener.Prefixes.First() + "api/");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        listener.Start();
        new Thread(Serve) { IsBackground = true }.Start();
    }

    public void Stop()
    {
        listener.Close();
    }

    private void Serve()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = listener.GetContext();
            }
            catch (Exception)
            {
                // Waiting for a request fails once Stop has closed the listener.
                return;
            }

            int status = 200;
            string answer;
            try
            {
                answer = Answer(context.Request);
            }
            catch (RequestException e)
            {
                status = e.status;
                answer = JsonSerializer.Serialize(new Dictionary<string, string> { ["error"] = e.Message });
                Console.WriteLine("refused (" + status + "): " + e.Message);
            }

            byte[] body = Encoding.UTF8.GetBytes(answer);
            context.Response.StatusCode = status;
            context.Response.ContentType = "application/json";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }

    private string Answer(HttpListenerRequest request)
    {
        if (request.HttpMethod != "POST" || request.Url.AbsolutePath != "/api/")
        {
            throw new RequestException(400, "only POST to /api/ is served");
        }
        var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
        string token = form["token"];
        if (string.IsNullOrEmpty(token))
        {
            throw new RequestException(403, "You do not have permissions to use the API");
        }
        // A missing format is taken as JSON here, whereas the REDCap API defaults to XML.
        if (form["content"] != "record" || (form["format"] ?? "json") != "json")
        {
            throw new RequestException(400, "only content=record in format json is served");
        }

        // Any non-empty token is accepted and gets an empty project on first use; REDCap refuses a
        // token it does not know with a 403.
        if (!projects.TryGetValue(token, out var records))
        {
            records = projects[token] = new Dictionary<string, Dictionary<string, string>>();
        }
        if (form["data"] == null)
        {
            return Export(records, form["fields"]);
        }

        List<string> ids = Import(records, form["data"], form["forceAutoNumber"] == "true");
        return form["returnContent"] == "ids"
            ? JsonSerializer.Serialize(ids)
            : JsonSerializer.Serialize(new Dictionary<string, int> { ["count"] = ids.Count });
    }

    private static string Export(Dictionary<string, Dictionary<string, string>> records, string fields)
    {
        string[] wanted = fields?.Split(',').Select(field => field.Trim()).ToArray();
        // Each record holds only the fields imported into it, whereas a REDCap export gives every
        // field of the project, blank ones as empty strings.
        var rows = records.Values
            .Select(record => record.Where(field => wanted == null || wanted.Contains(field.Key))
                .ToDictionary(field => field.Key, field => field.Value))
            .ToList();
        Console.WriteLine("exported " + rows.Count + " records" + (wanted == null ? "" : " (fields: " + fields + ")"));
        return JsonSerializer.Serialize(rows);
    }

    /// <summary>
    /// Saves each record under the next record ID when forceAutoNumber is set, else under its own
    /// record_id, merged into the record there; a blank value overwrites nothing.
    /// </summary>
    private static List<string> Import(Dictionary<string, Dictionary<string, string>> records, string data, bool forceAutoNumber)
    {
        JsonElement rows;
        try
        {
            rows = JsonDocument.Parse(data).RootElement;
        }
        catch (JsonException e)
        {
            throw new RequestException(400, "data is not JSON: " + e.Message);
        }
        if (rows.ValueKind != JsonValueKind.Array || rows.EnumerateArray().Any(row => row.ValueKind != JsonValueKind.Object))
        {
            throw new RequestException(400, "data must be a JSON array of records");
        }

        List<string> ids = new List<string>();
        foreach (JsonElement row in rows.EnumerateArray())
        {
            var values = row.EnumerateObject().ToDictionary(field => field.Name, field => field.Value.ValueKind switch
            {
                JsonValueKind.String => field.Value.GetString(),
                JsonValueKind.Null => "",
                _ => field.Value.GetRawText()
            });
            string id = forceAutoNumber
                ? (records.Keys.Select(key => int.TryParse(key, out int number) ? number : 0).DefaultIfEmpty(0).Max() + 1).ToString()
                : values.GetValueOrDefault("record_id", "");
            if (id == "")
            {
                throw new RequestException(400, "a record has no record_id");
            }

            if (!records.TryGetValue(id, out var record))
            {
                record = records[id] = new Dictionary<string, string> { ["record_id"] = id };
            }
            // Any field name is stored; REDCap rejects an import that names a field its project
            // does not have.
            var answered = values.Where(field => field.Key != "record_id" && field.Value != "").ToList();
            foreach (var field in answered)
            {
                record[field.Key] = field.Value;
            }
            ids.Add(id);
            Console.WriteLine("imported record " + id + ": " + string.Join(", ", answered.Select(field => field.Key)));
        }
        return ids;
    }

    private class RequestException : Exception
    {
        public readonly int status;

        public RequestException(int status, string message) : base(message)
        {
            this.status = status;
        }
    }
}
