/*
 * Console logger implementing FormeGovLoggerInterface. Every timestamp is the HH:mm:ss of nowDt,
 * which is captured once in the constructor. One instance therefore prints the same time on every
 * line unless code in the assembly reassigns nowDt. bDebug is readonly and set to false, so the
 * start, end, debug, exception and event-detail writers return immediately; only writeInfoMessage
 * always prints. thread is never assigned, so the thread slot prints as "[]". The
 * writeEventMessage overloads call writeExceptionMessage and then writeEventDetail.
 */
namespace zentaLio.application.windsys;

public class FormeGovClLogger : FormeGovLoggerInterface
{

    private readonly bool bDebug;
    internal DateTime nowDt;
    private readonly string thread;

    internal FormeGovClLogger()
    {
        // Captured once here; later messages do not read the clock again.
        this.nowDt = DateTime.Now;
        this.bDebug = false;
    }

    public virtual bool isDebug()
    {
        return this.bDebug;
    }

    public virtual void writeStartMessage(string? className, string? methodName)
    {

        if (!this.bDebug)
        {
            return;
        }

        var hh = this.nowDt.Hour;
        var mi = this.nowDt.Minute;
        var ss = this.nowDt.Second;

        // Pads each part to two digits. For example, 7:05:30 prints as "07:05:30".
        var hhStr = hh < 10 ? "0" + hh.ToString() : string.Empty + hh.ToString();
        var miStr = mi < 10 ? "0" + mi.ToString() : string.Empty + mi.ToString();
        var ssStr = ss < 10 ? "0" + ss.ToString() : string.Empty + ss.ToString();

        var now = hhStr + ":" + miStr + ":" + ssStr;
        Console.Out.WriteLine(now + "[" + this.thread + "]" + className + "::" + methodName + "::START");
    }

    public virtual void writeEndMessage(string? className, string? methodName)
    {

        if (!this.bDebug)
        {
            return;
        }

        var hh = this.nowDt.Hour;
        var mi = this.nowDt.Minute;
        var ss = this.nowDt.Second;

        var hhStr = hh < 10 ? "0" + hh.ToString() : string.Empty + hh.ToString();
        var miStr = mi < 10 ? "0" + mi.ToString() : string.Empty + mi.ToString();
        var ssStr = ss < 10 ? "0" + ss.ToString() : string.Empty + ss.ToString();

        var now = hhStr + ":" + miStr + ":" + ssStr;
        Console.Out.WriteLine(now + "[" + this.thread + "]" + className + "::" + methodName + "::END");
    }

    public virtual void writeDebugMessage(params string[] message)
    {

        if (!this.bDebug)
        {
            return;
        }

        var hh = this.nowDt.Hour;
        var mi = this.nowDt.Minute;
        var ss = this.nowDt.Second;

        var hhStr = hh < 10 ? "0" + hh.ToString() : string.Empty + hh.ToString();
        var miStr = mi < 10 ? "0" + mi.ToString() : string.Empty + mi.ToString();
        var ssStr = ss < 10 ? "0" + ss.ToString() : string.Empty + ss.ToString();

        var now = hhStr + ":" + miStr + ":" + ssStr;

        // A null array occurs only when a caller explicitly passes null to the params parameter;
        // then only the timestamp and thread are printed.
        if (message is null)
        {
            Console.Out.WriteLine(now + "[" + this.thread + "]");
        }
        else
        {
            // The parts are joined with no separator, so ("a", "b") prints "ab".
            Console.Out.WriteLine(now + "[" + this.thread + "]" + string.Join("", message));
        }
    }

    /// <summary>
    /// Unlike the other writers, this one does not check bDebug, so it always reaches the console.
    /// </summary>
    public virtual void writeInfoMessage(params string[] message)
    {

        var hh = this.nowDt.Hour;
        var mi = this.nowDt.Minute;
        var ss = this.nowDt.Second;

        var hhStr = hh < 10 ? "0" + hh.ToString() : string.Empty + hh.ToString();
        var miStr = mi < 10 ? "0" + mi.ToString() : string.Empty + mi.ToString();
        var ssStr = ss < 10 ? "0" + ss.ToString() : string.Empty + ss.ToString();

        var now = hhStr + ":" + miStr + ":" + ssStr;

        if (message is null)
        {
            Console.Out.WriteLine(now + "[" + this.thread + "]");
        }
        else
        {
            Console.Out.WriteLine(now + "[" + this.thread + "]" + string.Join("", message));
        }
    }

    public virtual void writeExceptionMessage(string? className, string? methodName, Exception? cause)
    {

        if (!this.bDebug)
        {
            return;
        }

        var hh = this.nowDt.Hour;
        var mi = this.nowDt.Minute;
        var ss = this.nowDt.Second;

        var hhStr = hh < 10 ? "0" + hh.ToString() : string.Empty + hh.ToString();
        var miStr = mi < 10 ? "0" + mi.ToString() : string.Empty + mi.ToString();
        var ssStr = ss < 10 ? "0" + ss.ToString() : string.Empty + ss.ToString();

        var now = hhStr + ":" + miStr + ":" + ssStr;
        Console.Out.WriteLine(now + "[" + this.thread + "]" + className + "::" + methodName + "::Exception");

        // The stack trace is printed only when a cause is given.
        if (cause is not null)
        {
            Console.Out.Write("【STACK TRACE】");
            Console.Out.WriteLine(cause.StackTrace);
        }
    }

    public virtual void writeEventMessage(string? className, string? methodName, int code, string[] words)
    {
        this.writeExceptionMessage(className, methodName, null);
        this.writeEventDetail(code, words, null);
    }

    /// <summary>
    /// This overload passes null as the detail message, so only the code and words follow the
    /// exception line.
    /// </summary>
    public virtual void writeEventMessage(string? className, string? methodName, int code, string[] words, Exception? cause)
    {
        this.writeExceptionMessage(className, methodName, cause);
        this.writeEventDetail(code, words, null);
    }

    public virtual void writeEventMessage(string? className, string? methodName, int code, string[] words, string? detailMessage)
    {
        this.writeExceptionMessage(className, methodName, null);
        this.writeEventDetail(code, words, detailMessage);
    }

    public virtual void writeEventMessage(string? className, string? methodName, int code, string[] words, string? detailMessage, Exception? cause)
    {
        this.writeExceptionMessage(className, methodName, cause);
        this.writeEventDetail(code, words, detailMessage);
    }
    private void writeEventDetail(int code, string[]? words, string? detailMessage)
    {
        if (!this.bDebug)
        {
            return;
        }

        Console.Out.WriteLine("【詳細情報】");
        if (detailMessage is not null)
        {
            Console.Out.WriteLine(detailMessage);
        }

        // A code of 0 is treated as "no code" and left out.
        if (code != 0)
        {
            Console.Out.WriteLine("CODE::" + code);
        }

        if (words is not null)
        {
            Console.Out.Write("WORDS::");
            // Prints all but the last word with ", " after each, then the last word on its own.
            // ["x","y","z"] gives "WORDS::x, y, z". An empty array makes words[^1] throw.
            for (var i = 0; i < words.Length - 1; i++)
            {
                Console.Out.Write(words[i] + ", ");
            }

            Console.Out.WriteLine(words[^1]);
        }
    }

    /// <summary>
    /// This overload writes nothing.
    /// </summary>
    public virtual void writeEventMessage(string? className, string? methodName, string detail)
    {
    }
}
