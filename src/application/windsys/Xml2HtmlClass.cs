/*
 * Previews an application form as HTML in the procedure folder found from identifier and procId.
 * xml2Html loads the form, loads the stylesheet that OperateDocument.getStyleSheet reads from it,
 * and writes the result beside the form. xml2HtmlConvert writes the HTML it is given to
 * preview.html. Both pass the path to open, which launches the browser only on macOS and returns
 * the path in the result's list. Caught I/O, XML, XSLT and access errors give -1 with code 3009 or
 * 2011.
 */
using System.Collections;
using System.Xml;
using System.Xml.Xsl;
using zentaLio.application.common;
using zentaLio.shim;

namespace zentaLio.application.windsys;

/// <summary>
/// 申請書のプレビュー（HTMLにして既定のブラウザで開く）
/// </summary>
public class Xml2HtmlClass
{
    /// <summary>
    /// 作業フォルダの申請書をそのスタイルシート（手続フォルダの STYLESHEET）でHTMLにし、開く（others[0]：HTMLファイルのパス）。
    /// </summary>
    public ReturnValues xml2Html(string identifier, string procId, string formFileName)
    {
        try
        {
            string procFolderPath = AppliCommonUtility.getProcFolderPath(identifier, procId);
            XmlDocument form = new XmlDocument();
            form.Load(Path.Combine(procFolderPath, formFileName));
            XslCompiledTransform transform = new XslCompiledTransform();
            transform.Load(Path.Combine(procFolderPath, OperateDocument.getStyleSheet(form)));
            // For example, form.xml in the procedure folder gives form.html in the same folder,
            // replacing any earlier file.
            string htmlPath = Path.Combine(procFolderPath, Path.GetFileNameWithoutExtension(formFileName) + ".html");
            // The writer takes the stylesheet's OutputSettings, so it keeps the output method and
            // encoding the XSLT declares.
            using (var writer = XmlWriter.Create(htmlPath, transform.OutputSettings))
            {
                transform.Transform(form, writer);
            }
            return open(htmlPath);
        }
        catch (Exception e) when (e is IOException || e is XmlException || e is XsltException || e is UnauthorizedAccessException)
        {
            return new ReturnValues(-1, 3009, "FATAL", e.Message, e, null);
        }
    }

    /// <summary>
    /// 画面から受け取った申請内容のHTMLを手続フォルダに保存し、開く（others[0]：HTMLファイルのパス）。
    /// </summary>
    public ReturnValues xml2HtmlConvert(string identifier, string procId, string sendHtml)
    {
        try
        {
            string htmlPath = Path.Combine(AppliCommonUtility.getProcFolderPath(identifier, procId), "preview.html");
            File.WriteAllText(htmlPath, sendHtml);
            return open(htmlPath);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            return new ReturnValues(-1, 2011, "FATAL", e.Message, e, null);
        }
    }

    private static ReturnValues open(string htmlPath)
    {
        if (ShimMethods.IsMacOS())
        {
            ShimMethods.OSX_OpenBrowser(new Uri(Path.GetFullPath(htmlPath)));
        }
        return new ReturnValues(0, 0, string.Empty, string.Empty, null, new ArrayList { htmlPath });
    }
}
