/*
 * Checks the bridge from the page to ClientApi on the running program. The first test uses
 * reflection to match each name in WebBrowserCommon's two function lists to exactly one public
 * instance method of ClientApi. The second posts a page message through the main web view and
 * records each script the program evaluates through the static WKWebView.ScriptHandler. It then
 * decodes the reply call that comes back.
 */
using System.Collections.Concurrent;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;
using WebKit;
using Xunit;

namespace zentaLio.Tests;

/// <summary>The page bridge: the page's window.external calls reach ClientApi, and async calls are answered.</summary>
[Collection(nameof(TestProgram))]
public class BridgeTests
{
    [Fact]
    public void EveryPageFunctionReachesExactlyOneMember()
    {
        // Overloads share a name, so any overloaded name fails the count of one.
        var members = typeof(ClientApi).GetMethods(BindingFlags.Public | BindingFlags.Instance);
        Assert.All(WebBrowserCommon.AsyncFunctionList.Concat(WebBrowserCommon.FunctionList),
            name => Assert.True(members.Count(m => m.Name == name) == 1, name + ": " + members.Count(m => m.Name == name) + " members"));
    }

    [Fact]
    public void PageCallReachesItsMemberAndIsAnsweredWithTheReplyLayout()
    {
        using var work = new WorkData("900A000000000100");
        work.Write("900A000000000100", "kousei.xml",
            "<DataRoot><構成情報 ID=\"構成情報\"><管理情報/><申請書属性情報><申請書様式ID>900A000000000100001</申請書様式ID>"
            + "<申請書様式バージョン>0002</申請書様式バージョン></申請書属性情報></構成情報></DataRoot>");
        var scripts = new BlockingCollection<string>();
        WKWebView.ScriptHandler = (webView, script) =>
        {
            scripts.Add(script);
            // The two expected calls are answered with true and never run; every other script gets
            // the default result.
            return Regex.IsMatch(script, @"^(checkApplicability|F3egclMessageEventListenerMac)\(") ? true : WKWebView.DefaultScriptResult(webView, script);
        };
        try
        {
            // The message is a JSON array: the member name first, then that member's arguments.
            string message = JsonSerializer.Serialize(new[] { "F3egclXMLDataAppli_getApplyList", work.Id, "900A000000000100" });
            Assert.True(TestProgram.MainWebView.PostMessage("F3egclPostMessage", message).Wait(TimeSpan.FromSeconds(30)));

            string Next(string name)
            {
                // Scripts with other names are taken and dropped, so the calls must be awaited in
                // the order they arrive: checkApplicability before the reply.
                while (scripts.TryTake(out var script, TimeSpan.FromSeconds(30)))
                    if (script.StartsWith(name + "(")) return script;
                throw new TimeoutException(name);
            }
            // the member ran: it told the page which forms the procedure has (form id, version)
            Assert.Equal("checkApplicability(\"900A000000000100001,\", \"0002,\");", Next("checkApplicability"));
            // the answer: F3egclMessageEventListenerMac("<JSON text [name, {procStatus, msgId, errorInfo, others}]>")
            var call = Regex.Match(Next("F3egclMessageEventListenerMac"), "^F3egclMessageEventListenerMac\\(\"(.*)\"\\);$");
            Assert.True(call.Success);
            // The captured text is the body of a JavaScript string. Quoting it and deserializing
            // it as a JSON string unescapes it into the reply JSON.
            using var reply = JsonDocument.Parse(JsonSerializer.Deserialize<string>("\"" + call.Groups[1].Value + "\""));
            Assert.Equal("F3egclXMLDataAppli_getApplyList", reply.RootElement[0].GetString());
            Assert.Equal(0, reply.RootElement[1].GetProperty("procStatus").GetInt32());
            Assert.Equal(0, reply.RootElement[1].GetProperty("msgId").GetInt32());
            Assert.Equal(JsonValueKind.String, reply.RootElement[1].GetProperty("errorInfo").ValueKind);
            Assert.True(reply.RootElement[1].TryGetProperty("others", out _));
        }
        finally
        {
            // The handler is static; if it stayed set, it would intercept scripts in later tests.
            WKWebView.ScriptHandler = null;
        }
    }
}
