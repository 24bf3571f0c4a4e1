// Stands in for the application portal server: the procedures it serves and their form packages.
//
//   POST /recept/application-form-entry/AppFormDocDist   (empty form body; DownloadAppliFormClass)
//        -> application/octet-stream: a zip built now from data/<procedure>/, holding the folder entry
//           "<procedure>/" and then "<procedure>/<file>" for each file (not its subfolders: page/ holds the
//           page's own definitions, which are no part of the package). The procedure is the session's
//           (chosen on /recept/startup/ or /recept/client-startup4/ with proc_id); without one, the only
//           procedure in data/ if there is just one; else 404.
//   POST /recept/application-form-import/load                  (FileManageAppli.checkUsefulData)
//   POST /recept/application-form-import/load-partsign-group   (FileManageAppli.checkUsefulDataPartSignGroup)
//        form: procType, procIdConfListStr ("procId:::confFile;;;..."), confFileVerListStr
//        ("formId:::version;;;..."), formFileVerListStr ("procId:::formId:::version;;;..."), readModeFlag,
//        arriveId, noticeSubId, groupId, ministRefTypeExeFlagStr, attachedProcListStr [, groupProcIdListStr]
//        -> text: 0 usable, -2 a procedure or form this portal does not serve (now), -4 an older version
using System.IO.Compression;
using System.Xml.Linq;

namespace PortalStandIn;

/// <summary>A procedure's kousei.xml, as the portal reads it to check saved data against what it serves.</summary>
public sealed record ProcedureInfo(string ProcId, string ConfFormId, int ConfFormVersion,
    IReadOnlyList<(string FormId, int Version, string FileName)> Forms, string PresentationOrgId);

/// <summary>The procedures in the data folder: one folder per procedure id, holding its kousei.xml.</summary>
public sealed class Catalog(string dataDir)
{
    public IEnumerable<string> Ids() =>
        Directory.Exists(dataDir)
            ? Directory.GetDirectories(dataDir).Where(d => File.Exists(Path.Combine(d, "kousei.xml")))
                .Select(Path.GetFileName).OfType<string>().Order(StringComparer.Ordinal)
            : [];

    public bool Exists(string? procId) => Portal.IsFileName(procId) && File.Exists(Path.Combine(dataDir, procId!, "kousei.xml"));

    public string Folder(string procId) => Path.Combine(dataDir, procId);

    public ProcedureInfo? Read(string procId)
    {
        if (!Exists(procId)) return null;
        var root = XDocument.Load(Path.Combine(dataDir, procId, "kousei.xml")).Root!;
        var conf = root.Element("構成情報")!;
        var forms = conf.Elements("申請書属性情報").Select(e => (
            (string?)e.Element("申請書様式ID") ?? "",
            int.TryParse((string?)e.Element("申請書様式バージョン"), out var v) ? v : 0,
            (string?)e.Element("申請書ファイル名称") ?? "")).ToList();
        return new ProcedureInfo(procId, (string?)root.Element("様式ID") ?? "",
            int.TryParse((string?)root.Element("様式バージョン"), out var cv) ? cv : 0, forms,
            (string?)conf.Element("提出先情報")?.Element("提出先識別子") ?? "");
    }

    /// <summary>The procedure's form package, zipped from its folder as it is now.</summary>
    public byte[] Package(string procId)
    {
        using var ms = new MemoryStream();
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create, leaveOpen: true))
        {
            // The client makes the folder when it meets the folder entry, so that entry comes first.
            zip.CreateEntry(procId + "/");
            foreach (var file in Directory.GetFiles(Folder(procId)).Order(StringComparer.Ordinal))
            {
                zip.CreateEntryFromFile(file, procId + "/" + Path.GetFileName(file));
            }
        }
        return ms.ToArray();
    }
}

public static class FormPackages
{
    public static void Map(WebApplication app, Portal portal)
    {
        var b = Portal.Base;

        app.MapPost(b + "/application-form-entry/AppFormDocDist", (HttpContext ctx) =>
        {
            var procId = portal.Sessions.Find(ctx)?.ProcId;
            if (string.IsNullOrEmpty(procId))
            {
                var ids = portal.Catalog.Ids().ToList();
                procId = ids.Count == 1 ? ids[0] : null;
            }
            if (procId == null || !portal.Catalog.Exists(procId))
            {
                return Portal.Text("no procedure chosen (open /recept/startup/?proc_id=...)", 404);
            }
            return Results.File(portal.Catalog.Package(procId), "application/octet-stream", procId + ".zip");
        });

        app.MapPost(b + "/application-form-import/load", (HttpRequest req) => CheckImport(req, portal));
        app.MapPost(b + "/application-form-import/load-partsign-group", (HttpRequest req) => CheckImport(req, portal));
    }

    static async Task<IResult> CheckImport(HttpRequest req, Portal portal)
    {
        var form = await req.ReadFormAsync();
        static IEnumerable<string[]> Items(string? list) =>
            (list ?? "").Split(";;;", StringSplitOptions.RemoveEmptyEntries).Select(x => x.Split(":::"));

        var procs = new Dictionary<string, ProcedureInfo>();
        foreach (var item in Items(form["procIdConfListStr"]).Concat(Items(form["groupProcIdListStr"])))
        {
            var info = portal.Catalog.Read(item[0]);
            if (info == null) return Portal.Text("-2");
            procs[info.ProcId] = info;
        }
        foreach (var item in Items(form["confFileVerListStr"]))
        {
            var current = procs.Values.FirstOrDefault(p => p.ConfFormId == item[0]);
            var result = Compare(current?.ConfFormVersion, item.ElementAtOrDefault(1));
            if (result != 0) return Portal.Text(result.ToString());
        }
        foreach (var item in Items(form["formFileVerListStr"]))
        {
            if (item.Length < 3 || !procs.TryGetValue(item[0], out var info)) return Portal.Text("-2");
            var current = info.Forms.Where(f => f.FormId == item[1]).Select(f => (int?)f.Version).FirstOrDefault();
            var result = Compare(current, item[2]);
            if (result != 0) return Portal.Text(result.ToString());
        }
        return Portal.Text("0");
    }

    /// <summary>0 when the saved version is the one served, -4 when it is older, -2 when unknown or newer.</summary>
    static int Compare(int? current, string? saved) =>
        current == null || !int.TryParse(saved, out var v) ? -2 : v == current ? 0 : v < current ? -4 : -2;
}
