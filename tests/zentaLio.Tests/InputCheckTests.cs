/*
 * Checks InputCheck.check against XML rule definitions. Each value is wrapped in a v element and
 * each rule set in an inputCheck element. CheckReturnsRuleCodes compares the comma-joined codes
 * the check returns, or null when it returns none. CheckRejectsBadDefinition expects a
 * FormeGovException for malformed definitions.
 */
using System.Xml;
using zentaLio.application.windsys;
using zentaLio.application.windsys.common;
using Xunit;

namespace zentaLio.Tests;

public class InputCheckTests
{
    /// <summary>
    /// Parses the fragment and hands back its root element, so callers can pass either a rule
    /// definition or a wrapped value.
    /// </summary>
    static XmlNode Node(string xml)
    {
        var doc = new XmlDocument();
        doc.LoadXml(xml);
        return doc.DocumentElement;
    }

    /// <summary>
    /// The value goes inside v as raw markup, so a value such as
    /// "&lt;era&gt;令和&lt;/era&gt;&lt;year&gt;元&lt;/year&gt;" becomes child elements rather than
    /// text. The property pattern matches any non-null result, so the returned codes are joined,
    /// for example into "0401,0411,0420", and a null result stays null.
    /// </summary>
    static string Check(string def, string value) =>
        InputCheck.check(Node("<v>" + value + "</v>"), Node(def)) is { } codes ? string.Join(",", codes) : null;

    /// <summary>
    /// Date rule used with values that carry era, year, month and day children; the cases pair
    /// valid dates, impossible ones and non-numeric parts with their expected codes.
    /// </summary>
    const string Era = "<inputData><date><era/><year/><month/><day/></date></inputData>";
    const string Range = "<char><range><number>3</number><within/></range></char>";
    /// <summary>
    /// Three numeric rules in one definition: integer digits within 3, decimal digits within 1, and
    /// a bound on the value at 500. "1234.56" breaks all three, so its expected string carries
    /// three codes.
    /// </summary>
    const string Digits = "<numerical><intDigit><number>3</number><within/></intDigit><decimalDigit><number>1</number><within/></decimalDigit><point><value>500</value><equal/><lessThan/></point></numerical>";
    /// <summary>
    /// Deliberately left open: each case appends the flag value and the closing tag, so "0", "1"
    /// and the rejected "2" share the rest of the definition.
    /// </summary>
    const string Name = "<inputData><fullAllChar/><specifiedLetter><list>　</list></specifiedLetter></inputData><nameFullSpaceRequired>";

    /// <summary>
    /// Each case is a rule set, a value and the exact code string expected; an empty rule set still
    /// checks the characters of the value itself.
    /// </summary>
    [Theory]
    [InlineData("<inputDisabled/>", "", null)]
    [InlineData("<inputDisabled/>", "x", "0100")]
    [InlineData("<omitDisabled/>", "", "0101")]
    [InlineData("<inputData><halfEnglish/></inputData>", "", null)]
    [InlineData("<inputData><halfEnglish/></inputData>", "abC", null)]
    [InlineData("<inputData><halfEnglish/></inputData>", "ab1", "0201")]
    [InlineData("<inputData><fullKanaChar/></inputData>", "カナ", null)]
    [InlineData("<inputData><fullKanaChar/></inputData>", "かな", "0204")]
    [InlineData("<inputData><fullNumeral/></inputData>", "12", "0205")]
    [InlineData("<inputData><fullAllChar/></inputData>", "漢字", null)]
    [InlineData("<inputData><fullAllChar/></inputData>", "漢a", "0206")]
    [InlineData("<inputData><fullAllChar/></inputData>", "漢　字", "0206")]
    [InlineData("<inputData><mail/></inputData>", "a.b@example.jp", null)]
    [InlineData("<inputData><mail/></inputData>", "a@@b", "0230")]
    [InlineData("<inputData><post/></inputData>", "123-4567", null)]
    [InlineData("<inputData><post/></inputData>", "1234567", "0250")]
    [InlineData("<inputData><tel/></inputData>", "03-1234-5678", null)]
    [InlineData("<inputData><tel/></inputData>", "0312345678", "0260")]
    [InlineData(Era, "<era>令和</era><year>元</year><month>5</month><day>1</day>", null)]
    [InlineData(Era, "<era>平成</era><year>31</year><month>5</month><day>1</day>", "0220")]
    [InlineData(Era, "<era>令和</era><year>2</year><month>2</month><day>30</day>", "0220")]
    [InlineData(Era, "<era>令和</era><year>x</year><month>5</month><day>1</day>", "0221")]
    [InlineData(Era, "<年号>昭和</年号><年>64</年><月>1</月><日>7</日>", null)]
    [InlineData(Era, "<era/><year/><month/><day/>", null)]
    [InlineData("<omitDisabled/>" + Era, "<era/><year/><month/><day/>", "0101")]
    [InlineData(Range, "漢字a", null)]
    [InlineData(Range, "abcd", "0301")]
    [InlineData("<char><range><number>3</number><equal/></range></char>", "ab", "0300")]
    [InlineData("<char><contents><value>A</value><equal/></contents></char>", "B", "0303")]
    [InlineData(Digits, "-123.4", null)]
    [InlineData(Digits, "1234.56", "0401,0411,0420")]
    [InlineData(Digits, "1e3", "0280")]
    [InlineData(Name + "0</nameFullSpaceRequired>", "山田　太郎", null)]
    [InlineData(Name + "0</nameFullSpaceRequired>", "山田太郎", "EF0202010")]
    [InlineData(Name + "1</nameFullSpaceRequired>", "山田太郎", "EF0202011")]
    [InlineData("<my-number/>", "123456789018", null)]
    [InlineData("<my-number/>", "123456789017", "0425")]
    [InlineData("<corporate-number/>", "7000012050002", null)]
    [InlineData("<corporate-number/>", "8000012050002", "0426")]
    [InlineData("", "漢字ａ", null)]
    [InlineData("", "ｶﾅ", "0299")]
    [InlineData("", "𠮷", "0299")]
    public void CheckReturnsRuleCodes(string rules, string value, string expected) =>
        Assert.Equal(expected, Check("<inputCheck>" + rules + "</inputCheck>", value));

    /// <summary>
    /// Each definition is expected to throw: a root not named inputCheck, two input kinds in one
    /// inputData, inputDisabled with omitDisabled, numerical beside char, a name flag of 2, and a
    /// specifiedLetter list of two characters.
    /// </summary>
    [Theory]
    [InlineData("<check><omitDisabled/></check>")]
    [InlineData("<inputCheck><inputData><halfEnglish/><mail/></inputData></inputCheck>")]
    [InlineData("<inputCheck><inputDisabled/><omitDisabled/></inputCheck>")]
    [InlineData("<inputCheck><numerical/><char><range><number>3</number><within/></range></char></inputCheck>")]
    [InlineData("<inputCheck>" + Name + "2</nameFullSpaceRequired></inputCheck>")]
    [InlineData("<inputCheck><inputData><specifiedLetter><list>ab</list></specifiedLetter></inputData></inputCheck>")]
    public void CheckRejectsBadDefinition(string def) =>
        Assert.Throws<FormeGovException>(() => Check(def, "x"));
}
