// Stand-in for GarraBex's records service (the REST service behind AppData.ApiUrl), which cannot
// be had here. It keeps accounts, contacts, manufacturers, assets, projects and appraisal lines
// with their photos in memory, seeded from seed.json, and serves only the routes the app calls.
using System.Text.Json.Nodes;

namespace RecordsService;

public static class RecordsServiceApp
{
    /// <summary>Builds the service; "--urls http://127.0.0.1:0" lets it take a free port.</summary>
    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Logging.ClearProviders();
        var app = builder.Build();
        var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")))!.AsObject();
        Table Load(string name, string key) => new(seed[name]!.AsArray().Select(n => n!.AsObject()).ToList(), key);
        var accounts = Load("accounts", "accountId");
        var contacts = Load("contacts", "contactId");
        var manufacturers = Load("manufacturers", "manufacturerId");
        var assets = Load("assets", "assetId");
        var projects = Load("projects", "projectId");
        var lines = Load("lines", "appraisalLineId");
        var gate = new object();

        // A project is stored without what GET api/project/{id} joins to it.
        JsonObject Bare(JsonObject project)
        {
            foreach (var joined in new[] { "account", "contact", "appraisalLines" })
                project.Remove(joined);
            return project;
        }

        app.MapGet("/api/account", () => { lock (gate) return accounts.All(); });
        app.MapGet("/api/contact", () => { lock (gate) return contacts.All(); });
        app.MapGet("/api/manufacturer", () => { lock (gate) return manufacturers.All(); });
        app.MapGet("/api/asset/primaryonly", () => { lock (gate) return new JsonArray(assets.All().Where(a => (bool?)a!["isPrimary"] == true).Select(a => a!.DeepClone()).ToArray()); });
        app.MapGet("/api/project", () => { lock (gate) return projects.All(); });
        app.MapGet("/api/project/{id:int}", (int id) =>
        {
            lock (gate)
            {
                if (projects.Find(id) is not JsonObject found)
                    return Results.NotFound();
                var project = found.DeepClone().AsObject();
                project["account"] = accounts.Find((int?)project["accountId"] ?? 0)?.DeepClone();
                project["contact"] = contacts.Find((int?)project["primaryContactId"] ?? 0)?.DeepClone();
                project["appraisalLines"] = new JsonArray(lines.All().Where(l => (int?)l!["projectId"] == id).Select(l => l!.DeepClone()).ToArray());
                return Results.Ok(project);
            }
        });
        app.MapPost("/api/project", (JsonObject project) => { lock (gate) return Results.Ok(projects.Add(Bare(project))); });
        app.MapPut("/api/project", (JsonObject project) => { lock (gate) return projects.Replace(Bare(project)) ? Results.Ok(project) : Results.NotFound($"No project {project["projectId"]}."); });
        app.MapPost("/api/appraisal", (JsonObject line) => { lock (gate) return Results.Ok(lines.Add(line)); });
        app.MapPut("/api/appraisal", (JsonObject line) => { lock (gate) return lines.Replace(line) ? Results.Ok(line) : Results.NotFound($"No appraisal line {line["appraisalLineId"]}."); });
        // The photos sent for a line are added to the ones it has.
        app.MapPost("/api/appraisal/updateimages", (JsonObject sent) =>
        {
            lock (gate)
            {
                if (lines.Find((int?)sent["appraisalLineId"] ?? 0) is not JsonObject line)
                    return Results.NotFound($"No appraisal line {sent["appraisalLineId"]}.");
                var photos = line["appraisalAttachments"] as JsonArray ?? new JsonArray();
                line["appraisalAttachments"] = photos;
                foreach (var photo in sent["appraisalAttachments"]?.AsArray().ToList() ?? new())
                {
                    var stored = photo!.DeepClone().AsObject();
                    stored["appraisalAttachmentId"] = photos.Select(p => (int?)p!["appraisalAttachmentId"] ?? 0).DefaultIfEmpty(0).Max() + 1;
                    stored["appraisalLineId"] = line["appraisalLineId"]!.DeepClone();
                    photos.Add(stored);
                }
                return Results.Ok(line);
            }
        });
        return app;
    }

    /// <summary>Records of one kind, each under its id.</summary>
    private sealed class Table(List<JsonObject> rows, string key)
    {
        public JsonArray All() => new(rows.Select(r => r.DeepClone()).ToArray());

        public JsonObject? Find(int id) => rows.FirstOrDefault(r => (int?)r[key] == id);

        /// <summary>Stores the record under the next id and returns it.</summary>
        public JsonObject Add(JsonObject row)
        {
            row[key] = rows.Select(r => (int?)r[key] ?? 0).DefaultIfEmpty(0).Max() + 1;
            rows.Add(row);
            return row;
        }

        public bool Replace(JsonObject row)
        {
            var index = rows.FindIndex(r => (int?)r[key] == (int?)row[key]);
            if (index < 0)
                return false;
            rows[index] = row;
            return true;
        }
    }
}
