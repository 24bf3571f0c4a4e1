/*
 * Implements the registrar lookups that map numeric ids to the app's native-bridged types and
 * unmanaged function pointers. LookupType and LookupTypeId are inverse tables over ids 0 to 7 and
 * must keep the same order; function lookups are split into buckets of ten ids.
 */
namespace ObjCRuntime
{
	/// <summary>Provides a concrete implementation of the <see cref="T:ObjCRuntime.IManagedRegistrar" />.</summary>
	public sealed partial class __Registrar__ : global::ObjCRuntime.IManagedRegistrar {

/// <summary>
/// Picks a bucket by integer division: id 14 gives 1 and goes to the 10–19 lookup, and id 27 gives
/// 2; any other quotient, such as 3 for id 35, falls through default to the 0–9 lookup.
/// </summary>
private static nint LookupUnmanagedFunctionImpl (string symbol, int id) {
switch (id / 10) {
case 0:
default: return LookupUnmanagedFunction_2_2__0_9__ (symbol, id);
case 1: return LookupUnmanagedFunction_2_2__10_19__ (symbol, id);
case 2: return LookupUnmanagedFunction_2_2__20_27__ (symbol, id);
}
}

nint global::ObjCRuntime.IManagedRegistrar.LookupUnmanagedFunction (string symbol, int id) {
return LookupUnmanagedFunctionImpl (symbol, id);
}

		/// <summary>
		/// Any id outside 0 to 7 falls through default to the AppDelegate handle rather than
		/// failing.
		/// </summary>
		global::System.RuntimeTypeHandle global::ObjCRuntime.IManagedRegistrar.LookupType (uint id) {
switch (id) {
case 0:
default: return typeof (global::zentaLio.AppDelegate).TypeHandle;
case 1: return typeof (global::zentaLio.ProgressDialog).TypeHandle;
case 2: return typeof (global::zentaLio.WebViewNewWindowDispatcher).TypeHandle;
case 3: return typeof (global::zentaLio.WebViewScriptMessageDispatcher).TypeHandle;
case 4: return typeof (global::zentaLio.WebViewPageLoadNotify.MacWebViewWkDownloadDelegate).TypeHandle;
case 5: return typeof (global::zentaLio.WebViewPageLoadNotify).TypeHandle;
case 6: return typeof (global::zentaLio.WebViewNotifyDispatcher).TypeHandle;
case 7: return typeof (global::zentaLio.dalraRenWebView).TypeHandle;
}
}

		/// <summary>
		/// Reverse of LookupType; a handle not in the list returns uint.MaxValue as the not-found
		/// marker.
		/// </summary>
		uint global::ObjCRuntime.IManagedRegistrar.LookupTypeId (global::System.RuntimeTypeHandle handle) {
if (handle.Equals (typeof (global::zentaLio.AppDelegate).TypeHandle)) return 0;
if (handle.Equals (typeof (global::zentaLio.ProgressDialog).TypeHandle)) return 1;
if (handle.Equals (typeof (global::zentaLio.WebViewNewWindowDispatcher).TypeHandle)) return 2;
if (handle.Equals (typeof (global::zentaLio.WebViewScriptMessageDispatcher).TypeHandle)) return 3;
if (handle.Equals (typeof (global::zentaLio.WebViewPageLoadNotify.MacWebViewWkDownloadDelegate).TypeHandle)) return 4;
if (handle.Equals (typeof (global::zentaLio.WebViewPageLoadNotify).TypeHandle)) return 5;
if (handle.Equals (typeof (global::zentaLio.WebViewNotifyDispatcher).TypeHandle)) return 6;
if (handle.Equals (typeof (global::zentaLio.dalraRenWebView).TypeHandle)) return 7;
return uint.MaxValue;
}

		void global::ObjCRuntime.IManagedRegistrar.RegisterWrapperTypes (global::System.Collections.Generic.Dictionary<global::System.RuntimeTypeHandle, global::System.RuntimeTypeHandle> type) {
}
/// <summary>
/// Both construct methods return null, so no instances are created through this registrar; the cast
/// only satisfies the return type.
/// </summary>
global::ObjCRuntime.INativeObject global::ObjCRuntime.IManagedRegistrar.ConstructNSObject (global::System.RuntimeTypeHandle typeHandle, global::ObjCRuntime.NativeHandle nativeHandle)
{
return (global::ObjCRuntime.INativeObject?) null;
}
global::ObjCRuntime.INativeObject global::ObjCRuntime.IManagedRegistrar.ConstructINativeObject (global::System.RuntimeTypeHandle typeHandle, global::ObjCRuntime.NativeHandle nativeHandle, bool owns)
{
return (global::ObjCRuntime.INativeObject?) null;
}
}

}
