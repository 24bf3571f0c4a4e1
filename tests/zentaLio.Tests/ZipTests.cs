using zentaLio.application.common;
using zentaLio.application.windsys;
using Xunit;

namespace zentaLio.Tests;

public class ZipTests : IDisposable
{
    /// <summary>
    /// This is the parent of the shared work folder. Dispose removes it only if this test created
    /// it.
    /// </summary>
    static readonly string appFolder = Path.GetDirectoryName(AppliCommonUtility.CLIENT_WORK_FOLDER);
    readonly bool appFolderExisted = Directory.Exists(appFolder);
    readonly string tmp = Directory.CreateTempSubdirectory("zip").FullName;
    /// <summary>
    /// A unique name, because unzip extracts into the shared work folder under this name.
    /// </summary>
    readonly string name = "data" + Guid.NewGuid().ToString("N");
    readonly byte[] bin = Guid.NewGuid().ToByteArray();

    public void Dispose()
    {
        Directory.Delete(tmp, true);
        var extracted = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, name);
        if (Directory.Exists(extracted)) Directory.Delete(extracted, true);
        if (!appFolderExisted && Directory.Exists(appFolder)) Directory.Delete(appFolder, true);
    }

    string Zip(string password)
    {
        // src is tmp/name, with an empty-for-now "sub" folder created under it.
        var src = Directory.CreateDirectory(Path.Combine(tmp, name, "sub")).Parent.FullName;
        File.WriteAllText(Path.Combine(src, "申請.xml"), "<a>申請</a>");
        File.WriteAllBytes(Path.Combine(src, "sub", "b.bin"), bin);
        var out_ = Directory.CreateDirectory(Path.Combine(tmp, "out")).FullName;
        // The zip goes to a sibling "out" folder, and the archive must not be written inside the
        // source.
        Assert.Equal(0, new FileZipClass().fileZip(src, out_, "d.zip", password).procStatus);
        Assert.False(File.Exists(Path.Combine(src, "d.zip")));
        return Path.Combine(out_, "d.zip");
    }

    [Theory]
    [InlineData(null)]
    [InlineData("pass")]
    public void ZipThenUnzipRestoresFolder(string password)
    {
        var r = new FileUnzipClass().fileUnzip(Zip(password), password);
        Assert.Equal(0, r.procStatus);
        // others[0] carries the name of the archive's top folder.
        Assert.Equal(name, r.others[0]);
        var dest = Path.Combine(AppliCommonUtility.CLIENT_WORK_FOLDER, name);
        Assert.Equal("<a>申請</a>", File.ReadAllText(Path.Combine(dest, "申請.xml")));
        Assert.Equal(bin, File.ReadAllBytes(Path.Combine(dest, "sub", "b.bin")));
    }

    [Theory]
    [InlineData("wrong")]
    [InlineData(null)]
    public void UnzipWithWrongPasswordFails(string password)
    {
        var r = new FileUnzipClass().fileUnzip(Zip("pass"), password);
        // A wrong password and a missing password both fail with -1 and error 2011/"005".
        Assert.Equal(-1, r.procStatus);
        var e = (FormApplicationException)r.cause;
        Assert.Equal((2011, "005"), (e.getErrorCode(), e.getErrorNo()));
    }
}
