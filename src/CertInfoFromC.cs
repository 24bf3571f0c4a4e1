/*
 * Reads the holder's name and birth date from a certificate through native JPKI calls. Every
 * constructor reduces its input (an X509Certificate2's raw data, a hex string or a byte array) to
 * bytes and hands them to CertInfoFormat, which fills the name and birthDay fields behind the two
 * read-only properties. On macOS the work goes to ShimMethods.GetBasicDataMac; elsewhere
 * GetBasicData copies the bytes into unmanaged memory, wraps them in a JPKI_CertBinaryData block
 * and lets the native library fill a JPKI_BasicData.
 */
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Handlers;
using Microsoft.Maui.Platform;
using Microsoft.Win32;
using System.Collections.Generic;
using zentaLio.application.windsys.common;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using zentaLio.shim;
using System.Runtime.InteropServices;
using log4net;

namespace zentaLio;

internal class CertInfoFromC
{
    // 氏名
    private String name;

    // 生年月日
    private String birthDay;

    public String Name
    {
        get { return name; }
    }

    public String BirthDay
    {
        get { return birthDay; }
    }

    /// <summary>
    /// X509証明書から、証明書情報(JPKI_BasicData)の氏名、生年月日を取得する
    /// </summary>
    /// <param name="cert">X509証明書</param>
    public CertInfoFromC(X509Certificate2 cert)
    {
        // X509証明書の生データからBasicDataを設定する
        CertInfoFormat(cert.RawData);
    }

    /// <summary>
    /// 16進数文字列から、証明書情報(JPKI_BasicData)の氏名、生年月日を取得する
    /// </summary>
    /// <param name="certStr16">証明書情報(16進数文字列)</param>
    public CertInfoFromC(String certStr16)
    {
        CertInfoFormat(String16ToBytes(certStr16));
    }

    /// <summary>
    /// Byte配列から、証明書情報(JPKI_BasicData)の氏名、生年月日を取得する
    /// </summary>
    /// <param name="certBytes">証明書情報</param>
    public CertInfoFromC(byte[] certBytes)
    {
        CertInfoFormat(certBytes);
    }

    /// <summary>
    /// 証明書情報のBasicDataをnameとbirthDayに格納する
    /// </summary>
    /// <param name="certBytes">証明書情報の配列</param>
    public void CertInfoFormat(byte[] certBytes)
    {
		
		if(ShimMethods.IsMacOS())
		{
			// The shim's array is read by position: slot 0 becomes the name and slot 1 the birth
			// date.
			var user_info = ShimMethods.GetBasicDataMac(certBytes);
			name = user_info[0];
			birthDay = user_info[1];
		}
		else
		{
			GetBasicData(certBytes);
		}
        
    }

    // GetBasicData モジュール
    private void GetBasicData(byte[] rowdata)
    {
        JPKI_BasicData basic = new JPKI_BasicData();
        var certbinarys = rowdata;
        // Marshal.SizeOf of a byte is 1, so a 1200-byte certificate gets a 1200-byte block; an
        // empty array throws IndexOutOfRangeException here because element 0 is read.
        var SizeOfPtr = Marshal.SizeOf(certbinarys[0]) * certbinarys.Length;
        var data_pointer = Marshal.AllocCoTaskMem(SizeOfPtr);
        Marshal.Copy(certbinarys, 0, data_pointer, certbinarys.Length);

        var crtdata = new JPKI_CertBinaryData()
        {
            len = Convert.ToUInt32(certbinarys.Length),
            data = data_pointer,
        };

        var SizeOfBasicData = Marshal.SizeOf(crtdata);
        var pGenData = Marshal.AllocCoTaskMem(SizeOfBasicData);
        // The native call takes a pointer, so the struct holding the length and data pointer is
        // itself copied into unmanaged memory.
        Marshal.StructureToPtr(crtdata, pGenData, false);
        try
        {
            NativeMethods.JPKIGetBasicData(pGenData, ref basic);
            // The name is read as UTF-16 and the birth date as ANSI; both become managed strings
            // before the finally block releases the native buffers.
            name = Marshal.PtrToStringUni(basic.name);
            birthDay = Marshal.PtrToStringAnsi(basic.dateOfBirth);
        }
        catch (Exception e)
        {
            e.ToString();
            throw e;
        }
        finally
        {
            // Runs on success and failure alike, freeing both CoTaskMem blocks and asking the
            // native library to release what it put in basic.
            Marshal.FreeCoTaskMem(pGenData);
            Marshal.FreeCoTaskMem(data_pointer);
            NativeMethods.JPKIFreeBasicData(ref basic);
        }
    }

    public static byte[] String16ToBytes(String str)
    {
        List<byte> byteList = new List<byte>();

        // Two hex digits make one byte; an odd trailing digit is dropped, so "3082A" gives 0x30,
        // 0x82, and a non-hex pair throws FormatException.
        for (int i = 0; i < (str.Length / 2); i++)
        {
            byteList.Add(Convert.ToByte(str.Substring(i * 2, 2), 16));
        }

        return byteList.ToArray();
    }

    public static string BytesToString16(byte[] bs)
    {
        // Inverse of String16ToBytes: BitConverter yields "30-82", and removing the dashes gives
        // "3082" in uppercase.
        return BitConverter.ToString(bs).Replace("-", String.Empty);
    }
    
    public static String[] GetBasicDataMac(byte[] rowdata)
	{

		JPKI_BasicData basic = new JPKI_BasicData();

		var certbinarys = rowdata;
		// Six slots are allocated, but only slot 0 (name) and slot 1 (birth date) are filled; the
		// others stay null.
		String[] user_info = new String[6];
		var SizeOfPtr = Marshal.SizeOf(certbinarys[0]) * certbinarys.Length;
		var data_pointer = Marshal.AllocCoTaskMem(SizeOfPtr);
		Marshal.Copy(certbinarys, 0, data_pointer, certbinarys.Length);
		var crtdata = new JPKI_CertBinaryData()
		    {
	            len = Convert.ToUInt32(certbinarys.Length),
	            data = data_pointer,	
		    };
		var SizeOfBasicData = Marshal.SizeOf(crtdata);
		var pGenData = Marshal.AllocCoTaskMem(SizeOfBasicData);
		Marshal.StructureToPtr(crtdata, pGenData, false);

		try
		{
			NativeMethods.JPKIGetBasicDataMac(pGenData, ref basic);
			user_info[0] = Marshal.PtrToStringUni(basic.name).Substring(0);
			user_info[1] = Marshal.PtrToStringAnsi(basic.dateOfBirth);
			NativeMethods.JPKIFreeBasicDataMac(ref basic);
		}
		catch (Exception e)
		{
			throw e;
		}
		finally
		{
			Marshal.FreeCoTaskMem(pGenData);
			Marshal.FreeCoTaskMem(data_pointer);
		}
		return user_info;
	}
}
