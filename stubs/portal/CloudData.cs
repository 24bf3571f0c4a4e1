// Stands in for the application portal server: the user's saved data kept on the portal ("cloud").
// File names travel in the header zipName as an RFC 2047 encoded-word (=?utf-8?B?...?=); bodies are the
// raw bytes. Everything is kept under store/cloud/.
//
//   POST /recept/cloud-data/save-savedata      zipName, [zipPassword], body  (SignatureAppli.saveCloudData)
//   POST /recept/cloud-data/list-savedata      -> JSON [{"name":..,"mtime":unix seconds}], newest first
//                                                 (FileManageAppli.getCloudDataList)
//   POST /recept/cloud-data/load-savedata      zipName -> the bytes, 404 if none (getCloudDownlordData)
//   POST /recept/cloud-data/save-tempdata      zipName, body                  (SignatureAppli.saveTempData)
//   POST /recept/cloud-data/load-tempdata      zipName -> the bytes, 404 if none (loadCloudTempData)
//   POST /recept/cloud-data/delete-tempdata    zipName -> 200, "deleted" or "absent" (deleteCloudTempData)
//   POST /recept/cloud-data/save-tempdatamanage   body: the encrypted management file (saveTempDataManage)
//   POST /recept/cloud-data/load-tempdatamanage   -> its bytes, 404 if none saved (loadTempDataManage)
using System.Text.Encodings.Web;
using System.Text.Json;

namespace PortalStandIn;

public static class CloudData
{
    static readonly object gate = new();

    public static void Map(WebApplication app, Portal portal)
    {
        var b = Portal.Base + "/cloud-data";
        string Folder(string kind) => Directory.CreateDirectory(portal.Store("cloud", kind)).FullName;

        app.MapPost(b + "/save-savedata", async (HttpRequest req) =>
        {
            var name = Portal.HeaderFileName(req, "zipName");
            if (name == null) return Portal.Text("zipName is required", 400);
            await Save(req, Path.Combine(Folder("savedata"), name));
            // The password the client gave for the zip is kept beside it, as sent.
            var info = Path.Combine(Folder("savedata-info"), name + ".json");
            File.WriteAllText(info, JsonSerializer.Serialize(new { name, zipPassword = req.Headers["zipPassword"].ToString() }));
            return Portal.Text("saved");
        });

        app.MapPost(b + "/list-savedata", () =>
        {
            List<object> list;
            lock (gate)
            {
                list = [.. new DirectoryInfo(Folder("savedata")).GetFiles()
                    .OrderByDescending(f => f.LastWriteTimeUtc)
                    .Select(f => new { name = f.Name, mtime = new DateTimeOffset(f.LastWriteTimeUtc).ToUnixTimeSeconds() })];
            }
            // Non-ASCII names are written as they are: the client runs Regex.Unescape over the text first.
            var json = JsonSerializer.Serialize(list, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
            return Results.Text(json, "application/json; charset=utf-8");
        });

        app.MapPost(b + "/load-savedata", (HttpRequest req) => Load(Folder("savedata"), Portal.HeaderFileName(req, "zipName")));

        app.MapPost(b + "/save-tempdata", async (HttpRequest req) =>
        {
            var name = Portal.HeaderFileName(req, "zipName");
            if (name == null) return Portal.Text("zipName is required", 400);
            await Save(req, Path.Combine(Folder("tempdata"), name));
            return Portal.Text("saved");
        });

        app.MapPost(b + "/load-tempdata", (HttpRequest req) => Load(Folder("tempdata"), Portal.HeaderFileName(req, "zipName")));

        app.MapPost(b + "/delete-tempdata", (HttpRequest req) =>
        {
            var name = Portal.HeaderFileName(req, "zipName");
            if (name == null) return Portal.Text("zipName is required", 400);
            var path = Path.Combine(Folder("tempdata"), name);
            lock (gate)
            {
                if (!File.Exists(path)) return Portal.Text("absent");
                File.Delete(path);
            }
            return Portal.Text("deleted");
        });

        app.MapPost(b + "/save-tempdatamanage", async (HttpRequest req) =>
        {
            await Save(req, Path.Combine(Folder("tempdatamanage"), "management.enc"));
            return Portal.Text("saved");
        });

        app.MapPost(b + "/load-tempdatamanage", () => Load(Folder("tempdatamanage"), "management.enc"));
    }

    static async Task Save(HttpRequest req, string path)
    {
        using var ms = new MemoryStream();
        await req.Body.CopyToAsync(ms);
        lock (gate)
        {
            File.WriteAllBytes(path + ".tmp", ms.ToArray());
            File.Move(path + ".tmp", path, overwrite: true);
        }
    }

    static IResult Load(string folder, string? name)
    {
        if (name == null) return Portal.Text("zipName is required", 400);
        var path = Path.Combine(folder, name);
        lock (gate)
        {
            return File.Exists(path)
                ? Results.File(File.ReadAllBytes(path), "application/octet-stream", name)
                : Portal.Text("not saved", 404);
        }
    }
}
