/*
 * Detects whether a smart card is in any reader and, if so, which kind. IsAnyCardPresent queries
 * the Windows smart card service through winscard.dll: it opens a system-scope context, lists the
 * reader names, reads their current state without waiting and looks for the present bit.
 * checkCardTypes builds on that by trying a PKCS#11 session for JPKI first. It tries GPKI only
 * when the JPKI attempt fails and the configured library looks like a GPKI one. Failed native
 * calls and failed session attempts come back as false or Unknown.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using zentaLio.JPKI;
using zentaLio.shim;

namespace zentaLio.application.windsys.common.newCommon;

internal static class SmartCardHelper
{
    /// <summary>
    /// WinSCard values: system scope for the context, unaware as the starting state so the service
    /// reports the actual state, and the present bit read from dwEventState.
    /// </summary>
    private const uint SCARD_SCOPE_SYSTEM = 2;
    private const uint SCARD_STATE_UNAWARE = 0x00000000;
    private const uint SCARD_STATE_PRESENT = 0x00000020; // icカードリーダー内にカードあり

    internal enum CardTypes
    {
        Unknown = 0,
        JPKI = 1,    // JPKI専用カード
        GPKI = 2,    // GPKI専用カード
    }


    /// <summary>
    /// Mirrors the native SCARD_READERSTATE layout with Unicode reader names; rgbAtr must be 36
    /// bytes to match the fixed ATR buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct SCARD_READERSTATE
    {
        public string szReader;
        public IntPtr pvUserData;
        public uint dwCurrentState;
        public uint dwEventState;
        public uint cbAtr;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
        public byte[] rgbAtr;
    }

    [DllImport("winscard.dll")]
    private static extern int SCardEstablishContext(uint dwScope, IntPtr pvReserved1, IntPtr pvReserved2, out IntPtr phContext);

    [DllImport("winscard.dll")]
    private static extern int SCardReleaseContext(IntPtr hContext);

    [DllImport("winscard.dll", CharSet = CharSet.Unicode)]
    private static extern int SCardListReaders(IntPtr hContext, string mszGroups, char[] mszReaders, ref int pcchReaders);

    [DllImport("winscard.dll", CharSet = CharSet.Unicode)]
    private static extern int SCardGetStatusChange(IntPtr hContext, uint dwTimeout, [In, Out] SCARD_READERSTATE[] rgReaderStates, int cReaders);

    public static bool IsAnyCardPresent()
    {
        if (SCardEstablishContext(
                              SCARD_SCOPE_SYSTEM,
                              IntPtr.Zero,
                              IntPtr.Zero,
                              out IntPtr hContext) != 0)
        {
            return false;
        }

        try
        {
            int readersLen = 0;

            // The first call passes no buffer to learn the length in characters. The list is a
            // double-null-terminated multi-string, so a length of 2 or less holds no reader name.
            if (SCardListReaders(hContext, null, null, ref readersLen) != 0 || readersLen <= 2)
            {
                return false;
            }

            var buf = new char[readersLen];

            if (SCardListReaders(hContext, null, buf, ref readersLen) != 0)
            {
                return false;
            }

            // Splitting on null characters with empty entries removed drops the terminators and
            // leaves one name per reader.
            string[] readerNames = new string(buf).Split('\0', StringSplitOptions.RemoveEmptyEntries);

            if (readerNames.Length == 0)
            {
                return false;
            }

            // Starting every reader from the unaware state with timeout 0 makes
            // SCardGetStatusChange return the current state at once instead of waiting for a
            // change.
            SCARD_READERSTATE[] states = readerNames.Select(r => new SCARD_READERSTATE
            {
                szReader = r,
                dwCurrentState = SCARD_STATE_UNAWARE,
                rgbAtr = new byte[36]
            }).ToArray();

            if (SCardGetStatusChange(hContext, 0, states, states.Length) != 0)
            {
                return false;
            }

            return states.Any(s => (s.dwEventState & SCARD_STATE_PRESENT) != 0);
        }
        finally
        {
            // Runs on every path once the context exists, including the early returns above.
            SCardReleaseContext(hContext);
        }
    }

    public static CardTypes checkCardTypes()
    {
        if (!IsAnyCardPresent())
        {
            return CardTypes.Unknown;
        }

        // JPKIにセッションを張る
        var jpkiAccessible = TryOpenCloseSession(true);

        // The GPKI session is tried only when JPKI fails and IsGpkiLibrary agrees, so a card
        // reached through JPKI never triggers the GPKI check.
        switch (jpkiAccessible)
        {
            // 挿入されていればJPKIカード確定
            case true:
                return CardTypes.JPKI;
            // JPKIでセッションを張れなかった時 GPKIのライブラリ―が使われていてGPKIでセッションを張れたら。
            case false when IsGpkiLibrary() && TryOpenCloseSession(false):
                return CardTypes.GPKI;
            default:
                return CardTypes.Unknown;
        }
    }

    private static bool IsGpkiLibrary()
    {
        try
        {
            // Any exception from the path lookup or the file checks below gives false.
            var libraryPath = JPKIWinNativeInterop.GetGpkiLibraryPath();

            if (string.IsNullOrEmpty(libraryPath))
            {
                return false;
            }

            // ライブラリ―のパスにGPKIが含まれているか
            if (libraryPath.IndexOf("GPKI", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            // GPKIライブラリ一と同じ場所に共同アプリケーション署名証明書[GPKICA.cer]があるか
            var dir = System.IO.Path.GetDirectoryName(libraryPath);

            if (string.IsNullOrEmpty(dir))
            {
                return false;
            }

            if (System.IO.File.Exists(System.IO.Path.Combine(dir, "GPKICA.cer")))
            {
                return true;
            }

            return false;
        }
        catch
        {
            return false;
        }
    }

    // セッション開いて閉めるだけのメソッド
    private static bool TryOpenCloseSession(bool isJpki)
    {
        Pkcs11 pkcs11 = null;

        try
        {
            pkcs11 = ShimMethods.CreatePkcs11();

            // Only a Pkcs11Win instance has the JPKI and GPKI session calls; any other
            // implementation counts as no access.
            if (pkcs11 is not Pkcs11Win win)
            {
                return false;
            }

            if (isJpki)
            {
                win.OpenSessionJPKI();
            }
            else
            {
                win.OpenSessionGPKI();
            }

            return true;
        }
        catch (SignatureException)
        {
            return false;
        }
        catch
        {
            return false;
        }
        finally
        {
            // Logout and CloseSession run on every path, also after a failed open or with no
            // instance, and their own exceptions are discarded so the result already chosen
            // stands.
            try
            {
                pkcs11?.Logout();
                pkcs11?.CloseSession();
            }
            catch
            {
            }
        }
    }
}
