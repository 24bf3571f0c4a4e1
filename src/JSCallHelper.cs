/*
 * Bridges calls from JavaScript to public methods of a C# object by reflection. CallObjectMethod
 * looks a method up by name and accepts it only if its return and parameter types pass
 * VerifyMethodReturnValue and VerifyMethodParameters. It then uses QueryNSObjectType to decide how
 * the NSObject body becomes arguments; array elements become strings, which
 * ConvertMethodParameters retypes per parameter before Invoke. ScriptReturnObject2LocalObject goes
 * the other way, turning a value returned from script into null, a number, a string or a nested
 * object array. EscapeString URL-escapes long text block by block.
 */
using System;
using System.Reflection;
using Foundation;
using UIKit;
using System.Collections.Generic;

namespace zentaLio
{
	/// <summary>
	/// JavaScriptから呼び出す共通処理を定義したクラス
	/// </summary>
	public static class JSCallHelper
	{
		/// <summary>
		/// JavaScriptから呼ばれるメソッドから取り扱う型を定義
		/// </summary>
		public enum NSObjectType
		{
            /// <summary>
            /// 不明タイプ
            /// </summary>
            Unknown,

            /// <summary>
            /// null
            /// </summary>
            Null,

            /// <summary>
            /// プリミティブ型
            /// </summary>
			Value,

            /// <summary>
            /// 文字列型
            /// </summary>
			String,

            /// <summary>
            /// 配列型
            /// </summary>
			Array,

            /// <summary>
            /// 未定義（undefined）
            /// </summary>
			Undefined,
		}


		/// <summary>
		/// JavaScriptから呼ばれるメソッドにて引数を解析し、取り扱う型を判定する
		/// </summary>
		/// <returns>The NSO bject type.</returns>
		/// <param name="o">NSObject</param>
		public static NSObjectType QueryNSObjectType(NSObject o)
		{
			// Any type not matched below, such as a dictionary, stays Unknown.
			var r = NSObjectType.Unknown;
			// A C# null and an NSNull both count as Null, so CallObjectMethod invokes the method
			// without arguments for either.
			if (o == null || o is NSNull)
            {
				r = NSObjectType.Null;
            }
			else if (o is NSValue)
            {
				// NSNumber derives from NSValue in Foundation, so numbers from script land here.
				r = NSObjectType.Value;
            }
			else if (o is NSString)
            {
				r = NSObjectType.String;
            }
			else if (o is NSArray)
            {
				r = NSObjectType.Array;
            }
			return r;
		}


		/// <summary>
		/// JavaScript呼び出しのメソッドのプロパティチェック
		/// </summary>
		/// <returns><c>true</c>, if method properties was checked, <c>false</c> otherwise.</returns>
        /// <param name="method">method名</param>
		public static bool CheckMethodProperties(object o, string method)
		{
			// GetMethod throws when several overloads share the name and returns null when none
			// exists; null here is reported as false.
			MethodInfo mi = o.GetType().GetMethod(method);

			// Accepts only a public, non-virtual method whose module name does not contain
			// "mscorlib". GetType is public and non-virtual but is declared in mscorlib, so it is
			// refused, while virtual members such as ToString fail the IsVirtual test.
			if (mi != null && mi.IsPublic && !mi.IsVirtual && !mi.Module.Name.Contains("mscorlib"))
			{
				return true;
			}
			return false;
		}

		/// <summary>
		/// 文字列をURLエスケープする(長い文字列は分割してエスケープする)
		/// </summary>
		/// <returns>エスケープされた文字列</returns>
		/// <param name="s">対象文字列</param>
		public static string EscapeString(string s)
		{
			string ret = string.Empty;
			// Strings up to 65280 characters are escaped in one call; longer ones are cut into
			// 65280-character blocks whose escaped forms are joined in order.
			if (s.Length > 65280)
			{
				// Example: a length of 130561 gives 130561 / 65280 + 1 = 3 blocks of 65280, 65280
				// and 1 characters. A length of exactly 130560 also gives 3 blocks, the last one
				// empty and adding nothing.
				int blockCount = s.Length / 65280 + 1;
				int pos = 0;
				for (int i = 0; i < blockCount; i++)
				{
					string block = string.Empty;
					if (s.Length - pos > 65280)
					{
						block = s.Substring(pos, 65280);
						pos += 65280;
					}
					else
					{
						block = s.Substring(pos);
						pos = s.Length;
					}
					ret += Uri.EscapeDataString(block);
				}
			}
			else
			{
				ret = Uri.EscapeDataString(s);
			}
			return ret;
		}

		/// <summary>
		/// JavaScript呼び出しのメソッドの戻り値をチェック
		/// </summary>
		/// <returns><c>true</c>, if method return value was verified, <c>false</c> otherwise.</returns>
		static bool VerifyMethodReturnValue(MethodInfo mi)
		{
			DbgLog.Log("VerifyMethodReturnValue: {0}, RETURN:{1}", mi.Name, mi.ReturnType.FullName);

			// Return types are matched by simple Name, so only void, int, string and NSString are
			// allowed; anything else, such as bool, makes CallObjectMethod skip the method.
			var returnTypeName = mi.ReturnType.Name;
			if (returnTypeName != typeof(void).Name
			    && returnTypeName != typeof(System.Int32).Name
			    && returnTypeName != typeof(System.String).Name
			    && returnTypeName != typeof(Foundation.NSString).Name)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Js呼び出しメソッドのパラメーターチェック
		/// </summary>
		/// <returns><c>true</c>, if method parameters was verifyed, <c>false</c> otherwise.</returns>
		static bool VerifyMethodParameters(MethodInfo mi)
		{
			// Every parameter must be string, int, bool or NSString by simple Name; a method with
			// no parameters passes.
			foreach (var pinfo in mi.GetParameters())
			{
				DbgLog.Log("VerifyMethodParameters: {0}, N:{1} T:{2}", mi.Name, pinfo.Name, pinfo.ParameterType.FullName);

				var paramTypeName = pinfo.ParameterType.Name;
				if (paramTypeName != typeof(System.String).Name
				    && paramTypeName != typeof(System.Int32).Name
				    && paramTypeName != typeof(System.Boolean).Name
				    && paramTypeName != typeof(Foundation.NSString).Name)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Js呼び出しメソッドのパラメーター型をstring型からC#メソッドのパラメーター型に合うように変換する
		/// </summary>
		/// <returns>The method parameters.</returns>
		/// <param name="mi">Mi.</param>
		/// <param name="args">Arguments.</param>
		static object[] ConvertMethodParameters(MethodInfo mi, string[] args)
		{
			DbgLog.Log("ConvertMethodParameters: {0}, COUNT: {1}", mi.Name, args.Length.ToString());

			// The result starts as a copy of the raw strings, so string parameters need no work.
			// When the counts differ the array is returned unconverted, and CallObjectMethod then
			// sees the mismatch and does not invoke.
			object[] a = new object[args.Length];
			args.CopyTo(a, 0);

			var pinfos = mi.GetParameters();
			if (pinfos.Length == args.Length)
			{
				for (int i = 0; i < pinfos.Length; i++)
				{
					var paramTypeName = pinfos[i].ParameterType.Name;

					if (paramTypeName != typeof(System.String).Name)
					{
						string s = args[i];

						try
						{
							//数値型
							if (paramTypeName == typeof(System.Int32).Name)
							{
								// Parsed as 64-bit, then cast to int: "42" becomes 42, and a null
								// string gives 0 because Convert.ToInt64 returns 0 for null.
								a[i] = (int)Convert.ToInt64(s);
							}
							else if (paramTypeName == typeof(System.UInt32).Name)
							{
								a[i] = (uint)Convert.ToUInt64(s);
							}

							//bool型
							else if (paramTypeName == typeof(System.Boolean).Name)
							{
								// "1" and "0" are handled first so numeric flags from script work.
								// Other text goes to Convert.ToBoolean, which accepts "true" or
								// "false" in any case, so "yes" throws and is reported below.
								a[i] = s == "1" || (s != "0" && Convert.ToBoolean(s));
							}

							DbgLog.Log("ConvertMethodParameters: CONVERT PARAM ({0} to TYPE {1})", pinfos[i].Name, paramTypeName);
						}
						catch (Exception)
						{
							// Any conversion failure, such as "abc" for an int, is replaced by
							// this generic exception, so the caller does not see the original
							// exception type.
							throw new Exception("Parameter is not supported.");
						}
					}
				}
			}
			return a;
		}

        #region JavaScript→C#呼び出し関連
        /// <summary>
        /// JavaScriptから呼ばれるメソッドをC#で実行する
        /// </summary>
        /// <returns>The object method.</returns>
        /// <param name="o">JavaScriptから呼ばれるme ソッドを持つインスタンス</param>
        /// <param name="method">メソッド名</param>
        /// <param name="body">NSObject</param>
        /// <param name="result">Result</param>
        public static bool CallObjectMethod(object o, string method, NSObject body, out object result)
        {
            object r = null;
            bool blnCall = false;

            // Value-type instances are refused here, and the call reports false with a null
            // result.
            if (o.GetType().IsClass)
            {
                MethodInfo mi = o.GetType().GetMethod(method);

                if (mi != null
                    && VerifyMethodReturnValue(mi)
                    && VerifyMethodParameters(mi)
                )
                {
                    // From here true is returned whenever the body is null, an array or a string.
                    // This holds even when an array with the wrong element count leads to no
                    // Invoke and a null result.
                    blnCall = true;

                    NSObjectType nHtmlType = QueryNSObjectType(body);
                    if (nHtmlType == NSObjectType.Null)
                    {
                        // A null body passes no arguments, which suits only a parameterless
                        // method; Invoke throws for any other.
                        r = mi.Invoke(o, null);
                    }
                    else if (nHtmlType == NSObjectType.Array)
                    {
                        NSArray arr = body as NSArray;
                        string[] args = new string[arr.Count];
                        // Each element is reduced to its ToString text, so a number 5 arrives as
                        // "5" and is retyped by ConvertMethodParameters; a null element stays
                        // null.
                        for (uint i = 0; i < args.Length; i++)
                        {
                            var item = arr.GetItem<NSObject>(i);
                            args[i] = item == null ? null : item.ToString();
                        }

                        if (args.Length > 0)
                        {
                            var methodParams = ConvertMethodParameters(mi, args);
                            // ConvertMethodParameters returns one entry per element, so this
                            // compares the element count with the method's parameter count.
                            if (methodParams.Length == mi.GetParameters().Length)
                            {
                                r = mi.Invoke(o, methodParams);
                            }
                        }
                        else
                        {
                            r = mi.Invoke(o, null);
                        }
                    }
                    else if (nHtmlType == NSObjectType.String)
                    {
                        // The NSString converts implicitly to string and is passed as the single
                        // argument, so the method must take exactly one parameter.
                        r = mi.Invoke(o, new string[] { body as NSString });
                    }
                    else
                    {
                        // Value bodies (numbers) and Unknown types are not handled, so the call is
                        // reported as not made.
                        blnCall = false;
                    }
                }
            }

            result = r;

            return blnCall;
        }

        /// <summary>
        /// JavaScriptから呼ばれるメソッドをC#で実行する
        /// </summary>
        /// <returns>The object method.</returns>
        /// <param name="o">JavaScriptから呼ばれるme ソッドを持つインスタンス</param>
        /// <param name="method">メソッド名</param>
        /// <param name="body">NSObject</param>
        public static bool CallObjectMethod(object o, string method, NSObject body)
        {
            object dummyResult;
            // Same as the four-argument overload, discarding the method's return value.
            return CallObjectMethod(o, method, body, out dummyResult);
        }

        /// <summary>
        /// JavaScriptから呼ばれるメソッドをC#で実行する際に使用されるNSObjectからstring型に変換する
        /// </summary>
        /// <returns>The script return object2 local object.</returns>
        /// <param name="nso">NSObject</param>
        public static object ScriptReturnObject2LocalObject(NSObject nso)
        {
			// Every type starts from its ToString text. Only Null, Value and Array replace it
			// below, so strings and Unknown objects come back as that text.
			object ret = nso.ToString();
            NSObjectType nType = QueryNSObjectType(nso);
            if (nType == NSObjectType.Null)
            {
                ret = null;
            }
            else if( nType == NSObjectType.Value)
            {
                long dummy;
                // Numbers that do not parse as long, such as "1.5", are returned as their text.
                if (!long.TryParse((string)ret, out dummy))
                {
                    return ret;
                }
                ret = dummy;
                // Values below Int32.MaxValue become int and others stay long: "42" gives int 42,
                // "3000000000" gives a long, and 2147483647 itself stays long because the test is
                // strict.
                if( dummy < Int32.MaxValue )
                {
                    ret = Convert.ToInt32(dummy);
                }
            }
            else if (nType == NSObjectType.Array)
            {
                // Each element is converted recursively, so nested arrays become nested object
                // arrays.
                ret = ((NSArray)nso).Select(ScriptReturnObject2LocalObject).ToArray();
            }
            return ret;
        }
        #endregion
    }
}
