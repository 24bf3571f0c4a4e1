// Stands in for the application portal server: receiving applications and serving official documents.
//
//   POST /recept/application-form-entry/AppDataReceive                (SignatureAppli.sendAppliData)
//   POST /recept/application-prtsign-group-form-entry/AppDataReceive  (SignatureAppli.sendAppliDataPartSignGroup)
//        one chunk of the application zip per request: body application/octet-stream, headers
//        zipFullSize (whole zip), zipPosition (offset of this chunk), preSendFlag and signAndSaveFlag
//        ("1"/"0"); chunks of one JSESSIONID are joined in order. Each answer is 200 with the header
//        AppDataReceiveFlag ("continue" until the last chunk). On the last chunk the zip (folders
//        "<procId>/" holding kousei.xml, the forms it lists and its attachments) is checked against
//        data/: a failed check answers with the header ErrorInfo (the client's form error), a fault with
//        ErrorInfo "Unknown error.(server error)". A check-only send (preSendFlag 1) keeps nothing and
//        answers "checked"; a signed-data save (signAndSaveFlag 1) is stored and answers "saved"; any
//        other send is stored, gets an arrive id and its documents, and answers "arrived" with the header
//        ArriveId (the body is the id under which it was stored). Out-of-order chunks answer 409.
//   POST /recept/application-status/getAllDoc  form arriveId             -> zip of all its documents
//   POST /recept/application-status/getOneDoc  form arriveId, noticeSubId -> zip "<arriveId>/" + files
//   POST /recept/post-application-notice-contents/getAllDoc  form ministryMessageId, postGroupId, ministryId
//   POST /recept/post-application-notice-contents/getOneDoc  form ministryMessageId, postId
//        (ClientApi OfficialDocumentDownload_* / PostOfficialDocumentDownload_*)
// Documents are made when an application arrives: the arrival notice (store documents/<arriveId>/1/) and
// a notice message with the arrive id as ministryMessageId (store notices/<arriveId>/, postGroupId "1",
// ministryId the 提出先識別子 of the first procedure, postId 1).
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;

namespace PortalStandIn;

public static class Applications
{
    const string ServerError = "Unknown error.(server error)";
    static readonly SemaphoreSlim uploadLock = new(1, 1);
    static int sequence;

    public static void Map(WebApplication app, Portal portal)
    {
        var b = Portal.Base;
        app.MapPost(b + "/application-form-entry/AppDataReceive", (HttpRequest req) => Receive(req, portal, "application"));
        app.MapPost(b + "/application-prtsign-group-form-entry/AppDataReceive", (HttpRequest req) => Receive(req, portal, "partsign-group"));

        app.MapPost(b + "/application-status/getAllDoc", async (HttpRequest req) =>
        {
            var arriveId = (await req.ReadFormAsync())["arriveId"].ToString();
            return ZipFolders(portal, ["documents", arriveId], null);
        });
        app.MapPost(b + "/application-status/getOneDoc", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            return ZipFolders(portal, ["documents", form["arriveId"].ToString()], form["noticeSubId"].ToString());
        });
        app.MapPost(b + "/post-application-notice-contents/getAllDoc", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            var id = form["ministryMessageId"].ToString();
            if (!NoticeMatches(portal, id, form["postGroupId"].ToString(), form["ministryId"].ToString()))
            {
                return Portal.Text("no such notice", 404);
            }
            return ZipFolders(portal, ["notices", id], null);
        });
        app.MapPost(b + "/post-application-notice-contents/getOneDoc", async (HttpRequest req) =>
        {
            var form = await req.ReadFormAsync();
            return ZipFolders(portal, ["notices", form["ministryMessageId"].ToString()], form["postId"].ToString());
        });
    }

    static async Task<IResult> Receive(HttpRequest req, Portal portal, string kind)
    {
        var ctx = req.HttpContext;
        if (!long.TryParse(req.Headers["zipFullSize"], out var full) || !long.TryParse(req.Headers["zipPosition"], out var pos)
            || full <= 0 || pos < 0)
        {
            return Portal.Text("zipFullSize and zipPosition are required", 400);
        }
        var owner = portal.Sessions.Find(ctx)?.Id ?? "no-session";
        var part = portal.Store("uploads", $"{owner}-{kind}.part");
        Directory.CreateDirectory(Path.GetDirectoryName(part)!);

        await uploadLock.WaitAsync();
        try
        {
            if (pos == 0) File.Delete(part);
            var have = File.Exists(part) ? new FileInfo(part).Length : 0;
            if (pos != have) return Portal.Text($"expected zipPosition {have}", 409);
            using (var fs = new FileStream(part, FileMode.Append))
            {
                await req.Body.CopyToAsync(fs);
                have = fs.Length;
            }
            if (have > full)
            {
                File.Delete(part);
                return Portal.Text("more data than zipFullSize", 400);
            }
            if (have < full)
            {
                ctx.Response.Headers["AppDataReceiveFlag"] = "continue";
                return Portal.Text($"{have}/{full}");
            }

            var zip = await File.ReadAllBytesAsync(part);
            File.Delete(part);
            try
            {
                var (procs, problem) = Check(portal, zip);
                if (problem != null)
                {
                    ctx.Response.Headers["ErrorInfo"] = "form-check-failed";
                    return Portal.Text(problem);
                }
                if (req.Headers["preSendFlag"] == "1")
                {
                    ctx.Response.Headers["AppDataReceiveFlag"] = "checked";
                    return Portal.Text("checked");
                }
                var saveOnly = req.Headers["signAndSaveFlag"] == "1";
                var id = Keep(portal, zip, procs, kind, saveOnly);
                ctx.Response.Headers["AppDataReceiveFlag"] = saveOnly ? "saved" : "arrived";
                if (!saveOnly) ctx.Response.Headers["ArriveId"] = id;
                return Portal.Text(id);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("portal: AppDataReceive failed: " + e);
                ctx.Response.Headers["ErrorInfo"] = ServerError;
                return Portal.Text(ServerError);
            }
        }
        finally
        {
            uploadLock.Release();
        }
    }

    /// <summary>One procedure folder of a received zip, with its kousei.xml.</summary>
    sealed record Received(string ProcId, XElement Conf, Dictionary<string, byte[]> Files);

    /// <summary>The procedures in the zip, or the reason it is refused.</summary>
    static (List<Received> Procs, string? Problem) Check(Portal portal, byte[] zipBytes)
    {
        var procs = new List<Received>();
        ZipArchive zip;
        try { zip = new ZipArchive(new MemoryStream(zipBytes), ZipArchiveMode.Read); }
        catch (InvalidDataException) { return (procs, "the data is not a zip"); }
        using (zip)
        {
            foreach (var group in zip.Entries.Where(e => e.Name != "" && e.FullName.Count(c => c == '/') == 1)
                         .GroupBy(e => e.FullName[..e.FullName.IndexOf('/')]))
            {
                var files = group.ToDictionary(e => e.Name, e => { using var s = e.Open(); using var m = new MemoryStream(); s.CopyTo(m); return m.ToArray(); });
                var info = portal.Catalog.Read(group.Key);
                if (info == null) return (procs, $"{group.Key}: this portal does not serve the procedure");
                if (!files.TryGetValue("kousei.xml", out var confBytes)) return (procs, $"{group.Key}: kousei.xml is missing");
                XElement conf;
                try { conf = XDocument.Load(new MemoryStream(confBytes)).Root!; }
                catch (XmlException e) { return (procs, $"{group.Key}/kousei.xml: {e.Message}"); }
                var procIdInConf = conf.Descendants("手続ID").Select(e => e.Value).FirstOrDefault();
                if (procIdInConf != group.Key) return (procs, $"{group.Key}/kousei.xml: 手続ID is {procIdInConf}");

                foreach (var name in conf.Descendants("申請書ファイル名称").Select(e => e.Value))
                {
                    if (!files.TryGetValue(name, out var formBytes)) return (procs, $"{group.Key}: form {name} is missing");
                    var formId = XDocument.Load(new MemoryStream(formBytes)).Root?.Element("様式ID")?.Value ?? "";
                    var problem = Validate(Path.Combine(portal.Catalog.Folder(group.Key), formId + "schema.xsd"), formBytes);
                    if (problem != null) return (procs, $"{group.Key}/{name}: {problem}");
                }
                foreach (var att in conf.Descendants("添付書類属性情報").Where(a => (string?)a.Element("添付種別") == "添付"))
                {
                    var name = (string?)att.Element("添付書類ファイル名称");
                    if (!string.IsNullOrEmpty(name) && !files.ContainsKey(name)) return (procs, $"{group.Key}: attachment {name} is missing");
                }
                procs.Add(new Received(group.Key, conf, files));
            }
        }
        return procs.Count == 0 ? (procs, "no procedure folder in the zip") : (procs, null);
    }

    /// <summary>Schema errors of a form, or null (also when the procedure has no schema for it).</summary>
    static string? Validate(string xsdPath, byte[] form)
    {
        if (!File.Exists(xsdPath)) return null;
        var errors = new List<string>();
        var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, DtdProcessing = DtdProcessing.Prohibit };
        using (var xsd = XmlReader.Create(xsdPath)) settings.Schemas.Add(null, xsd);
        settings.ValidationEventHandler += (_, e) => errors.Add(e.Message);
        try
        {
            using var reader = XmlReader.Create(new MemoryStream(form), settings);
            while (reader.Read()) { }
        }
        catch (XmlException e) { errors.Add(e.Message); }
        return errors.Count == 0 ? null : string.Join("; ", errors);
    }

    /// <summary>Stores the application; an arrived one gets its arrival notice and notice message.</summary>
    static string Keep(Portal portal, byte[] zip, List<Received> procs, string kind, bool saveOnly)
    {
        string id;
        do
        {
            id = DateTime.Now.ToString("yyyyMMddHHmmss") + (Interlocked.Increment(ref sequence) % 10000).ToString("D4");
        } while (Directory.Exists(portal.Store("applications", id)));
        var dir = portal.Store("applications", id);
        Directory.CreateDirectory(dir);
        File.WriteAllBytes(Path.Combine(dir, "application.zip"), zip);
        var received = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss");
        File.WriteAllText(Path.Combine(dir, "meta.json"), JsonSerializer.Serialize(new
        {
            id, kind, status = saveOnly ? "saved" : "arrived", received, procIds = procs.Select(p => p.ProcId),
        }));
        if (saveOnly) return id;

        var notice = new XElement("到達通知",
            new XElement("到達番号", id),
            new XElement("到達日時", received),
            procs.Select(p => new XElement("申請",
                new XElement("手続ID", p.ProcId),
                new XElement("提出先識別子", p.Conf.Descendants("提出先識別子").FirstOrDefault()?.Value ?? ""),
                new XElement("署名数", p.Conf.Descendants().Count(e => e.Name.LocalName == "Signature")),
                p.Files.OrderBy(f => f.Key, StringComparer.Ordinal).Select(f => new XElement("受信ファイル",
                    new XAttribute("名称", f.Key), new XAttribute("サイズ", f.Value.Length),
                    new XAttribute("sha256", Convert.ToHexStringLower(SHA256.HashData(f.Value))))))));
        WriteXml(portal.Store("documents", id, "1", "arrival-notice.xml"), notice);

        var ministryId = procs[0].Conf.Descendants("提出先識別子").FirstOrDefault()?.Value ?? "";
        File.WriteAllText(WithFolder(portal.Store("notices", id, "meta.json")),
            JsonSerializer.Serialize(new { postGroupId = "1", ministryId }));
        WriteXml(portal.Store("notices", id, "1", "notice.xml"), new XElement("通知",
            new XElement("件名", "申請を受け付けました"),
            new XElement("到達番号", id),
            new XElement("本文", $"到達番号 {id} の申請（手続 {string.Join("、", procs.Select(p => p.ProcId))}）を {received} に受け付けました。")));
        return id;
    }

    static string WithFolder(string path)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        return path;
    }

    static void WriteXml(string path, XElement root)
    {
        using var w = XmlWriter.Create(WithFolder(path), new XmlWriterSettings { Encoding = new UTF8Encoding(false), Indent = true });
        new XDocument(new XComment(" issued by the portal stand-in (stubs/portal) "), root).Save(w);
    }

    static bool NoticeMatches(Portal portal, string id, string postGroupId, string ministryId)
    {
        if (!Portal.IsFileName(id)) return false;
        var meta = portal.Store("notices", id, "meta.json");
        if (!File.Exists(meta)) return false;
        using var doc = JsonDocument.Parse(File.ReadAllText(meta));
        return (postGroupId == "" || postGroupId == doc.RootElement.GetProperty("postGroupId").GetString())
               && (ministryId == "" || ministryId == doc.RootElement.GetProperty("ministryId").GetString());
    }

    /// <summary>
    /// The stored documents under store/&lt;kind&gt;/&lt;id&gt;/&lt;sub&gt;/ as a zip: all of them in folders
    /// "&lt;sub&gt;/", or, for one sub id, the folder "&lt;id&gt;/" then its files (the client unzips that form).
    /// </summary>
    static IResult ZipFolders(Portal portal, string[] idPath, string? sub)
    {
        var id = idPath[^1];
        if (!Portal.IsFileName(id) || (sub != null && !Portal.IsFileName(sub))) return Portal.Text("bad id", 400);
        var root = portal.Store(idPath);
        var subs = sub != null ? [Path.Combine(root, sub)] : Directory.Exists(root) ? Directory.GetDirectories(root).Order(StringComparer.Ordinal).ToArray() : [];
        if (subs.Length == 0 || !subs.All(Directory.Exists)) return Portal.Text("no such document", 404);
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            foreach (var dir in subs)
            {
                var folder = (sub != null ? id : Path.GetFileName(dir)) + "/";
                zip.CreateEntry(folder);
                foreach (var file in Directory.GetFiles(dir).Order(StringComparer.Ordinal))
                {
                    zip.CreateEntryFromFile(file, folder + Path.GetFileName(file));
                }
            }
        }
        return Results.File(ms.ToArray(), "application/octet-stream", id + ".zip");
    }
}
